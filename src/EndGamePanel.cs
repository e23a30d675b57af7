using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class EndGamePanel : MonoBehaviour
    {
        [Required] [SerializeField] private Text scoreText;
        [Required] [SerializeField] private Text bestScoreText;
        [Required] [SerializeField] private Button newGameButton;

        private Action _onNewGame;

        private void Awake()
        {
            newGameButton.OnClickAsObservable().Subscribe(_ =>
            {
                gameObject.SetActive(false);
                _onNewGame?.Invoke();
            }).AddTo(this);
        }

        /// <summary>
        /// The best score passed in is the record before this game, so a higher score is the new
        /// best.
        /// </summary>
        public void Show(int score, int bestScore, Action onNewGame)
        {
            _onNewGame = onNewGame;
            scoreText.text = score.ToString();
            bestScoreText.text = Mathf.Max(score, bestScore).ToString();
            gameObject.SetActive(true);
        }
    }
}
