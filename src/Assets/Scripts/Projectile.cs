/*
 * Moves a shot by a fixed step on each world update until it times out, hits something or its room
 * is left. Fire sets the heading. A subclass's Create then scales that heading to a per-frame step
 * and registers the collider, the update and the room object. Tick tests the next position against
 * the collision manager and either moves, turns back off a player's melee weapon, or passes the
 * hits to OnCollision. Remove undoes Create's registrations once.
 */
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using ConstantTypes = Core.ConstantTypes;

// A shot that flies in a straight line each frame (directionVector is the step of one frame, in game space)
// until its collider is stopped, its time runs out or the room is left. The collider comes with the prefab.
[RequireComponent(typeof(Position2D))]
public abstract class Projectile : MonoBehaviour, IUpdatable, IRoomObjectTransitions, ITeleportable
{
	[SerializeField]
	private RectCollider _collider;
	[SerializeField]
	protected AudioSource[] _bounceSound;

	protected Position2D position2D;
	protected ConstantTypes.Projectile data;
	protected Direction direction;
	protected Vector2 directionVector;
	protected CollisionTags collisionWith;
	protected SpriteAnimation shadowSprite;
	protected bool isAlive;
	protected float liveCounter;

	/// <summary>
	/// Refilled by each Tick's collision query and cleared first, so hits from earlier frames never
	/// count.
	/// </summary>
	private readonly List<RectCollider> collidedAgainst = new List<RectCollider>();
	// The weapon that sent the shot back: it flies on through it until it is clear of it.
	private RectCollider reflectedBy;

	public int UpdateOrder { get { return Constants.UpdateOrder.Projectile; } }
	public int StartOrder { get { return Constants.StartupOrder.Projectile; } }

	public RectCollider Collider { get { return _collider; } }

	public Vector2 Position
	{
		get { return position2D.Position; }
		set { position2D.Position = value; }
	}

	protected virtual void Awake()
	{
		position2D = GetComponent<Position2D>();
	}

	public virtual void Fire(Direction direction, Vector2 position)
	{
		this.direction = direction;
		directionVector = direction.GetVectorFromDirection();
		Position = position;
	}

	public virtual void Fire(Vector2 direction, Vector2 position)
	{
		this.direction = Core.Utility.Position.GeneralDirectionFromVector(direction);
		directionVector = direction.normalized;
		Position = position;
	}

	protected virtual void Create(ConstantTypes.Projectile data)
	{
		this.data = data;
		isAlive = true;
		liveCounter = data.LiveTime;
		// This uses the heading Fire left, so Fire must run first: with MoveSpeed 6 and Elapsed
		// 1/60 the step is 0.1 a frame. A later Fire resets the step to unit length.
		directionVector = directionVector.normalized * data.MoveSpeed * Constants.Elapsed;

		position2D.AutoDepth = true;

		shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
		shadowSprite.Play("Character");
		shadowSprite.GameObject.transform.localPosition = data.ShadowOffset;
		Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);

		Collider.Tag = this;
		Collider.Register();

		UpdateManager.Add(this, UpdateLayer.World);
		Services.World.ActiveRoom.AddObject(this);
	}

	public void Initialize()
	{
	}

	public void Cleanup()
	{
	}

	public virtual void Tick()
	{
		if (!isAlive)
			return;

		// Rebuilt every frame as the OR of the tags hit this frame; it stays zero when nothing is
		// hit.
		collisionWith = 0;
		// With LiveTime 2 and Elapsed 1/60 the shot lasts 120 ticks.
		liveCounter -= Constants.Elapsed;
		if (liveCounter <= 0)
		{
			Remove();
			return;
		}

		collidedAgainst.Clear();
		// A clear path means the reflecting weapon is behind the shot, so it is forgotten.
		if (CollisionManager.CanColliderBeHere(Collider, Collider.Position + directionVector, true, collidedAgainst))
			reflectedBy = null;
		// This is also true for an empty list, so the shot moves both on a free path and on one
		// blocked only by the reflecting weapon.
		if (collidedAgainst.TrueForAll(other => other == reflectedBy))
		{
			Position += directionVector;
			return;
		}

		foreach (RectCollider other in collidedAgainst)
		{
			collisionWith |= other.CollisionTags;
		}

		foreach (RectCollider other in collidedAgainst)
		{
			// Only a melee weapon other than the one that last reflected the shot turns it back,
			// and the shot stays in place for this frame.
			if (other != reflectedBy && (other.CollisionTags & CollisionTags.PlayerWeapon) != 0 && other.Tag is MeleeWeapon)
			{
				reflectedBy = other;
				Reflect();
				return;
			}
		}

		// A copy is passed because collidedAgainst is cleared and reused on the next Tick.
		OnCollision(new List<RectCollider>(collidedAgainst));
	}

	public void LateTick()
	{
		if (isAlive)
		{
			CustomLateTick();
		}
	}

	protected virtual void CustomLateTick()
	{
	}

	private void Reflect()
	{
		// Negating the per-frame step keeps the shot's speed unchanged.
		directionVector = -directionVector;
		direction = Core.Utility.Position.FlipDirection(direction);
		Services.AudioManager.PlayOneShot(_bounceSound, transform.position, AudioManager.AudioLayer.World);
		OnReflect();
	}

	protected virtual void OnReflect()
	{
	}

	protected virtual void OnCollision(List<RectCollider> collidingObjects)
	{
		Remove();
	}

	protected virtual void Remove()
	{
		// Makes a second call a no-op, for example a timeout followed by the room's exit
		// transition.
		if (!isAlive)
			return;

		isAlive = false;
		UpdateManager.Remove(this, UpdateLayer.World);
		Services.World.ActiveRoom.RemoveObject(this);
		Collider.Unregister();
		shadowSprite.Destroy();
	}

	public virtual void Teleport(Point tile)
	{
		Position = tile.ToWorldPosition();
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
	}

	public void PreExitBegin()
	{
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
		// Leaving the room ends the shot at once instead of carrying it into the next room.
		Remove();
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}
}
