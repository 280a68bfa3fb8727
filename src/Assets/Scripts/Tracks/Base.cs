/*
 * Base class for music tracks. It loads clips by name, holds a Waiting/FadeIn/Playing/FadeOut
 * state, and supplies fade coroutines that subclasses run through the coroutine manager.
 * Subclasses allocate sources, call Begin and End in reaction to zone and room changes, and set
 * state as their fades progress.
 */
using UnityEngine;
using Core;
using Coroutines;
using System.Collections;

namespace Tracks
{
    public class Base
    {
        protected AudioClip[] clips;
        protected AudioSource[] sources;
        protected State state;
        /// <summary>
        /// Sample offset a subclass may seek to on start; Floor applies it right after creating its
        /// source.
        /// </summary>
        public int StartAtSample { get; set; }
        public State CurrentState { get { return state; } }
        protected string name;

        public Base(string name, string[] clipNames)
        {
            StartAtSample = 0;
            state = State.Waiting;

            this.name = name;
            
            //Load clips
            clips = new AudioClip[clipNames.Length];
            for (int i = 0; i < clipNames.Length; i++)
            {
                clips[i] = Constants.Compositions.GetTrack(clipNames[i]);
            }
        }

        /// <summary>
        /// True between Begin and End, separate from state, which subclasses change only as fades
        /// run.
        /// </summary>
        public bool IsOngoing { get; private set; }

        public virtual void RefreshVolume()
        {
        }

        public virtual float CurrentTime
        {
            get
            {
                return 0.0f;
            }
        }

        protected IEnumerator FadeIn(AudioSource source, float finalVolume)
        {
            // Starts the ramp from the source's current share of the target, so resuming a
            // half-finished fade does not jump; volume 0.3 toward 0.6 with multiplier 1 gives
            // counter 0.5.
            float counter = source.volume / (finalVolume * MusicPlayer.MusicMultiplier);

            while (counter < 1.0f)
            {
                // The ramp ends when the Elapsed values summed over frames reach 1.
                counter += Constants.Elapsed;
                var factor = counter / 1.0f;
                source.volume = (factor) * finalVolume * MusicPlayer.MusicMultiplier;
                yield return null;
            }
            // Sets the exact target because the last step can overshoot it.
            source.volume = finalVolume * MusicPlayer.MusicMultiplier;
        }
        
        protected IEnumerator FadeOut(AudioSource source)
        {
            float startingVolume = source.volume;
            float counter = 1.0f;

            // A silent source skips the ramp and is stopped at once.
            if (startingVolume > 0.0f)
            {
                while (counter > 0.0f)
                {
                    counter -= Constants.Elapsed;
                    var factor = counter / 1.0f;
                    // Scales linearly from the starting volume to zero over the same summed
                    // Elapsed of 1 that FadeIn uses.
                    source.volume = (factor) * startingVolume;
                    yield return null;
                }
            }

            source.volume = 0.0f;
            source.Stop();
        }

        protected AudioSource CreateSource(AudioClip clip, bool loop = true)
        {
            var source = Services.AudioManager.CreateMusicSource(clip);
            source.loop = loop;
            // New sources start silent and stopped; callers Play them and fade them in themselves.
            source.volume = 0.0f;
            source.Stop();
            return source;
        }

        public virtual void OnZoneChange(string zoneName, int floor, Core.Point room)
        {

        }

        public virtual void OnRoomChange(string zoneName, Core.Point room)
        {
            
        }

        public virtual void Begin()
        {
            IsOngoing = true;
        }
        public virtual void End()
        {
            IsOngoing = false;
        }

        public enum State
        {
            Waiting,
            FadeIn,
            Playing,
            FadeOut
        }

    }
}
