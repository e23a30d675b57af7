/*
 * Holds named states and switches between them, exiting the old state's actions before entering
 * the new one's.
 */
using System.Collections.Generic;

namespace Common.FSM
{
    public class FiniteStateMachine
    {
        private readonly Dictionary<string, FSMState> _states = new Dictionary<string, FSMState>();

        public FSMState CurrentState { get; private set; }

        public FSMState AddState(string name)
        {
            var state = new FSMState(this);
            // Dictionary.Add throws on a repeated name.
            _states.Add(name, state);
            return state;
        }

        public void Start(string stateName)
        {
            ChangeState(_states[stateName]);
        }

        /// <summary>
        /// Leaves the current state without entering another.
        /// </summary>
        public void Stop()
        {
            var state = CurrentState;
            // Cleared before Exit, so an event that an exiting action sends finds no current state
            // and is ignored.
            CurrentState = null;
            state?.Exit();
        }

        internal void ChangeState(FSMState target)
        {
            CurrentState?.Exit();
            // Set before Enter, so an action can send an event from OnEnter and move on at once.
            CurrentState = target;
            target.Enter();
        }
    }
}
