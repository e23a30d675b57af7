/*
 * Ties a game's state machine to the object's lifetime: InitFSM runs in Start, DestroyFSM in
 * OnDestroy.
 */
using UnityEngine;

namespace PuzzleBlock
{
    public abstract class BaseGameManager : MonoBehaviour
    {
        private void Start()
        {
            InitFSM();
        }

        private void OnDestroy()
        {
            DestroyFSM();
        }

        protected abstract void InitFSM();
        protected abstract void DestroyFSM();
    }
}
