/*
 * Interfaces the game states code against: score as reactive values with add and reset, and table,
 * piece and effect managers as observable event sources or an effect call.
 */
using System;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    public interface IScoreManager
    {
        IntReactiveProperty CurrentScore { get; }
        IntReactiveProperty BestScore { get; }
        void AddScore(int addValue);
        void ResetScore();
    }

    public interface ITableManager
    {
        IObservable<int> AddTableCellObservable { get; }
        IObservable<PieceData> AddBlockPieceObservable { get; }
    }

    public interface IBlockPiecesManager
    {
        IObservable<Tuple<int, int, int>> GenerateBlockObservable { get; }
    }

    public interface IEffectManager
    {
        void PutPriaseEffect(int index, Vector3 position);
    }
}
