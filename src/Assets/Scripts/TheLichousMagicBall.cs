using System.Collections.Generic;
using Core;
using Core.Collision;
using UnityEngine;

// The magic ball that TheLichousTurnip fires in the direction it faces: it hurts Ittle, and sent back by her weapon it
// hurts the boss.
public class TheLichousMagicBall : Projectile
{
	[SerializeField]
	private AudioSource[] _hitSounds;

	public override void Fire(Direction direction, Vector2 position)
	{
		base.Fire(direction, position);
		Create(Constants.TheLichousMagicBall);
	}

	protected override void OnReflect()
	{
		Collider.CollidesWithTags |= CollisionTags.Boss;
	}

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
		foreach (RectCollider other in collidingObjects)
		{
			if ((other.CollisionTags & CollisionTags.Player) != 0)
			{
				Services.Player.Character.TakeDamage(Constants.TheLichousMagicBall.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Misc);
				break;
			}
			if ((other.CollisionTags & CollisionTags.Boss) != 0)
			{
				((Character)other.Tag).TakeDamage(1, Vector2.zero, DamageType.Bump);
				break;
			}
		}

		Services.AudioManager.PlayOneShot(_hitSounds, transform.position, AudioManager.AudioLayer.World);
		Remove();
	}

	protected override void Remove()
	{
		base.Remove();
		Destroy(gameObject);
	}
}
