/*
 * End-of-round panel for Challenger mode: Show sets the result text, stores the two callbacks and
 * activates the panel.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class ChallengerEndPanel : MonoBehaviour
    {
        [Required] [SerializeField] private Text resultText;
        [Required] [SerializeField] private Button homeButton;
        [Required] [SerializeField] private Button playAgainButton;

        private Action _onHome;
        private Action _onPlayAgain;

        private void Awake()
        {
            // Subscribed once; clicks call whichever callbacks the latest Show stored, do nothing
            // before Show, and AddTo ends the subscriptions with the component.
            homeButton.OnClickAsObservable().Subscribe(_ => _onHome?.Invoke()).AddTo(this);
            playAgainButton.OnClickAsObservable().Subscribe(_ => _onPlayAgain?.Invoke()).AddTo(this);
        }

        public void Show(string result, Action onHome, Action onPlayAgain)
        {
            resultText.text = result;
            _onHome = onHome;
            _onPlayAgain = onPlayAgain;
            gameObject.SetActive(true);
        }
    }
}
