// Stand-in for UnityEngine.Animation (Unity engine, legacy): plays its default clip in game time; isPlaying until Stop or the end of a clip
// that does not loop (nothing is animated).
using System;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		[SerializeField] private AnimationClip _clip;
		[SerializeField] private bool _playAutomatically = true;
		[SerializeField] private WrapMode _wrapMode = WrapMode.Default;

		[NonSerialized] private bool _playing;
		[NonSerialized] private float _startTime;

		public AnimationClip clip
		{
			get { return _clip; }
			set { _clip = value; }
		}

		public bool playAutomatically
		{
			get { return _playAutomatically; }
			set { _playAutomatically = value; }
		}

		public WrapMode wrapMode
		{
			get { return _wrapMode; }
			set { _wrapMode = value; }
		}

		public bool isPlaying
		{
			get
			{
				if (_playing && !Loops && Time.time - _startTime >= _clip.length)
				{
					_playing = false;
				}
				return _playing;
			}
		}

		private bool Loops
		{
			get
			{
				WrapMode mode = _wrapMode != WrapMode.Default ? _wrapMode : _clip.wrapMode;
				return mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever;
			}
		}

		public bool Play()
		{
			if (_clip == null)
			{
				return false;
			}
			_playing = true;
			_startTime = Time.time;
			return true;
		}

		public void Stop()
		{
			_playing = false;
		}

		private void OnEnable()
		{
			if (_playAutomatically)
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
