/*
 * Shows one player's score and avatar. Init attaches the view to an IScoreManager: the first score
 * goes straight into the text, and each later change animates a count-up from the previous value.
 * Larger jumps also restart the optional punch and camera-shake animations. The avatar texture is
 * downloaded from a URL and retried on errors. Every subscription goes into _disposables, which is
 * cleared when the object is destroyed.
 */
using DG.Tweening;
using PuzzleBlock;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

namespace PuzzleBlock
{
    public class AvatarView : MonoBehaviour
    {
        [Required]
        [SerializeField]
        [BoxGroup("UI")]
        public Text scoreText;

        [Required]
        [SerializeField]
        [BoxGroup("UI")]
        RawImage avatarImage;

        [Required]
        [SerializeField]
        [BoxGroup("UI")]
        Image crownImage;

        public IntReactiveProperty Score { get; set; } = new IntReactiveProperty(0);
        private  IScoreManager _scoreManager;
        private Tweener _scoreValueTween;
        private DOTweenAnimation _scorePunchTween;
        private DOTweenAnimation _cameraShakeTweenAnimation;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private IObservable<Texture2D> _loadAvatarObservable;
        public IObservable<Texture2D> LoadAvatarObservable => _loadAvatarObservable;
         
        public void Init(IScoreManager scoreManager, string avatarUrl,DOTweenAnimation cameraShakeTweenAnimation = null, DOTweenAnimation scorePunchTweenAnimation = null)
        {
            _scoreManager = scoreManager;
            _scorePunchTween = scorePunchTweenAnimation;
            _cameraShakeTweenAnimation = cameraShakeTweenAnimation;
            // Buffer(2, 1) emits overlapping pairs of consecutive scores; 10, 25, 60 gives [10,
            // 25] and [25, 60]. The Count check in RefreshScore drops any shorter list.
            _scoreManager.CurrentScore.Buffer(2, 1).Subscribe(RefreshScore).AddTo(_disposables);
            // Only the first value is written here, without animation; later values come through
            // the pairs above.
            _scoreManager.CurrentScore.Take(1)
                .Select(score =>
                $"{score}")
                .SubscribeToText(scoreText)
                .AddTo(_disposables);
            LoadAvatar(avatarUrl);
        }

        public void SetCrownActive(bool isActive)
        {
            crownImage.gameObject.SetActive(isActive);
        }

        private void OnDestroy()
        {
            _disposables.Clear();
        }

        public void LoadAvatar(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // RetryInterval resubscribes ten seconds after each failed download, with no retry
            // limit.
            _loadAvatarObservable = ObservableWWW.GetTextures(url).RetryInterval(TimeSpan.FromSeconds(10));
            _loadAvatarObservable
                .Subscribe(texture2D =>
                {
                    avatarImage.texture = texture2D;
                }).AddTo(_disposables);
        }

        private void RefreshScore(IList<int> scores)
        {
            if (scores.Count < 2)
            {
                return;
            }
            var begin = scores[0];
            var end = scores[1];
            if (_scoreValueTween == null)
            {
                // The tween is built once and kept alive by SetAutoKill(false). Its getter and
                // setter share the begin local from the first call, which the setter keeps at the
                // last shown value.
                _scoreValueTween = DOTween.To(() => begin, x => {
                    begin = x;
                    scoreText.text = $"{begin}";
                }, end, 0.45f).SetAutoKill(false);
            }
            // Snapping re-reads the start through the getter, so each update counts from the
            // currently displayed number up to the new end.
            _scoreValueTween.ChangeEndValue(end, true);
            _scoreValueTween.Play();
            var additionalScore = end - begin;
            // Example: 40 to 75 adds 35, which triggers both the punch and the shake; 40 to 50
            // triggers only the punch; 40 to 49 triggers neither.
            if (additionalScore > 9) 
            {
                _scorePunchTween?.DORestart(false);
            }
            if (additionalScore > 30) 
            {
                _cameraShakeTweenAnimation?.DORestart(false);
            }
        }
    }
}
