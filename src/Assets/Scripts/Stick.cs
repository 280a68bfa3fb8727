/*
 * Swinging runs through BeginUsing, which checks the tile under the hit box for an active fire
 * basin in the current room. On a hit it sets a real-time deadline, and IsBurning compares against
 * that deadline.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;

// Ittle's first weapon. Swung into a burning fire basin it catches fire for a while.
public class Stick : MeleeWeapon
{
	/// <summary>
	/// Negative infinity keeps IsBurning false until the first basin is struck.
	/// </summary>
	private float extinguishTime = float.NegativeInfinity;

	protected override PlayerAnimation UseAnimation { get { return PlayerAnimation.StickUse; } }
	protected override float CooldownTime { get { return Constants.Stick.Cooldown; } }
	protected override float CancelTime { get { return Constants.Stick.CancelTime; } }
	protected override string UseSoundName { get { return "Stick Use"; } }
	protected override DamageType DamageType { get { return DamageType.Misc; } }
	protected override float KnockBackForce { get { return Constants.Stick.KnockBackForce; } }
	protected override float Reach { get { return Constants.Stick.Reach; } }
	protected override CollisionTags HitTags { get { return CollisionTags.Weapon | CollisionTags.PlayerWeapon | CollisionTags.Sword; } }

	public override int Damage { get { return Constants.Stick.Damage; } }
	/// <summary>
	/// Uses real time rather than game time, so the fire keeps counting down while the game is
	/// paused.
	/// </summary>
	public override bool IsBurning { get { return Time.realtimeSinceStartup < extinguishTime; } }

	// The real time at which the fire went (or goes) out.
	public float ExtinguishTime { get { return extinguishTime; } }

	protected override void BeginUsing(Direction toolDirection)
	{
		base.BeginUsing(toolDirection);

		Room room = Services.World.ActiveRoom as Room;
		Point tile = HitBox.Center.ToTilePosition();
		if (room != null && room.CheckActiveFireBasin(tile.ToWorldPosition()))
		{
			// A new strike restarts the full burn time instead of adding to what is left.
			extinguishTime = Time.realtimeSinceStartup + Constants.Stick.BurnTime;
		}
	}
}
