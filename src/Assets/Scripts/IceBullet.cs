/*
 * Player ice shot that, on striking a wall, freezes an ice mirror onto the wall tile ahead of it
 * and then disappears. OnCollision records the hit box of a wall it touches. Without a wall it
 * removes the bullet at once, playing a vanish sound unless an enemy or boss was among the hits. A
 * wall hit is finished in CustomLateTick, which checks the collision tags, tries to place a mirror
 * and removes the bullet. Fire attaches a following loop sound and particle trail, which Remove
 * winds down.
 */
using Core;
using Core.Collision;
using Core.Utility;
using System.Collections.Generic;
using UnityEngine;
using World;
using ConstantTypes = Core.ConstantTypes;

class IceBullet : Projectile
{
    [SerializeField]
    private IceMirror _iceMirror;

    [SerializeField]
    private AudioSource[] _iceShotDissapearSounds;

    [SerializeField]
    private AudioSource[] _flySounds;

    private Rectangle collidingWallBoundingBox;
    private AudioSource loopSound;
    private ParticleSystem particles;

    protected override void CustomLateTick()
    {
        // Runs only for walls that are not also obstacles.
        if ((collisionWith & CollisionTags.Wall) == CollisionTags.Wall && (collisionWith & CollisionTags.Obstacle) != CollisionTags.Obstacle)
        {
            // The short-circuit || tries the centre and then each corner, stopping at the first
            // point that finds a wall, so at most one mirror is spawned.
            bool spawnedMirror = CheckFreeze(Collider.Center) || 
                                 CheckFreeze(Collider.TopLeft) || 
                                 CheckFreeze(Collider.TopRight) || 
                                 CheckFreeze(Collider.BottomLeft) || 
                                 CheckFreeze(Collider.BottomRight);

            if (!spawnedMirror)
            {
                Debug.Log("Could not find wall to freeze.");
            }


            collidingWallBoundingBox = Rectangle.Empty;
            Remove();
        }
    }

    private bool CheckFreeze(Vector2 colPos)
    {
        // Probes half a unit ahead of the point in the firing direction and converts that position
        // to a tile.
        Point wallPos = (colPos + Core.Utility.Position.GetVectorFromDirection(direction) * 0.5f).ToTilePosition();
        TileType tileType = Services.World.GetTileTypeAt(wallPos);

        // Relies on the wall tile types lying between Wall and WallCorner in the TileType
        // ordering.
        if (tileType >= TileType.Wall && tileType <= TileType.WallCorner)
        {
            IceMirror mirror = Instantiate(_iceMirror);
            mirror.Freeze(new Vector2(wallPos.X, wallPos.Y), direction);
            return true;
        }

        return false;
    }

    public override void Fire(Direction direction, Vector2 position)
    {
        base.Fire(direction, position);
        
        loopSound = Services.AudioManager.Play(_flySounds, transform.position, AudioManager.AudioLayer.World);
        // Parenting keeps the fly sound following the bullet; LateUpdate then converts its
        // position for audio each frame.
        loopSound.transform.parent = transform;
        loopSound.transform.localPosition = Vector3.zero;

        particles = new ParticleSystem("IceBullet", transform, true);
        // South-facing shots get the trail recentered on the bullet's origin.
        if(this.direction == Direction.South)
        {
            particles.Transform.localPosition = Vector3.zero;
        }

        Create(Constants.IceBullet);
    }

    protected override void Create(ConstantTypes.Projectile data)
    {
        base.Create(data);

		if (Services.World.ActiveFloor.Index == 0)
		{
			// On floor index 0 the bullet also collides with objects tagged Behind.
			Collider.CollidesWithTags |= CollisionTags.Behind;
		}
    }

    protected override void Remove()
    {
        base.Remove();

        particles.Emit = false;
        // Destruction waits for the particles' maximum energy so the trail can fade;
        // Destroy(loopSound) removes only the audio component.
        Destroy(gameObject, particles.MaxEnergy);
        Destroy(loopSound);
    }

    void LateUpdate()
    {
        if (loopSound != null)
            loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        bool ignoreCollision = false;

        foreach (RectCollider obj in collidingObjects)
        {
            if ((obj.CollisionTags & CollisionTags.Wall) > 0)
            {
                collidingWallBoundingBox = obj.GetHitBox();
                // Only the first wall is recorded; while it is set, OnCollision leaves the bullet
                // alive for CustomLateTick to handle.
                break;
            }
            else if ((obj.CollisionTags & CollisionTags.Enemy) > 0 || (obj.CollisionTags & CollisionTags.Boss) > 0)
            {
                ignoreCollision = true;
            }
        }

        if (collidingWallBoundingBox == Rectangle.Empty)
        {
            if (!ignoreCollision)
            {
                Services.AudioManager.PlayOneShot(_iceShotDissapearSounds, transform.position, AudioManager.AudioLayer.World);
            }
            Remove();
        }
    }

	public override void Teleport(Point tile)
	{
		Vector2 anchor = tile.ToWorldPosition() + Constants.TeleportWandTarget.IceBulletTeleportOffset;
		position2D.Position = anchor;
	}
}
