/*
 * Checks the Home scene: the best score counting up, the banner hidden on entry, the settings box
 * driving FMOD buses and saved volumes, the rate and leaderboard buttons, and Escape closing the
 * replay panel and the quit box in turn.
 */
using Host;
using PuzzleBlock;
using SyvoTra;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomeCountsUpToTheBestScoreHidesTheBannerAndPlayClassicOpensMain()
        {
            // Game.Start clears the log just before Home starts, so showing the banner beforehand
            // makes "Banner hidden" an effect of Home itself.
            AdmobAds.Instance.ShowBanner();
            Game.Start("Home", () => DataManager.BestScoreClassicGame = 500);
            Assert.Contains("Banner hidden", Game.Log);
            Game.Run(1f);
            // One second in, the count is partway, between 1 and 499; at 2.2 s it has reached 500.
            Assert.InRange(int.Parse(Game.Text("BestScore")), 1, 499);
            Game.Run(1.2f);
            Assert.Equal("500", Game.Text("BestScore"));

            Program.Tap("PlayClassicButton");
            UnityPlayer.Frame();
            Assert.Equal("Main", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void SettingTogglesTurnVolumesOffAndOnSaveThemAndReachTheBuses()
        {
            Game.Start("Home");
            Program.Tap("SettingButton");
            Assert.IsType<SettingBox>(BaseBox.currentBaseBox);
            // Turning both toggles off sets the music bus and both saved volumes to 0, and turning
            // them on again restores 1.
            Program.Tap("MusicToggle");
            Program.Tap("SoundToggle");
            FMODUnity.RuntimeManager.GetBus("bus:/Music").getVolume(out var music);
            Assert.Equal((0f, 0f, 0f), (music, DataManager.MusicVoume, DataManager.EffectVoume));
            Program.Tap("MusicToggle");
            Program.Tap("SoundToggle");
            FMODUnity.RuntimeManager.GetBus("bus:/Effect").getVolume(out var effect);
            Assert.Equal((1f, 1f), (effect, DataManager.MusicVoume));
            Program.Tap("CloseButton");
            Assert.Null(BaseBox.currentBaseBox);
            Assert.Equal("Home", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void RateOpensTheStoreAndLeaderboardSignsInAndShowsScores()
        {
            Game.Start("Home");
            Program.Tap("RateButton");
            Assert.Contains("Application.OpenURL: market://details?id=com.game.block.puzzle", Game.Log);
            // A score of 77 is reported first, so the leaderboard shown after sign-in contains it.
            GameHelper.ReportScore("YOUR_LEADERBOARD_ID", 77, null);
            Program.Tap("LeaderBoardButton");
            Assert.True(Social.localUser.authenticated);
            Assert.Contains(Game.Log, line => line.StartsWith("Leaderboard YOUR_LEADERBOARD_ID: ") && line.Contains("77"));
        }

        [Fact]
        public void BackClosesTheChallengerPanelOrAsksToQuitAndASecondBackClosesTheBox()
        {
            // A LoadReplay default opens the replay panel at start and is reset to Home at once.
            Game.Start("Home", () => Context.defaultHomePanel = PanelEnum.LoadReplay);
            Assert.Equal(PanelEnum.Home, Context.defaultHomePanel);
            Assert.NotNull(Game.Text("ReplayMessage"));
            Game.Run(0.2f);
            // Escape in turn closes the replay panel, asks to quit and closes that box; after
            // that, No keeps the app running and Yes requests quit.
            Program.Key(KeyCode.Escape);
            Assert.Null(Game.Text("ReplayMessage"));

            Program.Key(KeyCode.Escape);
            Assert.Equal("Do you want to quit?", Game.Text("ConfirmMessage"));
            Program.Key(KeyCode.Escape);
            Assert.Null(Game.Text("ConfirmMessage"));

            Program.Key(KeyCode.Escape);
            Program.Tap("NoButton");
            Assert.Null(BaseBox.currentBaseBox);
            Assert.False(Application.isQuitRequested);
            Program.Key(KeyCode.Escape);
            Program.Tap("YesButton");
            Assert.True(Application.isQuitRequested);
        }
    }
}
