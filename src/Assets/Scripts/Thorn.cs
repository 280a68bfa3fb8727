using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;

// The thorn that a Cactus or a PetalSlug shoots: it flies until it hits something and hurts Ittle if that is her.
public class Thorn : Projectile
{
	private SpriteAnimation sprite;

	public override void Fire(Vector2 direction, Vector2 position)
	{
		base.Fire(direction, position);

		sprite = Services.AnimationManager.CreateAnimation("Thorn", transform);
		sprite.Play("Idle");
		sprite.Transform.localRotation = Quaternion.Euler(0f, 0f, -Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		Create(Constants.Thorn);
	}

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
		foreach (RectCollider other in collidingObjects)
		{
			if ((other.CollisionTags & CollisionTags.Player) != 0)
			{
				Services.Player.Character.TakeDamage(Constants.Thorn.Damage, (Services.Player.Character.Collider.Center - Collider.Center).normalized, DamageType.Bump);
				break;
			}
		}

		Remove();
	}

	protected override void Remove()
	{
		if (!isAlive)
			return;

		base.Remove();

		sprite.Destroy();
		Destroy(gameObject);
	}
}
