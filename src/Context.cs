using PlayFab.ClientModels;

namespace PuzzleBlock
{
    /// <summary>
    /// What the scenes hand to each other during one run of the game.
    /// </summary>
    public static class Context
    {
        private static bool _isInit;

        public static PlayerProfileModel currentPlayerProfile;
        public static PlayerProfileModel opponentPlayerProfile;
        public static string replayJSON;
        public static PanelEnum defaultHomePanel;

        /// <summary>
        /// Every scene calls this; Google Play Games is activated on the first call only.
        /// </summary>
        public static void Init()
        {
            if (_isInit) return;
            _isInit = true;
            GameHelper.InitGPGS();
        }
    }
}
