using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;

// The portal wand's shot: the first teleportable thing it hits goes onto the active portal block, if there is one.
public class TeleportBolt : Projectile
{
	public override void Fire(Direction direction, Vector2 position)
	{
		base.Fire(direction, position);

		Create(Constants.TeleportWand.Bolt);
	}

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
		TeleportTarget target = Services.Player.ActiveTeleportTarget;
		if (target != null && target.CanTeleport)
		{
			foreach (RectCollider other in collidingObjects)
			{
				if (other.Tag is ITeleportable)
				{
					target.Teleport(other);
					break;
				}
			}
		}

		Remove();
	}

	protected override void Remove()
	{
		if (!isAlive)
			return;

		base.Remove();
		Destroy(gameObject);
	}
}
