/*
 * Base for actions that register themselves with their owning FSMState on construction; subclasses
 * override the empty enter, update and exit hooks.
 */
namespace Common.FSM {
    public class FSMAction {
        private readonly FSMState owner;

        public FSMAction(FSMState owner) {
            this.owner = owner;
            this.owner.AddAction(this);
        }

        public FSMState GetOwner() {
            return owner;
        }

        public virtual void OnEnter() {
        }

        public virtual void OnUpdate() {
        }

        public virtual void OnExit() {
        }
    }
}
