/*
 * Orb projectile that damages the player by 1 with bump knockback on contact and removes itself
 * after any collision; ForceRemove lets other code end it early.
 */
using Core;
using Core.Collision;
using Core.Utility;
using System.Collections.Generic;
using UnityEngine;

// Magic Orb's projectile's aren't really bullets but whatever
class MagicOrbBullet : Projectile
{
    // Particle effect when positive cursed projectile
    [SerializeField]
    private UnityEngine.ParticleSystem _particles;

    /// <summary>
    /// Guards Remove so that a collision and ForceRemove together run the base removal and particle
    /// stop only once.
    /// </summary>
    private bool removed = false;

	public MagicOrbBullet()
	{ }

	public override void Fire(Vector2 direction, Vector2 position)
	{
        base.Fire(direction, position);

        _particles.Play();

        Create(Constants.MagicOrbBullet);
	}

	/// <summary>
	/// Empty override: the base late-tick code is not run for this projectile.
	/// </summary>
	protected override void CustomLateTick()
	{

	}

    protected override void Remove()
    {
        if (!removed)
        {
            removed = true;
            base.Remove();

            _particles.Stop();
            // The destroy delay is the particle system's current playback time.
            Destroy(gameObject, _particles.time);
        }
    }

    public void ForceRemove()
    {
        Remove();
    }

	protected override void OnCollision(List<RectCollider> collidingObjects)
	{
		foreach (var obj in collidingObjects)
		{
			if ((obj.CollisionTags & CollisionTags.Player) > 0)
			{
				Services.Player.Character.TakeDamage(1, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Bump);
				break;
			}
		}

		Remove();
	}

	public override void Teleport(Point tile)
	{
		Vector2 anchor = tile.ToWorldPosition() + Constants.TeleportWandTarget.IceBulletTeleportOffset;
		position2D.Position = anchor;
	}
}
