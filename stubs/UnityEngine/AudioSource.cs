// Stand-in for UnityEngine.AudioSource (Unity engine): plays its clip in unscaled game time, as the engine's audio clock ignores the time scale;
// isPlaying holds from Play until Stop, Pause or the clip's end (a looping source plays on).
using System;

namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		private AudioClip _clip;
		private float _volume = 1f;
		private bool _loop;

		[NonSerialized] private bool _playing;
		[NonSerialized] private float _startTime;
		[NonSerialized] private float _position;

		private static float Now
		{
			get { return Time.realtimeSinceStartup; }
		}

		public AudioClip clip
		{
			get { return _clip; }
			set
			{
				_clip = value;
				_playing = false;
				_position = 0f;
			}
		}

		public float volume
		{
			get { return _volume; }
			set { _volume = Mathf.Clamp01(value); }
		}

		public bool loop
		{
			get { return _loop; }
			set
			{
				Refresh();
				_loop = value;
			}
		}

		public bool isPlaying
		{
			get
			{
				Refresh();
				return _playing;
			}
		}

		// Seconds into the clip.
		public float time
		{
			get
			{
				Refresh();
				if (!_playing)
				{
					return _position;
				}
				float played = Now - _startTime;
				return _loop && _clip.length > 0f ? played % _clip.length : played;
			}
			set
			{
				float length = _clip != null ? _clip.length : 0f;
				float position = Mathf.Clamp(value, 0f, length);
				Refresh();
				if (_playing)
				{
					_startTime = Now - position;
				}
				else
				{
					_position = position;
				}
			}
		}

		public int timeSamples
		{
			get { return _clip != null ? (int)(time * _clip.frequency) : 0; }
			set
			{
				if (_clip != null && _clip.frequency > 0)
				{
					time = (float)value / _clip.frequency;
				}
			}
		}

		// Resumes after Pause; otherwise starts the clip from the start (or from the time set while stopped).
		public void Play()
		{
			if (_clip == null)
			{
				return;
			}
			Refresh();
			if (_playing)
			{
				_position = 0f;
			}
			_playing = true;
			_startTime = Now - _position;
			_position = 0f;
		}

		public void Stop()
		{
			_playing = false;
			_position = 0f;
		}

		public void Pause()
		{
			if (!isPlaying)
			{
				return;
			}
			_position = time;
			_playing = false;
		}

		// A non-looping clip that has played to its end stops and goes back to its start.
		private void Refresh()
		{
			if (_playing && !_loop && (_clip == null || Now - _startTime >= _clip.length))
			{
				_playing = false;
				_position = 0f;
			}
		}

		private void OnEnable()
		{
			if (!_playing)
			{
				Play();
			}
		}

		private void OnDisable()
		{
			Stop();
		}
	}
}
