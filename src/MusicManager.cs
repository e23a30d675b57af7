/*
 * Sends music and effect volumes to two FMOD buses. The volumes start from the saved values in
 * DataManager. Init looks the buses up once and subscribes, so each later volume change is
 * clamped, saved and applied.
 */
using SyvoTra;
using UniRx;
using UnityEngine;

namespace PuzzleBlock
{
    public static class MusicManager
    {
        static FMOD.Studio.Bus _musicBus;
        static FMOD.Studio.Bus _effectBus;
        static bool _isInit;
        public static readonly FloatReactiveProperty CurrentMusicVolume = new FloatReactiveProperty(DataManager.MusicVoume);
        public static readonly FloatReactiveProperty CurrentEffectVolume = new FloatReactiveProperty(DataManager.EffectVoume);

        public static void Init()
        {
            // Guards against repeated calls adding duplicate subscriptions.
            if (_isInit) return;
            _isInit = true;
            _musicBus = FMODUnity.RuntimeManager.GetBus("bus:/Music");
            _effectBus = FMODUnity.RuntimeManager.GetBus("bus:/Effect");

            // The property replays its current value on subscribe, so the saved volume is applied
            // as soon as Init runs. Setting 1.4 stores and applies 1.0.
            CurrentMusicVolume.Select(Mathf.Clamp01)
                .Subscribe(volume => _musicBus.setVolume(DataManager.MusicVoume = volume));

            CurrentEffectVolume.Select(Mathf.Clamp01)
                .Subscribe(volume => _effectBus.setVolume(DataManager.EffectVoume = volume));
        }

        public static void PlayEventOneShot(string eventRef)
        {
            FMODUnity.RuntimeManager.PlayOneShot(eventRef);
        }
    }
}
