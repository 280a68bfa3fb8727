/*
 * Holds Ittle's animation state and look direction and plays the sprite animation named by joining
 * them. Setting either one to a new value restarts the animation, while setting an unchanged value
 * does nothing, so the animation is not reset each tick. Create must run first, since every play
 * goes through the sprite it makes.
 */
using Core;
using UnityEngine;

// Plays Ittle's sprite: its animations are named after the state and the look direction, e.g. "WalkingDown".
public class PlayerAnimator
{
	private SpriteAnimation sprite;
	private PlayerAnimation state;
	private Direction lookDirection = Direction.Down;

	public GameObject GameObject { get { return sprite.GameObject; } }
	public SpriteAnimation Sprite { get { return sprite; } }
	public Vector2 MoveDirection { get; set; }

	public PlayerAnimation State
	{
		get { return state; }
		set
		{
			if (state != value)
			{
				state = value;
				Restart();
			}
		}
	}

	public Direction LookDirection
	{
		get { return lookDirection; }
		set
		{
			// None is ignored, so she keeps her last look direction.
			if (value == Direction.None)
				return;
			// Folds directions to four sides: North to Up, West to Left, East to Right, and any
			// other value to Down.
			Direction look = Cardinal(value);
			if (look != lookDirection)
			{
				lookDirection = look;
				Restart();
			}
		}
	}

	/// <summary>
	/// For example, state Pushing looking Left gives "PushingLeft".
	/// </summary>
	private string AnimationName { get { return state.ToString() + DirectionName(lookDirection); } }

	public void Create(string spriteName, Transform parent)
	{
		sprite = Services.AnimationManager.CreateAnimation(spriteName, parent);
		Restart();
	}

	public void Restart()
	{
		sprite.Play(AnimationName);
	}

	public IAnimationSettings GetCurrentAnimationSettings()
	{
		return sprite.GetAnimation(AnimationName);
	}

	private static Direction Cardinal(Direction direction)
	{
		if (direction == Direction.Up || direction == Direction.North)
			return Direction.Up;
		if (direction == Direction.Left || direction == Direction.West)
			return Direction.Left;
		if (direction == Direction.Right || direction == Direction.East)
			return Direction.Right;
		return Direction.Down;
	}

	private static string DirectionName(Direction direction)
	{
		if (direction == Direction.Up)
			return "Up";
		if (direction == Direction.Left)
			return "Left";
		if (direction == Direction.Right)
			return "Right";
		return "Down";
	}
}
