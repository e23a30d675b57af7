// Stand-in for the FMOD Studio Unity integration (FMOD, FMOD.Studio, FMODUnity): buses keep their
// volume, one-shots are logged, event instances keep their playback state. No audio.
using System;
using System.Collections.Generic;
using FMOD.Studio;
using UnityEngine;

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

        public void setVolume(float volume) => _state.volume = volume;
        public void getVolume(out float volume) => volume = _state.volume;
    }

    // A handle: copies share one state object.
    public struct EventInstance
    {
        internal sealed class State
        {
            internal PLAYBACK_STATE playback = PLAYBACK_STATE.STOPPED;
        }

        readonly State _state;
        internal EventInstance(State state) { _state = state; }

        public void start() => _state.playback = PLAYBACK_STATE.PLAYING;

        // ALLOWFADEOUT leaves it STOPPING until it is started again; IMMEDIATE stops it.
        public void stop(STOP_MODE mode) => _state.playback = mode == STOP_MODE.IMMEDIATE ? PLAYBACK_STATE.STOPPED : PLAYBACK_STATE.STOPPING;

        public void setPaused(bool paused) { }
        public void getPlaybackState(out PLAYBACK_STATE state) => state = _state.playback;
        public void release() { }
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
