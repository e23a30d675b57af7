/*
 * Records a game as a list of replay commands and exports it as JSON. BeginRecord empties the list
 * and subscribes to table and piece events; EndRecord drops those subscriptions. Each placement
 * becomes a move step with the piece id, the cell index and the milliseconds since the previous
 * move. Each generation of new pieces becomes a step holding three block ids.
 */
using System;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
	public class RecordGameManager
	{
		private readonly ITableManager _tableManager;
		private readonly IBlockPiecesManager _blockPiecesManager;

		private readonly GameReplay _replay;

		private IDisposable _replayStepSubcribe;
		private IDisposable _genBlockSubcribe;

		//recordTime
		private float _currenTime;

		public RecordGameManager(ITableManager tableManager, IBlockPiecesManager blockPiecesManager)
		{
			_tableManager = tableManager;
			_blockPiecesManager = blockPiecesManager;
			_replay = new GameReplay();
		}

		public void BeginRecord()
		{
			// Emptying the list lets the same instance record a new game.
			_replay.stepList.Clear();

			// This is the reference time for the first move's delay.
			_currenTime = Time.time;

			var addTableCellObservable = _tableManager.AddTableCellObservable;
			var addBlockPieceObservable = _tableManager.AddBlockPieceObservable;

			var genBlockObservable = _blockPiecesManager.GenerateBlockObservable
				.Select(tuple => new ReplayGenBlockStep { ids = new[] { tuple.Item1, tuple.Item2, tuple.Item3 } });

			// Zip pairs the nth piece event with the nth cell event. It depends on both streams
			// emitting once per placement, in the same order.
			var onAddPieceObservable = addBlockPieceObservable
				.Zip(addTableCellObservable, (data, index) => new ReplayMoveStep { id = (int)data.pieceId, index = index });

			_replayStepSubcribe = onAddPieceObservable.Subscribe(RecordStep);
			_genBlockSubcribe = genBlockObservable.Subscribe(RecordGenBlock);
		}

		public void EndRecord()
		{
			_replayStepSubcribe?.Dispose();
			_genBlockSubcribe?.Dispose();
		}

		public string GetReplayJSON()
		{
			// Recordings with fewer than 8 steps, counting both kinds, return null.
			if (_replay.stepList.Count < 8) return null;
			var replayWrap = new GameReplayJsonWrap();
			foreach (var command in _replay.stepList)
			{
				replayWrap.warpList.Add(new ReplayJsonWrap
				{
					type = command.CommandName,
					data = command.ToJson()
				});
			}
			return replayWrap.ToJson();
		}

		private void RecordStep(ReplayMoveStep step)
		{
			// If the previous step was at 10.0 s and this one is at 11.25 s, time is 1250.
			var timer = Convert.ToInt32((Time.time - _currenTime) * 1000);
			_currenTime = Time.time;
			_replay.stepList.Add(new ReplayMoveCommand(new ReplayMoveStep
			{
				index = step.index,
				id = step.id,
				time = timer
			}));
		}

		private void RecordGenBlock(ReplayGenBlockStep step)
		{
			_replay.stepList.Add(new ReplayGenBlockCommand(step));
		}
	}
}
