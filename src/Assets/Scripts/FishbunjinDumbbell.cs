/*
 * Dumbbell projectile that flies inside a rectangle given by SetBounds and reflects off its edges.
 * It can steer toward the player after a delay, and it hurts the player or non-boss enemies it
 * touches. Both Fire overloads run the base launch and then Setup, which loads the projectile
 * data, adjusts homing speed and lifetime, and builds the sprite that Remove later destroys. Each
 * Tick applies homing first and then bounces if the position has left the bounds. With _dontRemove
 * set, bounces and hits leave it alive, and KillBell removes it directly.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The Fishbunjin's dumbbell projectile.
/// </summary>
class FishbunjinDumbbell : Projectile
{
    [SerializeField]
    private Vector2 _spriteOffset = Vector2.zero;

    [SerializeField]
    private AudioSource[] _hitPlayerSounds;

    [SerializeField]
    private AudioSource[] _despawnSounds;

    private SpriteAnimation sprite;
    private int numBounces = 0;
    private float homeTimer;
    /// <summary>
    /// Must be set through SetBounds before the first Tick; a default Bounds is a zero-size box at
    /// the origin, so almost any position would count as out of bounds.
    /// </summary>
    private Bounds bounceBounds;

    [SerializeField]
    private int _maxBounces = 1;

    [SerializeField]
    private bool _isHoming = false;

    [SerializeField]
    private float _timeBeforeHome = 0.5f;

    // FishBunjin's bell should not despawn until it is destroyed
    [SerializeField]
    private bool _dontRemove = false;
    public FishbunjinDumbbell()
    {
    }

    // Checks if projectile is in bounce bounds
    private bool IsInBounds()
    {
        Vector2 pos = Position;
        // Edges are inclusive, so a position exactly on an edge is still in bounds.
        return pos.x >= bounceBounds.min.x && pos.x <= bounceBounds.max.x && pos.y >= bounceBounds.min.y && pos.y <= bounceBounds.max.y;
    }

    private void BounceToBounds()
    {
        Vector2 pos = Position;
        // Each axis that is out contributes a unit component pointing inward; when both are out,
        // normalizing gives a diagonal normal such as (0.707, 0.707).
        Vector2 bounceNormal = Vector2.zero;

        if (pos.x < bounceBounds.min.x)
        {
            pos.x = bounceBounds.min.x + 0.1f;
            bounceNormal.x = 1;
        }
        else if (pos.x > bounceBounds.max.x)
        {
            pos.x = bounceBounds.max.x - 0.1f;
            bounceNormal.x = -1;
        }
        if (pos.y < bounceBounds.min.y)
        {
            pos.y = bounceBounds.min.y + 0.1f;
            bounceNormal.y = 1;
        }
        else  if (pos.y > bounceBounds.max.y)
        {
            pos.y = bounceBounds.max.y - 0.1f;
            bounceNormal.y = -1;
        }

        bounceNormal.Normalize();
        
        // Mirror reflection d - 2n(n·d): moving (0.1, -0.05) past the bottom edge gives normal (0,
        // 1), dot -0.05, and new direction (0.1, 0.05).
        directionVector = directionVector - 2 * bounceNormal * Vector2.Dot(bounceNormal, directionVector);

        if (!_dontRemove)
        {
            // Post-increment compares the old count: with _maxBounces 1, the first edge contact
            // reflects (0 >= 1 is false) and the second explodes and removes, and the return skips
            // the bounce sound.
            if (numBounces++ >= _maxBounces && !_dontRemove)
            {
                var explosion = Services.ParticleSystemManager.CreateParticleSystem("Explosion");
                explosion.localPosition = transform.position;
                Remove();
                return;
            }
        }

        Services.AudioManager.PlayOneShot(_bounceSound, transform.position, AudioManager.AudioLayer.World);
    }

    public override void Tick()
    {
        base.Tick();

        if (_isHoming)
        {
            homeTimer -= Constants.Elapsed;
            if (homeTimer < 0)
            {
                Vector2 playerDir = (Services.Player.Position - Position).normalized;
                // Blends the current velocity toward a 0.125-length vector aimed at the player,
                // scaled by twice the elapsed time, then rescales so the speed stays exactly 0.125
                // while homing.
                directionVector += (playerDir * 0.125f - directionVector) * 2 * Constants.Elapsed;
                directionVector = directionVector.normalized * 0.125f;
            }
        }

        if (!IsInBounds())
        {
            BounceToBounds();
        }
    }

    protected override void CustomLateTick()
    {
        base.CustomLateTick();
    }

    private void Setup()
    {
        Create(Constants.FishbunjinDumbbell);

        if (_isHoming)
        {
            // Homing dumbbells start at half speed and have their lifetime counter multiplied by
            // 50, with homing held off for _timeBeforeHome.
            directionVector *= 0.5f;
            liveCounter = liveCounter * 50;
            homeTimer = _timeBeforeHome;
        }

        // The sprite is created on every Fire; Remove destroys it, so Remove expects Setup to have
        // run.
        sprite = Services.AnimationManager.CreateAnimation("Fishbunjin", transform);
        sprite.PackedSprite.autoResize = true;
        sprite.PackedSprite.width = 1;
        sprite.PackedSprite.height = 0.8f;
        sprite.Transform.localPosition = _spriteOffset;
        sprite.Play("Dumbbell");
    }

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);
        Setup();
    }

    public override void Fire(Vector2 direction, Vector2 position)
    {
        base.Fire(direction, position);
        Setup();
    }

    public void SetBounds(Bounds bounds)
    {
        bounceBounds = bounds;
    }

    protected override void Remove()
    {
        base.Remove();

        Services.AudioManager.PlayOneShot(_despawnSounds, transform.position, AudioManager.AudioLayer.World);

        sprite.Destroy();
        Destroy(gameObject);
    }

    // Allow the kills from the Fish boss, since this doesn't count as an IBoss.
    public void KillBell()
    {
        Remove();
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        // Only the first qualifying hit is handled; if nothing in the list qualifies, the dumbbell
        // stays alive.
        foreach (RectCollider obj in collidingObjects)
        {
            if ((obj.CollisionTags & CollisionTags.Player) > 0)
            {
                // Knockback is the unit vector from the dumbbell to the player, doubled.
                Services.Player.Character.TakeDamage(
                    Constants.FishbunjinDumbbell.Damage, 
                    (Services.Player.Character.Collider.Center - Collider.Center).normalized * 2, 
                    DamageType.Misc);
                Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);
                if (!_dontRemove)
                {
                    Remove();
                }
                return;
            }
            else if ((obj.CollisionTags & CollisionTags.Enemy) > 0)
            {
                Character enemy = obj.Tag as Character;
                // Enemies whose owner is an IBoss are skipped and the loop keeps checking the
                // remaining colliders.
                if (enemy != null && !(enemy.Owner is IBoss))
                {
                    enemy.TakeDamage(
                        Constants.FishbunjinDumbbell.Damage,
                        (enemy.Collider.Center - Collider.Center).normalized * 2,
                        DamageType.Misc);
                    // Enemy hits reuse the player-hit sounds.
                    Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);
                    if (!_dontRemove)
                    {
                        Remove();
                    }
                    return;
                }
            }
        }
    }

	protected override void OnReflect()
	{
        Collider.CollidesWithTags |= CollisionTags.Boss;
	}

	public override void Teleport(Point tile)
	{
		Vector2 anchor = tile.ToWorldPosition() + new Vector2(0.5f, 0.05f);
		position2D.Position = anchor;
	}
}
