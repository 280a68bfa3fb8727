/*
 * Boss laser bolt whose travel direction turns by _rotation degrees about the screen axis on every
 * late tick, with the sprite kept facing along it. Any collision plays a hit sound, damages the
 * player with electricity if the player was hit, spawns a hit effect and removes the bolt.
 */
using Core;
using Core.Collision;
using Core.Utility;
using System.Collections.Generic;
using UnityEngine;

// Used for Laser crystal boss attack
class Laser : Projectile
{
	[SerializeField]
	private float _rotation = 1f;

    [SerializeField]
    private AudioSource[] _hitSounds;

	private SpriteAnimation sprite;

	public Laser()
	{
	}

	public override void Fire(Vector2 direction, Vector2 position)
	{
		base.Fire(direction, position);

		sprite = Services.AnimationManager.CreateAnimation("Laser", transform);
		sprite.Play("Idle");
		Create(Constants.Laser);

		// Negated atan2: a direction of (0, 1) gives 90 degrees, so the sprite is rotated to -90.
		float angle = -Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg;
		sprite.Transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
	}

	protected override void CustomLateTick()
	{
		// rotate self
		Quaternion rotation = Quaternion.AngleAxis(_rotation, Vector3.forward);
		// With _rotation at 1, the path turns a full circle every 360 late ticks.
		directionVector = rotation * directionVector;

		float angle = -Mathf.Atan2(directionVector.y, directionVector.x) * Mathf.Rad2Deg;
		sprite.Transform.localRotation = Quaternion.Euler(0.0f, 0.0f, angle);
	}

	protected override void Remove()
	{
		base.Remove();

		// Hide sprite while explosion plays
		sprite.Visible = false;
		sprite.PackedSprite.Delete();

		// The object, including the LaserHit effect parented to it, is destroyed half a second
		// later.
		Destroy(gameObject, 0.5f);
	}

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
        Services.AudioManager.PlayOneShot(_hitSounds, transform.position, AudioManager.AudioLayer.World);

		foreach (var obj in collidingObjects)
		{
			if ((obj.CollisionTags & CollisionTags.Player) > 0)
			{
				Services.Player.Character.TakeDamage(
                    Constants.Laser.Damage, 
                    Services.Player.Character.Collider.Center - Collider.Center, 
                    DamageType.Electricity);
				break;
            }
		}

		// Spawned on every collision, whether or not the player was among the hits.
		Services.ParticleSystemManager.CreateParticleSystem("LaserHit", transform);
		Remove();
	}

	public override void Teleport(Point tile)
	{
		Vector2 anchor = tile.ToWorldPosition() + Constants.TeleportWandTarget.IceBulletTeleportOffset;
		position2D.Position = anchor;
	}
}
