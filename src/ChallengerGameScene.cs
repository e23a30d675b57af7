/*
 * After the base scene setup, initializes Firebase remote config and starts fetching its values.
 */
using UnityEngine;

namespace PuzzleBlock
{
    public class ChallengerGameScene : BaseScene
    {
        protected override void OnAwake()
        {
            base.OnAwake();
            RocketRemoteConfig.RemoteConfigFirebaseInit();
            RocketRemoteConfig.FetchData();
        }
    }
}
