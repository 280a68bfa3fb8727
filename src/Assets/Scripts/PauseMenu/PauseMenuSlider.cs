/*
 * Each frame, places the slider knob between `_left` and `_right` with Misc.LinearStep, using the
 * current music, sound or d-pad scale value as the step input.
 */
using UnityEngine;
using System;

using Core.Utility;

public class PauseMenuSlider : PauseMenuObject
{
	#region Enums
	public enum Type
	{
		Music,
		Sound,
		
		DPadScale
	}
	#endregion
	[SerializeField]
	Type _type = Type.Music;
	
	[SerializeField]
	Vector3 _left = Vector3.zero;
	
	[SerializeField]
	Vector3 _right = Vector3.zero;

	public float value
	{
		get
		{
			switch (_type)
			{
			case Type.Music:
				return MusicPlayer.MusicMultiplier;
			case Type.Sound:
				return AudioManager.SoundMultiplier;
			case Type.DPadScale:
				return Services.ProfileManager.GlobalProfile.DPadScale;
			}
			
			// Returned only for an enum value none of the cases covers.
			return -1f;
		}
	}

	void Awake()
	{
		
	}

	void Update()
	{
		transform.localPosition = Misc.LinearStep(_left, _right, value);
	}
}
