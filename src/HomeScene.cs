/*
 * Runs the home menu. OnAwake wires Escape handling and HomeMessage broker messages, animates the
 * best classic score, sets the PlayFab title id, and hides the banner. It then publishes a
 * HomeMessage for Context.defaultHomePanel, which its own subscription receives and uses to pick
 * the opening panel. Button handlers load the classic scene or open the replay panel, setting
 * boxes and the leaderboard. Subscriptions are released in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System;
using UniRx;
using SyvoTra;
using PlayFab;
using PlayFab.ClientModels;
using Sirenix.OdinInspector;

namespace PuzzleBlock
{
    public class HomeScene : BaseScene
    {        
        [Required]
        [SerializeField]
        [BoxGroup("UI")]
        Text bestScoreText;

        [Required]
        [SerializeField]
        [BoxGroup("UI")]
        LoadReplayPanel loadReplayPanel;

        private CompositeDisposable _disposables = new CompositeDisposable();

        private BaseSubPanel _currentBaseSubPanel;

        protected override void OnAwake()
        {
            EscapeKeyObservable.Subscribe((_ =>
            {
                OnBackEventHandle();
            })).AddTo(_disposables);
            // This subscription must exist before OpenDefaultPanel publishes, or the opening
            // message would reach no handler here.
            MessageBroker.Default.Receive<HomeMessage>().Subscribe(OnHomeMessageHandle).AddTo(_disposables);
            ShowBestScore();
            PlayFabSettings.TitleId = "YOUR_PLAYFAB_TITLE_ID";
            AdmobAds.Instance.HideBanner();
            OpenDefaultPanel();
        }

        private void OnDestroy()
        {
            // Stops broker and key callbacks from reaching this scene after it is destroyed.
            _disposables.Clear();
        }

        public void OnClickPlayClassicButton()
        {
            LoadSceneManager.LoadLevelAsyn("Main");
        }

        public void OnClickPlayChallengerButton()
        {
            ShowLoadReplayPanel();
        }

        public void OnClickSettingButton()
        {
            SettingBox.Setup();
        }
        
        public void OnClickRateButton()
        {
            Application.OpenURL("market://details?id=com.game.block.puzzle");
        }

        public void OnClickMailButton()
        {
            SettingBox.Setup();
        }

        public void OnClickLeaderBoardButton()
        {
            GameHelper.ShowLeaderBoard();
        }

        private void OnBackEventHandle()
        {
            // Escape closes the current sub-panel only if the panel accepts it; otherwise, or with
            // no panel open, a quit confirmation opens.
            if (_currentBaseSubPanel != null && _currentBaseSubPanel.OnPressEscape())
            {
                _currentBaseSubPanel.Hide();
                _currentBaseSubPanel = null;
                return;
            }
            // Answering yes calls Application.Quit.
            ConfirmBox.Setup().AddMessageYesNo("Popup", "Do you want to quit?", Application.Quit).ShowCloseButton(false);      
        }

        void ShowBestScore()
        {
            // Counts the text up from 0 to the best classic score over 2 seconds.
            GameHelper.DoTextAnim(bestScoreText, 0, DataManager.BestScoreClassicGame, 2f);
        }

        private void ShowLoadReplayPanel()
        {
            _currentBaseSubPanel = loadReplayPanel;
            loadReplayPanel.Show();
        }

        void OnHomeMessageHandle(HomeMessage message)
        {
            // Every message first closes the open panel; any value other than LoadReplay leaves no
            // sub-panel open.
            _currentBaseSubPanel?.Hide();
            _currentBaseSubPanel = null;
            switch (message.panel)
            {
                case PanelEnum.LoadReplay:
                    {
                        ShowLoadReplayPanel();
                    }; break;
            }

            // Resets the default so later entries open Home unless something sets the default
            // again first.
            Context.defaultHomePanel = PanelEnum.Home;
        }

        private static void OpenDefaultPanel()
        {
            MessageBroker.Default.Publish(new HomeMessage
            {
                panel = Context.defaultHomePanel
            });
        }
    }

}
