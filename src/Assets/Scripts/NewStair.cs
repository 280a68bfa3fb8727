/*
 * A stair tile that sends the player on through it once her feet step onto its square.
 * CreateVisuals places it below shadows and makes its "Stair" sprite. A BossDrop stair starts
 * hidden and is handed to MechaItan.Stairs. When the room's enter transition ends, a visible stair
 * activates and joins the UpdateManager. A BossDrop stair is shown first if the profile has beaten
 * the castle boss. PreExitBegin takes it out again, and while it is registered, Tick compares the
 * player's feet with its tile and calls ChangeRoom with Me.
 */
using Core;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class NewStair : PrefabListItem, IRoomObject, IUpdatable
{
	private SpriteAnimation sprite;
	/// <summary>
	/// Guards the UpdateManager so Activate and PreExitBegin never add or remove the stair twice.
	/// </summary>
	private bool isUpdating;

	public override ObjectType Type { get { return ObjectType.NewStair; } }
	public ITransportationObject Me { get; set; }
	public ITransportationObject LinkedStair { get; set; }
	// MechaItan's stairs: hidden until he drops them (MechaItan.Stairs).
	public bool BossDrop { get; set; }

	public Transform Transform { get { return transform; } }
	public SpriteAnimation Sprite { get { return sprite; } }
	public Vector2 WorldPosition { get; private set; }

	public int UpdateOrder { get { return Constants.UpdateOrder.Stair; } }
	public int StartOrder { get { return Constants.StartupOrder.Stair; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		WorldPosition = Core.Utility.Position.ToWorldPosition(tilePosition);
		Position2D.Set2DPosition(transform, WorldPosition, Constants.DepthOrder.BelowShadow);

		sprite = Services.AnimationManager.CreateAnimation("Stair", transform);
		if (BossDrop)
		{
			sprite.Visible = false;
			MechaItan.Stairs = this;
		}
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		sprite.Destroy();
	}

	// The stairs lead on from now.
	public void Activate()
	{
		if (!isUpdating)
		{
			UpdateManager.Add(this);
			isUpdating = true;
		}
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// MechaItan's stairs stay once he is beaten.
		if (BossDrop && Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value)
			sprite.Visible = true;
		if (sprite.Visible)
			Activate();
	}

	public void PreExitBegin()
	{
		if (isUpdating)
		{
			UpdateManager.Remove(this);
			isUpdating = false;
		}
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}

	public void Initialize()
	{
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
		Vector2 feet = Services.Player.Character.FeetPosition;
		// The square is half-open. For WorldPosition (3, 5), feet at (3.99, 5.5) trigger the
		// change, while feet at (4, 5.5) do not.
		if (feet.x >= WorldPosition.x && feet.x < WorldPosition.x + 1 && feet.y >= WorldPosition.y && feet.y < WorldPosition.y + 1)
			Services.World.ChangeRoom(Me);
	}

	public void LateTick()
	{
	}
}
