/*
 * One state of FiniteStateMachine: it holds the actions to notify on entry and exit and a table
 * from event name to target state.
 */
using System.Collections.Generic;

namespace Common.FSM
{
    public class FSMState
    {
        private readonly FiniteStateMachine _fsm;
        private readonly List<FSMAction> _actions = new List<FSMAction>();
        /// <summary>
        /// One target per event; adding the same event again replaces the earlier target.
        /// </summary>
        private readonly Dictionary<string, FSMState> _transitions = new Dictionary<string, FSMState>();

        public FSMState(FiniteStateMachine fsm)
        {
            _fsm = fsm;
        }

        public void AddAction(FSMAction action)
        {
            _actions.Add(action);
        }

        /// <summary>
        /// Returns this so transitions chain.
        /// </summary>
        public FSMState AddTransition(string eventName, FSMState target)
        {
            _transitions[eventName] = target;
            return this;
        }

        /// <summary>
        /// Only the current state moves the machine, so a late callback of a state that was left
        /// changes nothing.
        /// </summary>
        public void SendEvent(string eventName)
        {
            FSMState target;
            // Events with no entry here are ignored.
            if (_fsm.CurrentState == this && _transitions.TryGetValue(eventName, out target))
            {
                _fsm.ChangeState(target);
            }
        }

        internal void Enter()
        {
            // Actions are entered and exited in the order they were added.
            foreach (var action in _actions)
            {
                action.OnEnter();
            }
        }

        internal void Exit()
        {
            foreach (var action in _actions)
            {
                action.OnExit();
            }
        }
    }
}
