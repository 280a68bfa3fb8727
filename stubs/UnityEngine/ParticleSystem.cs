// Stand-in for UnityEngine.ParticleSystem (Unity engine): playback in game time, and the particles it has alive (each lives startLifetime
// seconds; emitted at emissionRate per second while playing and emitting); nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class ParticleSystem : Component
	{
		[SerializeField] private float _duration = 5f;
		[SerializeField] private bool _loop = true;
		[SerializeField] private bool _playOnAwake = true;
		[SerializeField] private bool _enableEmission = true;
		[SerializeField] private float _emissionRate = 10f;
		[SerializeField] private float _startLifetime = 5f;
		[SerializeField] private float _startSize = 1f;

		[NonSerialized] private bool _playing;
		[NonSerialized] private float _playStart;
		[NonSerialized] private float _nextEmission;
		[NonSerialized] private float _stoppedTime;
		[NonSerialized] private List<float> _births = new List<float>();

		private static float Now
		{
			get { return Time.time; }
		}

		public float duration
		{
			get { return _duration; }
			set { _duration = value; }
		}

		public bool loop
		{
			get { return _loop; }
			set { _loop = value; }
		}

		public bool playOnAwake
		{
			get { return _playOnAwake; }
			set { _playOnAwake = value; }
		}

		public float emissionRate
		{
			get { return _emissionRate; }
			set
			{
				Advance();
				_emissionRate = value;
				_nextEmission = Now;
			}
		}

		public bool enableEmission
		{
			get { return _enableEmission; }
			set
			{
				Advance();
				if (value && !_enableEmission)
				{
					_nextEmission = Now;
				}
				_enableEmission = value;
			}
		}

		public float startLifetime
		{
			get { return _startLifetime; }
			set { _startLifetime = value; }
		}

		public float startSize
		{
			get { return _startSize; }
			set { _startSize = value; }
		}

		// Playing from Play until Stop; a system that does not loop also ends once its duration is over and its particles are gone.
		public bool isPlaying
		{
			get
			{
				Advance();
				return _playing && (_loop || Now - _playStart < _duration || _births.Count > 0);
			}
		}

		public int particleCount
		{
			get
			{
				Advance();
				return _births.Count;
			}
		}

		// Seconds into the system's duration.
		public float time
		{
			get
			{
				if (!_playing)
				{
					return _stoppedTime;
				}
				float played = Now - _playStart;
				return _loop ? played % _duration : Mathf.Min(played, _duration);
			}
		}

		public void Play()
		{
			Play(true);
		}

		public void Play(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system.Begin();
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
				system.Halt();
			}
		}

		public void Clear()
		{
			Clear(true);
		}

		public void Clear(bool withChildren)
		{
			foreach (ParticleSystem system in Systems(withChildren))
			{
				system._births.Clear();
			}
		}

		private IEnumerable<ParticleSystem> Systems(bool withChildren)
		{
			return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
		}

		private void Begin()
		{
			Advance();
			if (_playing)
			{
				return;
			}
			_playing = true;
			_playStart = Now;
			_nextEmission = Now;
		}

		private void Halt()
		{
			Advance();
			if (!_playing)
			{
				return;
			}
			_stoppedTime = time;
			_playing = false;
		}

		// Emits what was due since the last look, then lets the particles older than their lifetime die.
		private void Advance()
		{
			float now = Now;
			if (_playing && _enableEmission && _emissionRate > 0f)
			{
				float end = _loop ? now : Mathf.Min(now, _playStart + _duration);
				float interval = 1f / _emissionRate;
				if (_nextEmission < now - _startLifetime)
				{
					_nextEmission += Mathf.Floor((now - _startLifetime - _nextEmission) / interval) * interval;
				}
				while (_nextEmission <= end)
				{
					_births.Add(_nextEmission);
					_nextEmission += interval;
				}
			}
			_births.RemoveAll(birth => now - birth >= _startLifetime);
		}

		private void OnEnable()
		{
			if (_playOnAwake)
			{
				Play(false);
			}
		}
	}
}
