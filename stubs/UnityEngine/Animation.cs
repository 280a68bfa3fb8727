// Stand-in for UnityEngine.Animation (Unity engine, legacy): plays its default clip in game time; isPlaying until Stop or the end of a clip
// that does not loop. Each frame after Update (and once at the end of a clip) it sets what the clip's curves animate; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		private static readonly List<Animation> _playingAnimations = new List<Animation>();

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
			if (!_playingAnimations.Contains(this))
			{
				_playingAnimations.Add(this);
			}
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

		// The engine's animation step: every playing clip sets its curves' values at its time.
		internal static void SampleAll()
		{
			foreach (Animation animation in _playingAnimations.ToArray())
			{
				if (!animation || !animation._playing)
				{
					_playingAnimations.Remove(animation);
					continue;
				}
				float time = Time.time - animation._startTime;
				if (!animation.Loops && time >= animation._clip.length)
				{
					time = animation._clip.length;
					_playingAnimations.Remove(animation);
				}
				else if (animation.Loops && animation._clip.length > 0f)
				{
					time %= animation._clip.length;
				}
				animation.Sample(time);
			}
		}

		internal static void ResetAll()
		{
			_playingAnimations.Clear();
		}

		private void Sample(float time)
		{
			foreach (AnimationClip.Binding binding in _clip.bindings)
			{
				Transform target = string.IsNullOrEmpty(binding.Path) ? transform : transform.Find(binding.Path);
				Component component = target == null ? null : target.GetComponent(binding.Type);
				if (component == null)
				{
					continue;
				}
				float value = binding.Curve.Evaluate(time);
				const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
				FieldInfo field = binding.Type.GetField(binding.Property, flags);
				PropertyInfo property = field == null ? binding.Type.GetProperty(binding.Property, flags) : null;
				Type valueType = field != null ? field.FieldType : property.PropertyType;
				object boxed = valueType == typeof(bool) ? (object)(value != 0f) : valueType == typeof(int) ? (object)(int)value : value;
				if (field != null)
				{
					field.SetValue(component, boxed);
				}
				else
				{
					property.SetValue(component, boxed);
				}
			}
		}
	}
}
