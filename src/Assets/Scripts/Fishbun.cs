/*
 * A grid-walking enemy that idles, steps one unit at a time in a random direction, and bumps the
 * player on contact. A Move coroutine started in OnSpawn works as a small state machine on
 * numSteps: 0 idles, -1 picks and checks the next cell, and a positive count moves a fixed step
 * each frame. A reserver collider is moved to the target cell as soon as a step is chosen.
 * Freezing pauses the coroutine, the move sound and the animation and drops the Enemy collision
 * tag; thawing restores them. Each inherited death effect is wrapped so the sprite is changed
 * first and PostDeathEffect runs afterwards.
 */
using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World;
using World.Interfaces;

public class Fishbun : Enemy
{
	[SerializeField]
	RectCollider _reserver;

	[SerializeField]
	AudioSource[] _movesInsideSounds;
	[SerializeField]
	AudioSource[] _movesOutsideSounds;
	[SerializeField]
	AudioSource[] _movesVoiceSounds;

	ICoroutineID moveCoroutine;

	Direction direction;
	/// <summary>
	/// Set by OnTeleport; Move reads it to abandon a step in progress and restart from the new
	/// position.
	/// </summary>
	bool teleported;
	/// <summary>
	/// Rest position of the sprite, captured in Initialize, that freeze shake offsets are added to.
	/// </summary>
	Vector2 originalSpriteLocalPosition;
	AudioSource moveSound;
	SpriteAnimation sprite;
	/// <summary>
	/// Last idle or walk animation, replayed on thaw to replace the frozen pose.
	/// </summary>
	string currentAnimation;
	/// <summary>
	/// True while a freeze has paused moveSound, so LateTick keeps it instead of destroying it as
	/// finished.
	/// </summary>
	bool pausedMoveSound;

	public override ObjectType Type { get { return ObjectType.Fishbun; } }

	public override int UpdateOrder { get { return Constants.UpdateOrder.Turnip; } }
	public override int StartOrder { get { return Constants.StartupOrder.Turnip; } }

