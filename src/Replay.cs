using System;
using System.Collections.Generic;
using UnityEngine;

namespace PuzzleBlock
{
    /// <summary>
    /// A placed piece: its id, the board cell under its anchor, and the milliseconds since the
    /// previous move.
    /// </summary>
    [Serializable]
    public class ReplayMoveStep
    {
        public int id;
        public int index;
        public int time;
    }

    /// <summary>
    /// The three piece ids of a random deal.
    /// </summary>
    [Serializable]
    public class ReplayGenBlockStep
    {
        public int[] ids;
    }

    /// <summary>
    /// What a replayed step can ask of the board that plays it.
    /// </summary>
    public interface IExecutor
    {
        void MovePiece(ReplayMoveStep moveStep);
        void GenBlock(ReplayGenBlockStep genBlockStep);
    }

    public interface IReplayCommand
    {
        string CommandName { get; }
        string ToJson();

        /// <summary>
        /// Milliseconds to wait after the previous step.
        /// </summary>
        int GetDelayTime();

        void Execute(IExecutor executor);
    }

    public class ReplayMoveCommand : IReplayCommand
    {
        private readonly ReplayMoveStep _step;

        public ReplayMoveCommand(ReplayMoveStep step)
        {
            _step = step;
        }

        public string CommandName => "Move";

        public string ToJson()
        {
            return JsonUtility.ToJson(_step);
        }

        public int GetDelayTime()
        {
            return _step.time;
        }

        public void Execute(IExecutor executor)
        {
            executor.MovePiece(_step);
        }
    }

    public class ReplayGenBlockCommand : IReplayCommand
    {
        private readonly ReplayGenBlockStep _step;

        public ReplayGenBlockCommand(ReplayGenBlockStep step)
        {
            _step = step;
        }

        public string CommandName => "GenBlock";

        public string ToJson()
        {
            return JsonUtility.ToJson(_step);
        }

        public int GetDelayTime()
        {
            return 0;
        }

        public void Execute(IExecutor executor)
        {
            executor.GenBlock(_step);
        }
    }

    public class GameReplay
    {
        public readonly List<IReplayCommand> stepList = new List<IReplayCommand>();
    }

    /// <summary>
    /// One recorded step as it is stored: its command name and its own JSON.
    /// </summary>
    [Serializable]
    public class ReplayJsonWrap
    {
        public string type;
        public string data;
    }

    [Serializable]
    public class GameReplayJsonWrap
    {
        public List<ReplayJsonWrap> warpList = new List<ReplayJsonWrap>();

        public string ToJson()
        {
            return JsonUtility.ToJson(this);
        }
    }
}
