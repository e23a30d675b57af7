/*
 * A pause dialog: AddAction keeps the restart callback and gives the close callback to BaseBox,
 * and the restart button hides the box, then calls the kept callback.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class PauseBox : BaseBox
    {
        [Required] [SerializeField] private Button restartButton;

        private Action _onRestart;

        protected override void Awake()
        {
            base.Awake();
            // Restart leaves the game, so the close action that resumes it does not run.
            restartButton.OnClickAsObservable().Subscribe(_ =>
            {
                Hide();
                _onRestart?.Invoke();
            }).AddTo(this);
        }

        public static PauseBox Setup()
        {
            return Setup<PauseBox>("Boxes/PauseBox");
        }

        public PauseBox AddAction(Action onRestart, Action onClose)
        {
            // A later call replaces this callback; when it is null, the button only hides the box.
            _onRestart = onRestart;
            SetCloseAction(onClose);
            return this;
        }
    }
}
