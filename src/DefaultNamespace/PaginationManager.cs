/*
 * Keeps page indicators in step with a scroll snap. On each page change, every child of the
 * pagination transform that has a PaginationShit is switched on only if its index matches the new
 * page. A child without the component logs an error.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace DefaultNamespace
{
    public class PaginationManager : MonoBehaviour
    {
        public ScrollSnap horizontalScrollSnap;
        public Transform pagination;

        void Start()
        {
            horizontalScrollSnap.onPageChange += OnPageChange;
        }

        /// <summary>
        /// Exactly the child at the new page index is turned on.
        /// </summary>
        void OnPageChange(int pageIndex)
        {
            for (var i = 0; i < pagination.childCount; i++)
            {
                var page = pagination.GetChild(i).GetComponent<PaginationShit>();
                if (page != null)
                    page.isOn = i == pageIndex;
                else
                    Debug.LogErrorFormat(this, "Transform {0} não tem componente {1}", i, typeof(PaginationShit));
            }
        }
    }
}
