/*
 * Wraps one SpriteAnimation made by Create, which every other member uses, so Create must run
 * first. Setting State or LookDirection replays the animation at once, so changing both plays
 * twice and the last name wins.
 */
using Core;
using UnityEngine;

// Plays a Jenny's sprite: its animations are named after the state and the look direction, e.g. "WalkDown".
public class JennyAnimator
{
	private SpriteAnimation sprite;
	private JennyAnimation state;
	private Direction lookDirection = Direction.Down;

	public GameObject GameObject { get { return sprite.GameObject; } }
	public bool IsDone { get { return sprite.IsDone; } }
	public bool IsVisible { set { sprite.Visible = value; } }
	public Color Color { set { sprite.Color = value; } }

	public JennyAnimation State
	{
		get { return state; }
		set
		{
			state = value;
			Play();
		}
	}

	public Direction LookDirection
	{
		get { return lookDirection; }
		set
		{
			lookDirection = value;
			Play();
		}
	}

	/// <summary>
	/// For example, state Attack and direction Left give "AttackLeft".
	/// </summary>
	private string AnimationName { get { return state.ToString() + lookDirection; } }

	public void Create(string spriteName, Transform parent)
	{
		sprite = Services.AnimationManager.CreateAnimation(spriteName, parent);
	}

	public void Destroy()
	{
		sprite.Destroy();
	}

	public void Play()
	{
		sprite.Play(AnimationName);
	}

	public void Pause()
	{
		sprite.Paused = true;
	}

	public IAnimationSettings GetCurrentAnimationSettings()
	{
		return sprite.GetAnimation(AnimationName);
	}
}
