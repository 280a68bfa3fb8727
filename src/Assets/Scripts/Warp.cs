using UnityEngine;
using World.Settings;

/// <summary>
/// A warp does not use a collider. Once open, it checks the player's distance every tick.
/// </summary>
public class Warp : PrefabListItem, World.Interfaces.IDoor, Core.IUpdatable
{
	[SerializeField] private AudioSource[] _warpSounds = null;
	[SerializeField] private float _enterDist = 0.4f; // Instead of a collider...how far the player needs to be before we trigger the load transition.

	public override World.ObjectType Type { get { return World.ObjectType.Warp; } }
	public World.Interfaces.ITransportationObject Me { get; set; }
	public World.Interfaces.ITransportationObject LinkedDoor { get; set; }
	public World.Interfaces.ITriggerGroup TriggerGroup { get; set; }
	public Core.Direction Direction { get; set; }
	public bool IsSolid { get; set; }
	public bool IsAutoSolid { get; set; }
	public World.DoorType DoorType { get; set; }
	public string TargetZone { get; set; }

	public Transform Transform { get { return transform; } }
	public Vector2 PlayerTransitionPosition { get; private set; }
	public Vector2 PlayerPosition { get; private set; }

	private SpriteAnimation sprite;

	// IUpdatable interface
	public int UpdateOrder { get { return Core.Constants.UpdateOrder.Stair; } }
	public int StartOrder { get { return Core.Constants.StartupOrder.Stair; } }

	public bool IsOpen { get; private set; }
	public int WarpID { get; set; }

	// IRoomObject interface
	public void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		Position2D.Set2DPosition(transform, Core.Utility.Position.ToWorldPosition(tilePosition), Core.Constants.DepthOrder.BelowShadow);
		// The centre of the tile: the tile's world position plus half a tile on each axis.
		PlayerTransitionPosition = Core.Utility.Position.ToWorldPosition(tilePosition) + new Vector2(Core.Constants.Tile.Width / 2.0f, Core.Constants.Tile.Height / 2.0f); ;
		PlayerPosition = PlayerTransitionPosition;

		sprite = Services.AnimationManager.CreateAnimation("Warp", transform);
		sprite.Play(IsOpen ? "Active" : "Inactive");
	}

	public void DestroyVisuals(World.Interfaces.IRoom owningRoom)
	{
		sprite.PackedSprite.Delete();
	}

	public void Open()
	{
		IsOpen = true;
		sprite.Play(IsOpen ? "Active" : "Inactive");

		// Register to listen for player collisions
		Core.UpdateManager.Add(this);
	}

	private bool ignorePlayerCollision = false;
	private bool IsPlayerClose
	{
		get
		{
			Vector2 playerPos = Services.Player.Character.FeetPosition;
			Vector2 warpPos = PlayerPosition;

			// Squared distances avoid a square root. With the default 0.4, the threshold is 0.16.
			float distance = Vector2.SqrMagnitude(warpPos - playerPos);
			return distance < _enterDist * _enterDist;
		}
	}

	private void PlayerEntered()
	{
		// Track
		Services.ProfileManager.ActiveProfile.UsedWarp = new Profile.Progress(true);

		// Play warp sound
		Services.AudioManager.PlayOneShot(_warpSounds, AudioManager.AudioLayer.World);

		// Change rooms ASAP before anything else occurs
		Services.World.ChangeRoom(Me);

		// Set direction for player
		Services.Player.Animator.LookDirection = Core.Direction.East;
		Services.Player.Animator.State = PlayerAnimation.Standing;

		// Shimmer
		Transform shimmer = Services.ParticleSystemManager.CreateParticleSystem("WarpOutParticle");
		shimmer.position = transform.position + new Vector3(0.5f, -0.5f, 0f);
		Destroy(shimmer.gameObject, 2.5f);
	}

	public void EnterTransitionBegin()
	{
		bool canWarp = Services.ProfileManager.ActiveProfile.IsWarpActive(WarpID);
		if (canWarp)
		{
			Open();
			// A warp that is already open ignores the player until they leave its radius, so
			// arriving on it doesn't warp them straight back.
			ignorePlayerCollision = true;
		}
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
	}

	public void PreExitBegin()
	{
		// Only open warps were added to UpdateManager.
		if (IsOpen)
		{
			// Deactivate ourselves so the player doesn't update during or after exit transition
			Core.UpdateManager.Remove(this);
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
		// If we've triggered the trap chest event before, we should force a cutscene exit here.
		if (Services.Player.HasOpenedMoneyChestRecently)
		{
			Services.CutsceneManager.Trigger(13);
			// The flag is cleared so this cutscene runs once per chest opening.
			Services.Player.HasOpenedMoneyChestRecently = false;
		}
	}

	// IUpdatable interface
	public void Initialize()
	{
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
		// Edge-triggered: entering the radius fires once, and it re-arms only after the player
		// leaves.
		bool currentState = IsPlayerClose;
		if (ignorePlayerCollision && !currentState)
		{
			// Player has left trigger area
			ignorePlayerCollision = false;
		}
		else if (!ignorePlayerCollision && currentState)
		{
			// Player entered the trigger area
			PlayerEntered();

			// Set flag to prevent retrigger?
			ignorePlayerCollision = true;
		}
	}

	public void LateTick()
	{
	}
}
