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
            horizontalScrollSnap.onPageChange += Call;
        }

        /// <summary>
        /// arg0 is the new page index; exactly the child with that index is turned on.
        /// </summary>
        void Call(int arg0)
        {
            for (var i = 0; i < pagination.childCount; i++)
            {
                var page = pagination.GetChild(i).GetComponent<PaginationShit>();
                if (page != null)
                    page.isOn = i == arg0;
                else
                    Debug.LogErrorFormat(this, "Transform {0} não tem componente {1}", i, typeof(PaginationShit));
            }
        }
    }
}
