using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// A popup made from a prefab in Resources. The open box is currentBaseBox until it closes;
    /// closing it by its close button or the back key runs its close action.
    /// </summary>
    public class BaseBox : MonoBehaviour
    {
        public static BaseBox currentBaseBox;

        [Required]
        [SerializeField]
        private Button closeButton;

        private Action _onClose;

        protected virtual void Awake()
        {
            closeButton.OnClickAsObservable().Subscribe(_ => Close()).AddTo(this);
        }

        protected static T Setup<T>(string path) where T : BaseBox
        {
            var box = Instantiate(Resources.Load<T>(path));
            currentBaseBox = box;
            return box;
        }

        public bool CloseCurrentBox()
        {
            currentBaseBox.Close();
            return true;
        }

        protected void SetCloseAction(Action onClose)
        {
            _onClose = onClose;
        }

        protected void ShowCloseButtonObject(bool isShow)
        {
            closeButton.gameObject.SetActive(isShow);
        }

        protected void Close()
        {
            Hide();
            _onClose?.Invoke();
        }

        /// <summary>
        /// Takes the box away without its close action.
        /// </summary>
        protected void Hide()
        {
            if (currentBaseBox == this) currentBaseBox = null;
            Destroy(gameObject);
        }
    }
}
