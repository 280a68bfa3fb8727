/*
 * Plays a track for one floor of one zone, named as the upper-cased zone name followed by the
 * floor number. Entering that floor calls Begin, which fades in and creates and seeks the source
 * if the track was waiting. Leaving calls End, which fades out and destroys the source. With a
 * positive Timeout the clip stops looping and is replayed after that much silence, through a
 * coroutine that End stops.
 */
using UnityEngine;
using Core;
using Coroutines;
using System.Collections;

namespace Tracks
{
    public class Floor : Base
    {
        public float Volume { get; private set; }
        public float Timeout { get; private set; }

        protected AudioSource Source
        {
            get
            {
                return sources[0];
            }
            set
            {
                sources[0] = value;
            }
        }

        public override void RefreshVolume()
        {
            // Only a fully playing track is adjusted here; fades apply the multiplier on each step
            // themselves.
            if (state == State.Playing)
                Source.volume = Volume * MusicPlayer.MusicMultiplier;
        }

        public Floor(string name, string trackName, float volume = 1.0f, float timeout = 0.0f) : base(name, new string[] { trackName })
        {
            Volume = volume;
            Timeout = timeout;
            sources = new AudioSource[1];
        }

        public override void OnZoneChange(string zoneName, int floor, Point room)
        {
            // For example, zone "forest" on floor 2 matches a track named "FOREST2".
            if (zoneName.ToUpper() + floor.ToString() == name)
            {
                // FadeOut counts as resumable, so returning during a fade-out fades the same
                // source back up.
                if (state == State.Waiting || state == State.FadeOut)
                    Begin();
            }

            else
            {
                if (state == State.Playing || state == State.FadeIn)
                    End();
            }
        }

        public override void Begin()
        {
            base.Begin();
            fadeOutCoroutine.Stop();
            fadeInCoroutine = Services.CoroutineManager.StartCoroutine(FadeIn(), null, CoroutineLayer.Music);
        }

        ICoroutineID fadeInCoroutine;
        ICoroutineID fadeOutCoroutine;
        ICoroutineID timeoutCoroutine;
        
        IEnumerator FadeIn()
        {
            // Waiting means the source was destroyed, so it is rebuilt and seeked to
            // StartAtSample; otherwise the surviving source is reused.
            if (state == State.Waiting)
            {
                Create();
                Source.Play();
                // The seek comes after Play so playback begins at StartAtSample rather than at the
                // clip's start.
                Source.timeSamples = StartAtSample;
            }
            else if (this.Timeout > 0.0f)
                timeoutCoroutine = Services.CoroutineManager.StartCoroutine(TimeoutCheck(), null, CoroutineLayer.Music);
            state = State.FadeIn;

            yield return FadeIn(Source, Volume);

            state = State.Playing;
        }

        float timeoutCounter;

        void Create()
        {
            Source = CreateSource(clips[0]);
            
            //Timeout
            if (this.Timeout > 0.0f)
                timeoutCoroutine = Services.CoroutineManager.StartCoroutine(TimeoutCheck(), null, CoroutineLayer.Music);
     
        }

        public override void End()
        {
            base.End();

            timeoutCoroutine.Stop();
            fadeInCoroutine.Stop();

            fadeOutCoroutine = Services.CoroutineManager.StartCoroutine(FadeOut(), null, CoroutineLayer.Music);
        }
        
        IEnumerator FadeOut()
        {
            state = State.FadeOut;
            yield return FadeOut(Source);

            state = State.Waiting;

            Destroy();
        }

        IEnumerator TimeoutCheck()
        {
            // Turning looping off lets the clip end, so a silent gap can build up before the
            // replay.
            Source.loop = false;

            while (true)
            {
                // The countdown restarts from the full Timeout for each gap.
                timeoutCounter = Timeout;

                while (true)
                {
                    yield return null;

                    // The countdown runs only while the source is silent; with Timeout 5 the clip
                    // restarts once summed Elapsed during the silence passes 5.
                    if (!Source.isPlaying)
                        if ((timeoutCounter -= Constants.Elapsed) < 0.0f)
                        {
                            Source.Play();
                            
                            break;
                        }
                }
            }
        }
        
        void Destroy()
        {
            GameObject.Destroy(Source.gameObject);
            Source = null;
        }
    }
}
