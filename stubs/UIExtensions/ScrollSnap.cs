// Stands for the Unity UI Extensions scroll snaps (UnityEngine.UI.Extensions). Here: the pages are the
// children of the ScrollRect's content; changing page only moves the page index and raises the event.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI.Extensions
{
    [RequireComponent(typeof(ScrollRect))]
    public class ScrollSnap : MonoBehaviour
    {
        public delegate void PageSnapChange(int page);

        public event PageSnapChange onPageChange;
        /// <summary>Private in the original; the game reads it.</summary>
        public ScrollRect _scroll_rect;
        int page;

        void Awake() => _scroll_rect = GetComponent<ScrollRect>();

        public int CurrentPage() => page;
        public void NextScreen() => ChangePage(page + 1);

        public void ChangePage(int page)
        {
            if (page < 0 || page >= _scroll_rect.content.childCount) return;
            this.page = page;
            onPageChange?.Invoke(page);
        }
    }

    [RequireComponent(typeof(ScrollRect))]
    public class HorizontalScrollSnap : MonoBehaviour
    {
        [Serializable]
        public class SelectionPageChangedEvent : UnityEvent<int> { }

        public SelectionPageChangedEvent OnSelectionPageChangedEvent { get; set; } = new SelectionPageChangedEvent();
        int page;

        public void NextScreen() => GoTo(page + 1);
        public void PreviousScreen() => GoTo(page - 1);

        void GoTo(int next)
        {
            if (next < 0 || next >= GetComponent<ScrollRect>().content.childCount) return;
            page = next;
            OnSelectionPageChangedEvent.Invoke(next);
        }
    }
}
