/*
 * Logs in, asks a cloud script for an opponent's replay, fetches that opponent's profile, then
 * loads the Challenger scene. Status messages go through a subject zipped with a timed sequence,
 * so each shows only when its time slot comes. Completing the subject after "Begin" triggers the
 * scene load. Every failure path shows one error box that leads home.
 */
using System;
using JetBrains.Annotations;
using PlayFab;
using PlayFab.ClientModels;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class LoadReplayPanel : BaseSubPanel
    {
        [SerializeField] private Text messageText;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private Subject<string> messageSubject;

        [UsedImplicitly]
        private void OnEnable()
        {
            // Zip pairs the n-th tick with the n-th message: the first shows at once, then after
            // about 0.75–1 s, 1.725 s, 0.25–0.5 s, then once per second.
            IObservable<long> subscription = Observable.Concat(
                Observable.Return(0L),
                Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(.75f, 1f))),
                Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(1.725f, 1.725f))),
                Observable.Timer(TimeSpan.FromSeconds(UnityEngine.Random.Range(.25f, .5f))),
                Observable.Interval(TimeSpan.FromSeconds(1)));
            messageSubject = new Subject<string>();
            // The completion callback loads the next scene, so it must run only after the subject
            // completes.
            subscription.Zip(messageSubject.AsObservable(), (_, message) => message)
                .Subscribe(message => { messageText.text = message; }, () =>
                {
                    LoadSceneManager.LoadLevelAsyn("Challenger");
                }).AddTo(_disposables);

            messageSubject.OnNext("Connecting to server...");

            // LoadCompetitor runs after login and relies on the subject created above.
            GameHelper.LoginPlayFabByDevice(LoadCompetitor, () => { OnPlayfabError(null); });
        }

        [UsedImplicitly]
        private void OnDisable()
        {
            // Disposing here drops the pipeline, so disabling the panel early also cancels the
            // scene load.
            _disposables.Clear();
        }

        public override bool OnPressEscape()
        {
            return true;
        }

        public void LoadCompetitor()
        {
            messageSubject.OnNext("Connecting to other player...");
            // The level sent to the script is fixed at 10.
            var myRanking = 10;
            var query = new System.Collections.Generic.Dictionary<string, int> { { "Level", myRanking } };
            var request = new ExecuteCloudScriptRequest {FunctionName = "LoadCompetitor", FunctionParameter = query};
            PlayFabClientAPI.ExecuteCloudScript(request, OnLoadCompetitorSuccess, OnPlayfabError);
        }

        public void OnClickCancleButton()
        {
            MessageBroker.Default.Publish(new HomeMessage());
        }

        private void OnLoadCompetitorSuccess(ExecuteCloudScriptResult obj)
        {
            // JsonUtility fills public fields of serializable types, not properties.
            // A script error or an empty answer leaves no result, and no opponent leaves no replay.
            var result = obj.FunctionResult == null ? null : JsonUtility.FromJson<Functionresult>(obj.FunctionResult.ToString());
            // This one check covers a missing result, missing data and a missing replay alike.
            if (result?.Data?.MyReplay == null)
            {
                OnPlayfabError(null);
                return;
            }

            // The replay text is stored before the profile request, so it is set even if that
            // request fails.
            Context.replayJSON = result.Data.MyReplay.Value;
            var request = new GetPlayerProfileRequest
            {
                PlayFabId = result.PlayFabId,
                ProfileConstraints = new PlayerProfileViewConstraints {ShowAvatarUrl = true}
            };
            PlayFabClientAPI.GetPlayerProfile(request, showResult =>
            {
                Context.opponentPlayerProfile = showResult.PlayerProfile;
                // These five messages queue up and appear at the timer's pace before completion.
                messageSubject.OnNext("Starting game...");
                messageSubject.OnNext("3");
                messageSubject.OnNext("2");
                messageSubject.OnNext("1");
                messageSubject.OnNext("Begin");
                messageSubject.OnCompleted();
            }, OnPlayfabError);
        }

        private void OnPlayfabError(PlayFabError error)
        {
            // Login, script and profile failures all end here; OK publishes a HomeMessage that
            // targets the Home panel.
            ConfirmBox.Setup().AddMessageYes("Popup", "Internet connection error!", null, "OK",
                () => { MessageBroker.Default.Publish(new HomeMessage {panel = PanelEnum.Home}); });
        }
    }
}
