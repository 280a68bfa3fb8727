/*
 * Plays a single boss clip that takes over from another named track. Begin ends that track if it
 * is playing or fading in, then fades the boss clip in, creating its source when none exists. End
 * stops the fade-in and fades out, destroying the source once the fade completes and returning
 * state to Waiting.
 */
using UnityEngine;
using Core;
using Coroutines;
using System.Collections;

namespace Tracks
{
    public class Boss : Base
    {
        public float Volume {
            get;
            private set;
        }

        AudioSource Source
        {
            get
            {
                // The single slot is allocated in the constructor and filled by Create.
                return sources[0];
            }
            set
            {
                sources[0] = value;
            }
        }

        public override float CurrentTime
        {
            get
            {
                // Position in seconds is the sample index over the clip's sample rate; 88200
                // samples at 44100 Hz gives 2.0.
                return (float)Source.timeSamples / Source.clip.frequency;
            }
        }

        string replacingMusicName;

        public Boss(string bossName, string trackName, string replacingMusicName, float volume = 1.0f) : base(bossName, new string[] { trackName})
        {
            this.replacingMusicName = replacingMusicName;
            Volume = volume;
            sources = new AudioSource[1];
        }

        public override void Begin()
        {
            base.Begin();
            
            // Looked up by name in the music player's track table.
            var replacingMusicTrack = Services.AudioManager.MusicPlayer.Tracks[this.replacingMusicName];
            if (replacingMusicTrack.CurrentState == Base.State.Playing || replacingMusicTrack.CurrentState == Base.State.FadeIn)
            {
                replacingMusicTrack.End();
            }
            
            fadeOutCoroutine.Stop();
            fadeInCoroutine = Services.CoroutineManager.StartCoroutine(FadeIn(), null, CoroutineLayer.Music);
        }

        ICoroutineID fadeInCoroutine;
        ICoroutineID fadeOutCoroutine;

        IEnumerator FadeIn()
        {
            state = State.FadeIn;
            
            yield return null;
            // Source survives only if an earlier fade-out was stopped before finishing; in that
            // case it is faded back up from its current volume instead of being recreated.
            if (Source == null)
            {
                Create();
                Source.Play();
            }
            
            yield return FadeIn(Source, Volume);
            
            state = State.Playing;
        }
        
        void Create()
        {
            Source = CreateSource(clips[0]);
        }

        public override void End()
        {
            base.End();

            // Stopping the fade-in keeps it from raising the volume while the fade-out lowers it.
            fadeInCoroutine.Stop();

            fadeOutCoroutine = Services.CoroutineManager.StartCoroutine(FadeOut(), null, CoroutineLayer.Music);
        }
        
        IEnumerator FadeOut()
        {
            state = State.FadeOut;
            yield return FadeOut(Source);

            state = State.Waiting;
            // The source is destroyed only after a complete fade-out, so an interrupted one leaves
            // it for FadeIn to reuse.
            Destroy();
        }

        void Destroy()
        {
            GameObject.Destroy(Source.gameObject);
            Source = null;
        }
        
       
    }
}