	public Vector2 Position { get { return Position2D.Position; } set { Position2D.Position = value; } }
	public override SpriteAnimation Sprite { get { return sprite; } }

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		sprite = Services.AnimationManager.CreateAnimation("Fishbun", transform);
		// Enemy's Spawn reads Data, so this has to have run before Initialize.
		Set(Constants.Fishbun, sprite.GameObject, true);
	}

	public override void Initialize()
	{
		base.Initialize();

		originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
	}

	public override void Cleanup()
	{
		base.Cleanup();
		sprite.Destroy();
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		pausedMoveSound = false;

		_reserver.Register();
		_reserver.Tag = Character;

		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

		Character.BurnedCallback += OnBurned;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();

		_reserver.Tag = null;
		_reserver.Unregister();

		moveCoroutine.Stop();
		moveCoroutine = null;

		Character.BurnedCallback -= OnBurned;
	}

	public override void Stop()
	{
		base.Stop();

		sprite.Visible = false;

		moveCoroutine.Stop();
		moveCoroutine = null;
	}

	IEnumerator Move()
	{
		direction = Direction.Right;
		Direction newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
		Vector2 newPosition = Position;

		Vector2 step = Vector2.zero;
		int numSteps = 0;

		teleported = false;
		while (true)
		{
			if (teleported)
			{
				newPosition = Position;
				numSteps = 0;
				teleported = false;
			}

			if (numSteps == 0)
			{
				// Idles for one to two seconds before choosing a move.
				sprite.Play(currentAnimation = "Idle" + direction.ToString());
				float counter = Random.Range(1f, 2f);
				while ((counter -= Constants.Elapsed) > 0)
				{
					yield return null;
				}

				numSteps = -1;
			}
			else if (numSteps == -1)
			{
				// Snaps exactly onto the target cell, removing drift left by rounding numSteps.
				Position = newPosition;
				_reserver.Position = newPosition;

				if (IsFrozen)
				{
					yield return null;
					continue;
				}

				// One chance in three to pick a new direction; otherwise the previous one is
				// retried.
				if (Random.Range(0f, 1f) < 0.33f)
				{
					newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
				}

				int loopCounter = 0;
				// The Character tag is dropped from the mask during the probe so other characters
				// do not block it, and it is restored on both exits.
				Character.Collider.CollidesWithTags &= ~CollisionTags.Character;

				// Rotates by decrementing the direction, wrapping below zero to Down, and gives up
				// after four failed probes.
				while (!CollisionManager.CanColliderBeHere(Character.Collider, Position + Core.Utility.Position.GetVectorFromDirection(newDirection)))
				{
					--newDirection;
					if (newDirection < 0)
					{
						newDirection = Direction.Down;
					}

					if (++loopCounter == 4)
					{
						break;
					}
				}

				// Boxed in on all four probes: wait a frame and retry.
				if (loopCounter == 4)
				{
					Character.Collider.CollidesWithTags |= CollisionTags.Character;
					yield return null;
					continue;
				}

				Character.Collider.CollidesWithTags |= CollisionTags.Character;

				direction = newDirection;

				newPosition = Position + Core.Utility.Position.GetVectorFromDirection(direction);
				_reserver.Position = newPosition;

				step = (newPosition - Position).normalized * Data.MoveSpeed * Constants.Elapsed;
				// Example: MoveSpeed 3 and Elapsed 1/60 give a step of 0.05, so 20 frames of
				// movement.
				numSteps = Mathf.RoundToInt(1.0f / step.magnitude);

				sprite.Play(currentAnimation = "Walk" + direction.ToString());

				// In the tutorial zone the move sound is kept in moveSound, replacing the previous
				// one; elsewhere it is a one-shot.
				if (ProgressionTracker.CurrentZone == "TUTORIAL")
				{
					if (moveSound != null)
					{
						Destroy(moveSound.gameObject, moveSound.clip.length);
					}
					moveSound = Services.AudioManager.Play(_movesInsideSounds, transform.position, AudioManager.AudioLayer.World);
				}
				else
				{
					Services.AudioManager.PlayOneShot(_movesOutsideSounds, transform.position, AudioManager.AudioLayer.World);
				}

				if (Random.Range(0f, 1f) < 0.25f)
				{
					if (moveSound != null)
					{
						// The old source finishes its clip before being destroyed.
						Destroy(moveSound.gameObject, moveSound.clip.length);
					}
					moveSound = Services.AudioManager.Play(_movesVoiceSounds, transform.position, AudioManager.AudioLayer.World);
				}
			}
			else
			{
				--numSteps;

				Position += step;
				_reserver.Position = newPosition;
			}

			yield return null;
		}
	}

	public override void LateTick()
	{
		base.LateTick();

		// Releases a move sound once it has finished playing.
		if (moveSound != null && !pausedMoveSound && !moveSound.isPlaying)
		{
			Destroy(moveSound.gameObject);
			moveSound = null;
		}
	}

	public override void OnTeleport()
	{
		base.OnTeleport();

		teleported = true;
	}

	protected override void OnFreeze()
	{
		base.OnFreeze();

		if (moveSound != null && moveSound.isPlaying)
		{
			moveSound.Pause();
			pausedMoveSound = true;
		}

		moveCoroutine.Pause();

		sprite.Play("Frozen" + direction.ToString());

		// OnBodyCollision only deals contact damage while self carries the Enemy tag, so removing
		// it makes a frozen fishbun harmless to touch.
		Character.Collider.CollisionTags &= ~CollisionTags.Enemy;
	}

	protected override void OnThaw()
	{
		base.OnThaw();

		if (pausedMoveSound)
		{
			moveSound.Play();
			pausedMoveSound = false;
		}

		if (moveCoroutine != null)
		{
			moveCoroutine.Resume();
		}

		if (!string.IsNullOrEmpty(currentAnimation))
		{
			sprite.Play(currentAnimation);
		}

		Character.Collider.CollisionTags |= CollisionTags.Enemy;
	}

	public override void Launch()
	{
		base.Launch();

		sprite.Play("Launched");
	}

	protected override void OnFreezeShake(Vector2 vector)
	{
		base.OnFreezeShake(vector);

		sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + vector;
	}

	protected override void OnBodyCollision(RectCollider self, RectCollider other)
	{
		base.OnBodyCollision(self, other);

		// Knockback points from the fishbun toward the player.
		if ((self.CollisionTags & CollisionTags.Enemy) != 0)
		{
			if ((other.CollisionTags & CollisionTags.Character) != 0)
			{
				Vector2 dir = (other.Center - self.Center).normalized;
				Vector2 knockVec = dir * Constants.Turnip.KnockBackForce;
				Services.Player.Character.TakeDamage(Constants.Turnip.Damage, knockVec, DamageType.Bump);
			}
		}

		if ((other.CollisionTags & CollisionTags.Weapon) != 0)
		{
			if (other.transform.parent.GetComponent<Bomb>() != null)
			{
				Direction kbDir = Core.Utility.Position.GeneralDirectionFromVector((self.Center - other.Center));

				Character.TakeDamage(Constants.Bomb.EnemyDamage, Core.Utility.Position.GetVectorFromDirection(kbDir) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
			}
		}
	}

	protected override void OnDeath()
	{
		base.OnDeath();

		moveCoroutine.Stop();
	}

	protected override void OnDied()
	{
		base.OnDied();
	}

	/// <summary>
	/// Starts the explode animation, runs the base sound, particles and OnDied, waits for the
	/// animation to end, then clears the sprite before PostDeathEffect.
	/// </summary>
	protected override IEnumerator NormalDieEffect()
	{
		Character.ShadowSprite.Visible = false;
		sprite.Play("Explode");
		yield return base.NormalDieEffect();
		while (!sprite.IsDone) { yield return null; }
		sprite.Color = Color.clear;
		base.PostDeathEffect();
	}

	protected override IEnumerator FlyDieEffect()
	{
		// The sprite is frozen on its current frame while the base effect flies it away.
		sprite.Paused = true;
		yield return base.FlyDieEffect();
		base.PostDeathEffect();
	}

	protected override IEnumerator MeltDieEffect()
	{
		sprite.Visible = false;
		yield return base.MeltDieEffect();
		base.PostDeathEffect();
	}

	/// <summary>
	/// Returns true when the burn melts a frozen fishbun, false otherwise.
	/// </summary>
	bool OnBurned()
	{
		if (IsFrozen)
		{
			Melt();
			return true;
		}

		return false;
	}
}
