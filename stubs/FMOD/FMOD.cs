// Stand-in for the FMOD Studio Unity integration (FMOD, FMOD.Studio, FMODUnity): buses keep their
// volume, one-shots are logged, event instances keep their playback and pause state. No audio.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

namespace FMOD
{
    public enum RESULT { OK, ERR_INVALID_HANDLE }
}

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT, IMMEDIATE }
    public enum PLAYBACK_STATE { PLAYING, SUSTAINING, STOPPED, STARTING, STOPPING }

    // A handle: every Bus got for the same path shares one state.
    public struct Bus
    {
        internal sealed class State { internal float volume = 1; }

        readonly State _state;
        internal Bus(State state) { _state = state; }

        public RESULT setVolume(float volume)
        {
            if (_state == null) return RESULT.ERR_INVALID_HANDLE;
            _state.volume = volume;
            return RESULT.OK;
        }

        public RESULT getVolume(out float volume)
        {
            volume = _state?.volume ?? 0;
            return _state == null ? RESULT.ERR_INVALID_HANDLE : RESULT.OK;
        }
    }

    // A handle: copies share one state object.
    public struct EventInstance
    {
        internal sealed class State
        {
            internal PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
            internal bool paused, released;
        }

        readonly State _state;
        internal EventInstance(State state) { _state = state; }

        public bool isValid() => _state != null && !_state.released;

        RESULT Do(Action<State> action)
        {
            if (!isValid()) return RESULT.ERR_INVALID_HANDLE;
            action(_state);
            return RESULT.OK;
        }

        public RESULT start() => Do(s => s.playback = PLAYBACK_STATE.PLAYING);

        // ALLOWFADEOUT leaves it STOPPING until it is started again; IMMEDIATE stops it.
        public RESULT stop(STOP_MODE mode) =>
            Do(s => s.playback = mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING);

        public RESULT setPaused(bool paused) => Do(s => s.paused = paused);

        public RESULT getPaused(out bool paused)
        {
            paused = isValid() && _state.paused;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT getPlaybackState(out PLAYBACK_STATE state)
        {
            state = isValid() ? _state.playback : PLAYBACK_STATE.STOPPED;
            return isValid() ? RESULT.OK : RESULT.ERR_INVALID_HANDLE;
        }

        public RESULT release() => Do(s => s.released = true);
    }
}

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, Bus.State> Buses = new Dictionary<string, Bus.State>();

        public static Bus GetBus(string path)
        {
            if (!Buses.TryGetValue(path, out var state)) Buses[path] = state = new Bus.State();
            return new Bus(state);
        }

        public static void PlayOneShot(string eventPath) => Debug.Log("FMOD one-shot: " + eventPath);

        public static EventInstance CreateInstance(string eventPath) => new EventInstance(new EventInstance.State());
    }
}
