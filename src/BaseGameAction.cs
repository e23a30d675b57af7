using Common.FSM;

namespace PuzzleBlock
{
    public class BaseGameAction : FSMAction
    {
        public BaseGameAction(FSMState owner) : base(owner)
        {
        }

        protected void Finish(string finishEvent)
        {
            GetOwner().SendEvent(finishEvent);
        }
    }
}
