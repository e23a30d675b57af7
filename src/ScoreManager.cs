/*
 * Holds the current and best scores as reactive values for others to observe. AddScore and
 * ResetScore change only the current score; no code here ever changes the best score.
 */
using System;
using UniRx;

namespace PuzzleBlock
{
    public class ScoreManager : IScoreManager, IDisposable
    {
        public IntReactiveProperty CurrentScore { get; }

        public IntReactiveProperty BestScore { get; }

        public ScoreManager(int startScore = 0, int bestScore = 0)
        {
            CurrentScore = new IntReactiveProperty(startScore);
            BestScore = new IntReactiveProperty(bestScore);
        }

        public void AddScore(int addValue)
        {
            CurrentScore.Value += addValue;
        }

        public void ResetScore()
        {
            CurrentScore.Value = 0;
        }

        public void Dispose()
        {
            CurrentScore?.Dispose();
        }
    }
}
