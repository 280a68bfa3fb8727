using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;

using UnityEngine;
using Coroutines;
using Core;

namespace Tracks
{
	/// <summary>
	/// A Zone track that, on leaving, passes its playback position to the four named tracks.
	/// </summary>
	public class Overworld : Zone
	{
        public Overworld(string zoneName, string trackName, float volume = 1f)
            : base(zoneName, trackName, volume) { }

		public override void OnZoneChange(string zoneName, int floor, Point room)
		{
			// The name is compared with the upper-cased zone name, so it must itself be upper
			// case.
			if (zoneName.ToUpper() == name)
			{
				if (state == State.Waiting || state == State.FadeOut)
				{
					this.Begin();
				}
			}
			else
			{
				// Each named track takes this sample as its start, so it begins at the same point
				// of the music when it next fades in from Waiting.
				if (state == State.Playing || state == State.FadeIn)
				{
					// Save the timestamp for the music
					Services.AudioManager.MusicPlayer.Tracks["EASTERN"].StartAtSample = Source.timeSamples;
					Services.AudioManager.MusicPlayer.Tracks["WESTERN"].StartAtSample = Source.timeSamples;
					Services.AudioManager.MusicPlayer.Tracks["SWAMP"].StartAtSample = Source.timeSamples;
					Services.AudioManager.MusicPlayer.Tracks["MAINPATH"].StartAtSample = Source.timeSamples;
					
					this.End();
				}
			}
		}
	}

    /// <summary>
    /// Track that is played inside a rooms via a collection of room indices
    /// </summary>
    public class Rooms : Base
    {
        #region Private Variables

        #region Coroutine ID's

        /// <summary>
        /// The ID for the coroutine that fades in a track
        /// </summary>
        private ICoroutineID fadeInCoroutine;

        /// <summary>
        /// The ID for the coroutine that fades out a track
        /// </summary>
        private ICoroutineID fadeOutCoroutine;

        #endregion

