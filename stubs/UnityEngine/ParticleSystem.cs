// Stand-in for UnityEngine.ParticleSystem (Unity engine): a looping system's playback in game time; no particles are kept or drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		private const float Duration = 5f;

		[NonSerialized] private bool _playing;
		[NonSerialized] private float _playStart;
		[NonSerialized] private float _stoppedTime;

		public bool playOnAwake { get; set; } = true;

		public bool enableEmission { get; set; }

		public float startLifetime { get; } = 5f;

		public float startSize { get; set; }

		public bool isPlaying
		{
			get { return _playing; }
		}

		// Seconds into the system's duration.
		public float time
		{
			get { return _playing ? (Time.time - _playStart) % Duration : _stoppedTime; }
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (!system._playing)
				{
					system._playing = true;
					system._playStart = Time.time;
				}
			}
		}

		public void Stop()
		{
			Stop(true);
		}

		public void Stop(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				if (system._playing)
				{
					system._stoppedTime = system.time;
					system._playing = false;
				}
			}
		}

		// No particles are kept, so there are none to clear.
		public void Clear()
		{
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		private void OnEnable()
		{
			if (playOnAwake)
			{
				Play(false);
			}
		}
	}
}
