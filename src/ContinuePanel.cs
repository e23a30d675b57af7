/*
 * Continue-or-end prompt: Init stores the two callbacks, Show activates the panel, and a button
 * click goes through Answer.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    /// <summary>
    /// Offers to go on when no piece fits; each button hides the panel and answers once.
    /// </summary>
    public class ContinuePanel : MonoBehaviour
    {
        [Required] [SerializeField] private Button continueButton;
        [Required] [SerializeField] private Button endButton;

        private Action _onEnd;
        private Action _onContinue;

        private void Awake()
        {
            continueButton.OnClickAsObservable().Subscribe(_ => Answer(_onContinue)).AddTo(this);
            endButton.OnClickAsObservable().Subscribe(_ => Answer(_onEnd)).AddTo(this);
        }

        /// <summary>
        /// Init can be called again; only the latest callbacks are used.
        /// </summary>
        public void Init(Action onEnd, Action onContinue)
        {
            _onEnd = onEnd;
            _onContinue = onContinue;
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        private void Answer(Action answer)
        {
            // Hidden before the callback runs, so a callback that calls Show again leaves the
            // panel visible; a null callback only hides it.
            gameObject.SetActive(false);
            answer?.Invoke();
        }
    }
}
