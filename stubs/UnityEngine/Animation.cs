// Stand-in for UnityEngine.Animation (Unity engine, legacy): plays its clip once in game time. Each frame after Update (and once at the
// end of the clip) it sets the fields the clip's curves animate; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Animation : Behaviour
	{
		private static readonly List<Animation> _playingAnimations = new List<Animation>();

		[SerializeField] private AnimationClip _clip = null;

		[NonSerialized] private bool _playing;
		[NonSerialized] private float _startTime;

		public bool playAutomatically { get; set; } = true;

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
			if (playAutomatically)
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
				if (time >= animation._clip.length)
				{
					time = animation._clip.length;
					_playingAnimations.Remove(animation);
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
				FieldInfo field = binding.Type.GetField(binding.Property, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				field.SetValue(component, field.FieldType == typeof(bool) ? (object)(value != 0f) : value);
			}
		}
	}
}
