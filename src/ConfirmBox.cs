/*
 * Pop-up dialog built on BaseBox: Setup asks BaseBox for the box at "Boxes/ConfirmBox", then a
 * chained call fills the title, message and buttons, and ShowCloseButton sets whether the close
 * button shows.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class ConfirmBox : BaseBox
    {
        [Required] [SerializeField] private Text titleText;
        [Required] [SerializeField] private Text messageText;
        [Required] [SerializeField] private Button yesButton;
        [Required] [SerializeField] private Text yesButtonText;
        [Required] [SerializeField] private Button noButton;

        private Action _onYes;

        protected override void Awake()
        {
            base.Awake();
            // The yes callback is called first, then the box closes; no only closes.
            yesButton.OnClickAsObservable().Subscribe(_ =>
            {
                _onYes?.Invoke();
                Close();
            }).AddTo(this);
            noButton.OnClickAsObservable().Subscribe(_ => Close()).AddTo(this);
        }

        public static ConfirmBox Setup()
        {
            return Setup<ConfirmBox>("Boxes/ConfirmBox");
        }

        /// <summary>
        /// Shows the no button but keeps the current yes label; unlike AddMessageYes it sets no
        /// close callback.
        /// </summary>
        public ConfirmBox AddMessageYesNo(string title, string message, Action onYes)
        {
            SetMessage(title, message, onYes);
            noButton.gameObject.SetActive(true);
            return this;
        }

        /// <summary>
        /// A single button; onClose runs however the box closes, after onYes for the button.
        /// </summary>
        public ConfirmBox AddMessageYes(string title, string message, Action onYes, string yesText, Action onClose)
        {
            SetMessage(title, message, onYes);
            yesButtonText.text = yesText;
            // Hiding no leaves yes, and the close button unless ShowCloseButton hides it, as the
            // ways out.
            noButton.gameObject.SetActive(false);
            SetCloseAction(onClose);
            return this;
        }

        public ConfirmBox ShowCloseButton(bool isShow)
        {
            ShowCloseButtonObject(isShow);
            return this;
        }

        private void SetMessage(string title, string message, Action onYes)
        {
            titleText.text = title;
            messageText.text = message;
            // Replaces any earlier yes callback; a null one makes yes only close.
            _onYes = onYes;
        }
    }
}
