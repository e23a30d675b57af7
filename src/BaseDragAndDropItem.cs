using UnityEngine;

namespace PuzzleBlock
{
    public interface IDragItem
    {
        void OnBeginDrag();
        void OnDrag(Vector3 position);
        void OnEndDrag();
    }

    /// <summary>
    /// Keeps track of the one item being dragged; OnEndDrag acts only for that item.
    /// </summary>
    public abstract class BaseDragAndDropItem : MonoBehaviour, IDragItem
    {
        public static BaseDragAndDropItem draggedItem;

        public virtual void OnBeginDrag()
        {
            draggedItem = this;
        }

        public abstract void OnDrag(Vector3 position);

        public virtual void OnEndDrag()
        {
            if (draggedItem == this)
            {
                draggedItem = null;
            }
        }
    }
}