        #endregion
        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="zoneName">The zone name this track plays in</param>
        /// <param name="trackName">The name of the track</param>
        /// <param name="roomIndices">The room indices where this track plays </param>
        /// <param name="volume">The volume to play the track at (default: 1f)</param>
        public Rooms(string zoneName, string trackName, Point[] roomIndices, float volume = 1f)
            :
            base(zoneName, new[] { trackName })
        {
            // Save the properties
            this.Volume = volume;
            // ContainsRoom iterates over this with foreach, which throws if it is null.
            this.RoomIndices = roomIndices;

            // Create the sources
            sources = new AudioSource[1];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the volume of this track
        /// </summary>
        public float Volume { get; private set; }

        /// <summary>
        /// Gets the room indices where this track plays in
        /// </summary>
        public Point[] RoomIndices { get; private set; }

        /// <summary>
        /// Gets or sets the audiosource playing the track
        /// </summary>
        protected AudioSource Source
        {
            get { return sources[0]; }
            set { sources[0] = value; }
        }

        #endregion

        #region Public Methods

        public override void RefreshVolume()
        {
			if (state == State.Playing)
				Source.volume = Volume * MusicPlayer.MusicMultiplier;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Gets a value whether or not this track plays the given room
        /// </summary>
        /// <param name="roomIndex">The room index to check</param>
        /// <returns>True if the track plays the given room, otherwise false</returns>
        protected bool ContainsRoom(Point roomIndex)
        {
            foreach (Point point in this.RoomIndices)
            {
                // Rooms are compared by X and Y, so a match does not rely on Point's equality.
                if (point.X == roomIndex.X && point.Y == roomIndex.Y)
                    return true;
            }
            return false;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Responds to zone changes by playing or stopping the track
        /// </summary>
        public override void OnZoneChange(string zoneName, int floor, Point room)
        {

            // Unlike Zone, the zone name is compared as given, without upper-casing, so its case
            // must match.
            if (zoneName == this.name && ContainsRoom(room))
            {

                // On a zone change only a Waiting track begins, and every other state ends,
                // including FadeOut. OnRoomChange instead resumes a track that is fading out.
                if (state == State.Waiting)
                {

                    this.Begin();
                }

            }
            else
            {
                if (state != State.Waiting)
                    this.End();
            }
        }

        public override void OnRoomChange(string zoneName, Point room)
        {

            if (zoneName == this.name && ContainsRoom(room))
            {
                if (state == State.Waiting || state == State.FadeOut)
                {
                    this.Begin();
                }
            }
            else
            {
                if (state == State.Playing || state == State.FadeIn)
                    this.End();
            }
        }

        /// <summary>
        /// Begins playing this track
        /// </summary>
        public override void Begin()
        {
            // Stop the fade out process
            fadeOutCoroutine.Stop();

            // Start the fade in process
            fadeInCoroutine = Services.CoroutineManager.StartCoroutine(FadeIn(), null, CoroutineLayer.Music);
        }

        /// <summary>
        /// Fades in a track
        /// </summary>
        private IEnumerator FadeIn()
        {
            // Check if we need to create the source first
            if (state == State.Waiting)
            {
                Create();
                Source.Play();
                // Starts at the sample another track may have left here.
                Source.timeSamples = this.StartAtSample;
            }

            // Go through the fade in process
            state = State.FadeIn;
            yield return FadeIn(Source, this.Volume);
            state = State.Playing;
        }

        /// <summary>
        /// Creates the audio source for the room track and plays it
        /// </summary>
        private void Create()
        {
            // Room tracks always loop; there is no timeout for them.
            Source = CreateSource(clips[0], true);
        }

        /// <summary>
        /// Stops/fades out the currently playing track
        /// </summary>
        public override void End()
        {
            // Stop the fade in process
            fadeInCoroutine.Stop();
            // Stopping a running fade out first keeps two fades from running on one source.
            fadeOutCoroutine.Stop();
            // Start the fade out process
            fadeOutCoroutine = Services.CoroutineManager.StartCoroutine(FadeOut(), null, CoroutineLayer.Music);
        }

        /// <summary>
        /// Fades out a track
        /// </summary>
        private IEnumerator FadeOut()
        {
            // Go through the fade out process
            state = State.FadeOut;
            yield return FadeOut(Source);
            state = State.Waiting;

            // The source is destroyed only after the state is Waiting, so the next FadeIn creates
            // a fresh one.
            Destroy();
        }

        /// <summary>
        /// Destroys the track and removes it from memory
        /// </summary>
        private void Destroy()
        {
            // Destroy the audio source that's playing the track
            UnityEngine.Object.Destroy(Source.gameObject);
            Source = null;
        }
        #endregion
    }

    /// <summary>
    /// Track that is played independently regardless of any GameObject interactions
    /// </summary>
    public class Zone : Base
    {
        #region Private Variables

        #region Coroutine ID's

        /// <summary>
        /// The ID for the coroutine that fades in a track
        /// </summary>
        private ICoroutineID fadeInCoroutine;

        /// <summary>
        /// The ID for the coroutine that fades out a track
        /// </summary>
        private ICoroutineID fadeOutCoroutine;

        /// <summary>
        /// The ID for the coroutine that checks for a timeout on track playback
        /// </summary>
        private ICoroutineID timeoutCoroutine;

        /// <summary>
        /// A simple tick counter for the time out coroutine
        /// </summary>
        private float timeoutCounter = 0f;

        #endregion

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="zoneName">The zone name that this track is linked to</param>
        /// <param name="trackName">The name of the track</param>
        /// <param name="volume">The volume at which to play the track at</param>
        public Zone(string zoneName, string trackName, float volume = 1f, float timeout = 0f)
            : 
            base(zoneName, new[] { trackName }) 
        {
            // Save the properties
            this.Volume = volume;
            // A timeout of 0 keeps the source looping; above 0, TimeoutCheck turns looping off.
            this.Timeout = timeout;

            // Create the sources
            sources = new AudioSource[1];
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the volume of this track
        /// </summary>
        public float Volume { get; private set; }

        /// <summary>
        /// Gets the value that returns the delay between when the track ends and before it starts playing. 0f plays the track on a loop
        /// </summary>
        public float Timeout { get; private set; }

        /// <summary>
        /// Gets or sets the audiosource playing the track
        /// </summary>
        protected AudioSource Source
        {
            get { return sources[0]; }
            set { sources[0] = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Only a playing track is refreshed here; the fades read the multiplier themselves on
        /// every step.
        /// </summary>
        public override void RefreshVolume()
        {
			if (state == State.Playing)
				Source.volume = Volume * MusicPlayer.MusicMultiplier;

		}

        /// <summary>
        /// Responds to zone changes by using the music in the area
        /// </summary>
        /// <param name="zoneName">The zone to respond to</param>
        public override void OnZoneChange(string zoneName, int floor, Point room)
        {
            // The name must be upper case to match.
            if (zoneName.ToUpper() == this.name)
            {
                if (state == State.Waiting || state == State.FadeOut)
                {
                    this.Begin();
                }
            }
            else
            {

                if (state == State.Playing || state == State.FadeIn)
                {
                    this.End();
                }
            }
        }

        /// <summary>
        /// Begins playing this track
        /// </summary>
        public override void Begin()
        {
            // Call the base
            base.Begin();

            // Stop the fade out process
            fadeOutCoroutine.Stop();

            // Start the fade in process
            fadeInCoroutine = Services.CoroutineManager.StartCoroutine(FadeIn(), null, CoroutineLayer.Music);
         }

        /// <summary>
        /// Fades in a track
        /// </summary>
        private IEnumerator FadeIn()
        {
            // Check if we need to create the source first
            if (state == State.Waiting)
            {
                Create();
                this.Source.Play();
                Source.timeSamples = this.StartAtSample;
            }
            else if (this.Timeout > 0)
            {
                // Taken up again while fading out: End stopped the timeout
                timeoutCoroutine = Services.CoroutineManager.StartCoroutine(TimeoutCheck(), null, CoroutineLayer.Music);
            }

            // Go through the fade in process
            state = State.FadeIn;

            yield return FadeIn(Source, this.Volume);
            state = State.Playing;
        }

        /// <summary>
        /// Creates the audio source for the zone track and plays it
        /// </summary>
        private void Create()
        {
            Source = CreateSource(clips[0], true);
            // The timeout check starts together with each new source.
            if (this.Timeout > 0)
            {
                timeoutCoroutine = Services.CoroutineManager.StartCoroutine(TimeoutCheck(), null, CoroutineLayer.Music);
            }
        }

        /// <summary>
        /// Stops/fades out the currently playing track
        /// </summary>
        public override void End()
        {
            base.End();

            // Stop the fade in and timeout
            timeoutCoroutine.Stop();
            // The timeout stops before the fade out so that it cannot restart the source while it
            // fades.
            fadeInCoroutine.Stop();
 
            // Start the fade out process
            fadeOutCoroutine = Services.CoroutineManager.StartCoroutine(FadeOut(), null, CoroutineLayer.Music);
        }

        /// <summary>
        /// Fades out a track
        /// </summary>
        private IEnumerator FadeOut()
        {
            // Go through the fade out process
            state = State.FadeOut;
            yield return FadeOut(Source);
            state = State.Waiting;

            Destroy();
        }

        /// <summary>
        /// Checks for the timeout on track playback
        /// </summary>
        private IEnumerator TimeoutCheck()
        {
            // Save that we need to turn off looping
            Source.loop = false;

            // This runs until End stops it. For example, with Timeout 2, once the clip stops it
            // replays after Elapsed has summed past 2.
            while (true)
            {
                // Initialize the counter, then count
                timeoutCounter = this.Timeout;

                // Wait for the track to end (or the state to change)
                while (true)
                {
                    yield return null;
                    // The counter does not move while the clip is playing.
                    if (!Source.isPlaying)
                    {
                        // Start counting down
                        if ((timeoutCounter -= Constants.Elapsed) < 0)
                        {
                            Source.Play();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Destroys the track and removes it from memory
        /// </summary>
        private void Destroy()
        {
            // Destroy the audio source that's playing the track
            UnityEngine.Object.Destroy(Source.gameObject);
            Source = null;
        }

        #endregion
    }
}
