using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;

// A fire ball of the ring that TheLichousTurnip casts: it flies until it hits something and burns Ittle.
public class TheLichousFireBall : Projectile
{
	public override void Fire(Vector2 direction, Vector2 position)
	{
		base.Fire(direction, position);
		Create(Constants.TheLichousFireBall);
	}

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
		foreach (RectCollider other in collidingObjects)
		{
			if ((other.CollisionTags & CollisionTags.Player) != 0)
			{
				Services.Player.Character.TakeDamage(Constants.TheLichousFireBall.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Fire);
				break;
			}
		}

		Remove();
	}

	protected override void Remove()
	{
		base.Remove();
		Destroy(gameObject);
	}
}
