using UnityEngine;

namespace PuzzleBlock
{
    public class BaseSubPanel : MonoBehaviour
    {
        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// True when the back key should close this panel.
        /// </summary>
        public virtual bool OnPressEscape()
        {
            return true;
        }
    }
}
