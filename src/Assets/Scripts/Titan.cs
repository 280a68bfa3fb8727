/*
 * Drives a flying enemy that wanders one unit at a time and turns into a pushable ice block when
 * frozen. OnSpawn starts the Move coroutine and wires the reserver collider and the Pushable
 * callbacks. Move reserves each destination in advance with _reserver. Freeze lands the Titan on
 * the reserved spot, or on the previous one if that is blocked. Setting the animator to Frozen
 * stops Move and runs the nested Animator's Freezing sequence, which ends in TurnToBlock; from
 * then on the Pushable callbacks move the Titan and play its sounds until it melts.
 */
using JetBrains.Annotations;
using System.Collections;
using UnityEngine;
using Core;
using Core.Collision;
using World;
using World.Interfaces;
using ConstantTypes = Core.ConstantTypes;
using Utility = Core.Utility;

using Coroutines;

public class Titan : Enemy, IBlockableEnemy
{
	/// <summary>
	/// Signature of the hook the nested Animator calls when its freeze-and-fall animation ends;
	/// OnSpawn points it at TurnToBlock.
	/// </summary>
	public delegate void TurnToBlockCallback();

	[SerializeField]
	[UsedImplicitly]
	Pushable _pushable;

	/// <summary>
	/// Sits on the tile the Titan is heading to, so that tile counts as taken before the body
	/// arrives; Freeze and Freezing use its position as the landing spot.
	/// </summary>
	[SerializeField]
	[UsedImplicitly]
	RectCollider _reserver;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _stickDeflectSounds;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _swordDeflectSounds;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _hitGroundSounds;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _flyingSounds;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _iceBlockStopSounds;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _icePushSound;
	[SerializeField]
	[UsedImplicitly]
	AudioSource[] _pushSound;

	Direction _direction;
	Animator animator;

	/// <summary>
	/// Set by OnTeleport and read by Move on its next iteration, so the step in progress is dropped
	/// and movement restarts from the new Position.
	/// </summary>
	bool teleported;

	Transform blockTransform;
	UnityEngine.ParticleSystem blockParticles;
	AudioSource iceBlockLoopSound;

	/// <summary>
	/// Where the reserver stood before the latest move was reserved; Freeze falls back to it when
	/// the reserved destination cannot hold the body.
	/// </summary>
	Vector2 oldReserverPosition;

	/// <summary>
	/// Handle to the Move coroutine; OnDespawn, Stop, OnDeath and Animator.Play (on entering
	/// Frozen) each stop it and clear it.
	/// </summary>
	ICoroutineID moveCoroutine;

	AudioSource loopSound;

	public override ObjectType Type { get { return ObjectType.Titan; } }

	public Vector2 Position
	{ 
		get { return Position2D.Position; } 
		set { Position2D.Position = value; }
	}

	Animator.EState State
	{
		get { return animator.State; }
		set	{ animator.State = value; }
	}

	Direction Direction
	{
		get { return _direction; }
		// The animator replays its clip on every direction change, so this keeps the facing and
		// the sprite in step.
		set
		{
			_direction = value;
			animator.Direction = _direction;
		}
	}

	public override int UpdateOrder
	{
		get
		{
			return base.UpdateOrder;
		}
	}

	public override int StartOrder
	{
		get
		{
			return base.StartOrder;
		}
	}

	public Animator TheAnimator { get { return animator; } }

	#region Overriden Inherited Methods

	/// <summary>
	/// The animator is built here, before Initialize calls animator.Create, which reads the
	/// sprite's local position; Initialize must therefore run after this.
	/// </summary>
	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);

		animator = new Animator();
		animator.Load(this);

		Set(Constants.Titan, animator.sprite.GameObject, true);
	}

	public override void Initialize()
	{
		base.Initialize();

		animator.Create();
	}

	public override void Cleanup()
	{
		base.Cleanup();

		animator.Destroy();
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());

		_reserver.CollisionCallback += OnBodyCollision;
		_reserver.Tag = Character;
		_reserver.Register();

		_pushable.PushedCallback += OnPushed;
		_pushable.MovedCallback += OnMoved;
		_pushable.MeltedCallback += OnMelted;
		_pushable.StoppedCallback += OnStopped;

		// Seeded so Freeze has a fallback position even before the first move is reserved.
		oldReserverPosition = _reserver.Position;

		animator.TurnToBlockCallback = TurnToBlock;

		animator.sprite.Visible = true;
	}

	/// <summary>
	/// Undoes every subscription and registration made in OnSpawn; the flying loop is stopped
	/// before base teardown.
	/// </summary>
	protected override void OnDespawn()
	{
		if (loopSound != null)
		{
			loopSound.Stop();
			Object.Destroy(loopSound);
		}

		base.OnDespawn();

		_pushable.ForceStop();
		moveCoroutine.Stop();
		moveCoroutine = null;

		_reserver.Tag = null;
		_reserver.CollisionCallback -= OnBodyCollision;
		_reserver.Unregister();

		_pushable.PushedCallback -= OnPushed;
		_pushable.MovedCallback -= OnMoved;
		_pushable.MeltedCallback -= OnMelted;
		_pushable.StoppedCallback -= OnStopped;

		// A Titan that already turned into a block is thawed and deactivated, so its Pushable does
		// not outlive the despawn.
		if (_pushable.IsActivated)
		{
			_pushable.Thaw();
			_pushable.Deactivate();
		}
	}

	public override void Stop()
	{
		base.Stop();
		animator.IsVisible = false;
		moveCoroutine.Stop();
		moveCoroutine = null;
	}

	public override void Tick()
	{
		base.Tick();

		animator.Tick();

		Services.CutsceneManager.Trigger(7, Character.Collider.Center);
	}

	// AI
	IEnumerator Move()
	{
		loopSound = Services.AudioManager.Play(_flyingSounds, transform.position, AudioManager.AudioLayer.World, 0f, null);
		loopSound.transform.parent = transform;
		loopSound.transform.localPosition = Vector3.zero;
		animator.State = Animator.EState.Flying;
		// Random.Range with ints excludes the upper bound, so this yields 0 to DirectionTypes - 1.
		Direction newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
		Vector2 newPosition = Position;
		Vector2 step = Vector2.zero;
		int numSteps = 0;
		teleported = false;

		while(true)
		{
			if(teleported)
			{
				newPosition = Position;
				numSteps = 0;

				teleported = false;
			}

			// If we're done with the current movement
			if (numSteps == 0)
			{
				// Snapping corrects drift, because numSteps is rounded and the summed steps may
				// not land exactly on the target.
				Position = newPosition;
				_reserver.Position = newPosition;

				// Slightly more natural to bug out at this point
				if (IsFrozen)
				{
					break;
				}

				// Pick a new direction sometimes anyway
				if(Random.Range(0f, 1f) < 0.33f)
				{
					newDirection = (Direction)Random.Range(0, Constants.Direction.DirectionTypes);
				}

				// Remove things we don't want to collide with from it
				RectCollider collider = Character.Collider;
				// The player is removed so it does not count as an obstacle when choosing a path.
				// Pit is removed only while standing on a pit tile, so the Titan can fly out of
				// it.
				collider.CollidesWithTags &= ~CollisionTags.Player;

				if (Services.World.GetTileTypeAt(Utility.Position.ToTilePosition(Position)) == TileType.Pit)
				{
					collider.CollidesWithTags &= ~CollisionTags.Pit;
				}

				// Find an axis to go in that isn't an obstruction
				int attempts = 0;
				bool blocked = false;
				// Each failed probe rotates the direction by decrementing the enum, wrapping below
				// zero to Down. The fourth failure means all four directions were tried. Tags are
				// then restored and numSteps stays 0, so the search repeats next frame.
				while(!CollisionManager.CanColliderBeHere(Character.Collider, Position + Utility.Position.GetVectorFromDirection(newDirection)))
				{
					if((newDirection = (Direction)((int)newDirection - 1)) < 0)
					{
						newDirection = Direction.Down;
					}

					if(++attempts == 4)
					{
						collider.CollidesWithTags |= CollisionTags.Pit;
						collider.CollidesWithTags |= CollisionTags.Player;
						blocked = true;
						break;
					}
				}

				if (!blocked)
				{
					// Add them back in so we don't stop colliding with them permanently
					collider.CollidesWithTags |= CollisionTags.Pit;
					collider.CollidesWithTags |= CollisionTags.Player;

					// Set animation
					Direction = newDirection;

					// Set new position
					newPosition = Position + Utility.Position.GetVectorFromDirection(newDirection);

					// Calculate step
					step = ((newPosition-Position).normalized * ((ConstantTypes.Character)Data).MoveSpeed * Constants.Elapsed);
					numSteps = Mathf.RoundToInt(1f / step.magnitude);

					// Move reserver in advance
					oldReserverPosition = _reserver.Position;
					// The reserver jumps to the destination now, while the body travels over the
					// next numSteps frames.
					_reserver.Position = newPosition;
				}
			}
			else
			{
				--numSteps;

				Position += step;
				_reserver.Position = newPosition;

				if(loopSound != null)
				{
					loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
				}
			}

			yield return null;
		}
	}

	/// <summary>
	/// Ice and Enemy tags and the reserver are switched off during the probes so they cannot block
	/// the test. The body must fit at the reserved destination, or else at the previous reserved
	/// spot, which the reserver moves back to. If neither fits, nothing freezes. The tags are
	/// restored in every case.
	/// </summary>
	public override void Freeze()
	{
		// Disabling collisions with things which otherwise cause a false neg/pos freeze
		RectCollider collider = Character.Collider;
		collider.CollidesWithTags &= ~CollisionTags.Ice;
		collider.CollidesWithTags &= ~CollisionTags.Enemy;

		_reserver.enabled = false;

		bool frozen = false;

		if (CollisionManager.CanColliderBeHere(Character.Collider, _reserver.Position))
		{
			base.Freeze();
			frozen = true;
		}
		else if (CollisionManager.CanColliderBeHere(Character.Collider, oldReserverPosition))
		{
			_reserver.Position = oldReserverPosition;

			base.Freeze();

			frozen = true;
		}

		_reserver.enabled = true;

		collider.CollidesWithTags |= CollisionTags.Ice;
		collider.CollidesWithTags |= CollisionTags.Enemy;

		if (frozen)
		{
			if (loopSound != null)
			{
				loopSound.Stop();
				Object.Destroy(loopSound);
			}

			Services.AudioManager.PlayOneShot(
				_freezeSound,
				transform.position);
		}
	}

	/// <summary>
	/// Setting the Frozen state makes Animator.Play stop Move and start Freezing. The body collider
	/// leaves the collision system and the Enemy-tagged reserver stands in for it.
	/// </summary>
	protected override void OnFreeze()
	{
		base.OnFreeze();

		animator.State = Animator.EState.Frozen;

		Character.Collider.Unregister();

		_reserver.CollisionTags |= CollisionTags.Enemy;
	}

	protected override void OnThaw()
	{
		base.OnThaw();

		animator.State = Animator.EState.Flying;

		Character.Collider.Register();

		_reserver.CollisionTags &= ~CollisionTags.Enemy;
	}

	public override void OnTeleport()
	{
		base.OnTeleport();

		teleported = true;
	}

	/// <summary>
	/// The pushable block is placed on the tile under the body's center and frozen at once. The
	/// hurt box is unregistered so the block can no longer be damaged.
	/// </summary>
	void TurnToBlock()
	{
		_pushable.Activate(Utility.Position.ToTilePosition(Character.Collider.Center),Constants.TitanBlock);
		_pushable.Freeze();
		_hurtBox.Unregister();
	}

	/// <summary>
	/// While frozen, a looping slide sound is parented to the Titan and lives until OnStopped
	/// destroys it. Otherwise a one-shot push sound plays, offset by the push direction with y
	/// negated.
	/// </summary>
	void OnPushed(Direction direction)
	{
		if(IsFrozen)
		{
			iceBlockLoopSound = Services.AudioManager.Play(
				_icePushSound,
				transform.position,
				AudioManager.AudioLayer.World,
				0f,
				null);
			iceBlockLoopSound.transform.parent = transform;
			iceBlockLoopSound.loop = true;
		}
		else
		{
			Vector3 pushDirection = Utility.Position.GetVectorFromDirection(direction);
			pushDirection.y = -pushDirection.y;
			Services.AudioManager.PlayOneShot(
				_pushSound,
				transform.position + new Vector3(0.5f, -0.5f, 0f) + pushDirection);
		}
	}

	/// <summary>
	/// Receives each frame's movement from the Pushable. It relies on OnPushed having created
	/// iceBlockLoopSound.
	/// </summary>
	void OnMoved(Vector2 movement)
	{
		Position += movement;
		iceBlockLoopSound.transform.position = AudioManager.ToAudioPosition(iceBlockLoopSound.transform.position);
	}

	/// <summary>
	/// Melting waits until the Pushable has stopped sliding before calling Melt.
	/// </summary>
	void OnMelted()
	{
		_pushable.Stop();
		Services.CoroutineManager.StartCoroutine(Melting());
	}

	void OnStopped(Direction direction)
	{
		if(IsFrozen)
		{
			Object.Destroy(iceBlockLoopSound);

			Services.AudioManager.PlayOneShot(
				_iceBlockStopSounds,
				transform.position);
		}
	}

	IEnumerator Melting()
	{
		while(_pushable.IsMoving)
		{
			yield return null;
		}

		Melt();
	}

	protected override IEnumerator FlyDieEffect()
	{
		yield return base.FlyDieEffect();

		PostDeathEffect();
	}

	protected override IEnumerator NormalDieEffect()
	{
		// A Titan that died frozen hides its sprite and plays the melt effect instead of the
		// normal death.
		if(diedFrozen)
		{
			animator.sprite.Visible = false;
			yield return base.MeltDieEffect();
		}
		else
		{
			yield return base.NormalDieEffect();
		}

		PostDeathEffect();
	}

	/// <summary>
	/// Recorded in OnDeath before base.OnDeath runs, and read later by NormalDieEffect.
	/// </summary>
	bool diedFrozen;
	protected override void OnDeath()
	{
		if(IsFrozen)
		{
			diedFrozen = true;
		}

		base.OnDeath();

		moveCoroutine.Stop();
		moveCoroutine = null;
	}

	protected override void OnBodyCollision(RectCollider self, RectCollider other)
	{
		// Only the body collider damages the player; contacts reported by the reserver do not. The
		// knockback points from the Titan's center toward the player's center.
		if(self != _reserver)
		{
			if((other.CollisionTags & CollisionTags.Player) != 0)
			{   
				Vector2 direction = (other.Center - self.Center).normalized;
				Vector2 knockBackVector = direction * Constants.Titan.KnockBackForce;

				Services.Player.Character.TakeDamage(Constants.Titan.Damage, knockBackVector, DamageType.Bump);
			}
		}

		// Any Ice-tagged contact triggers Freeze, unless the Titan is already a frozen block.
		if(_pushable.IsFrozen == false)
		{
			if((other.CollisionTags & CollisionTags.Ice) != 0)
			{
				Freeze();
			}
		}
	}

	protected override IEnumerator MeltDieEffect()
	{
		animator.sprite.Visible = false;

		yield return base.MeltDieEffect();

		PostDeathEffect();
	}

	#endregion

	#region IBlockableEnemy Implementation

	public bool CanBlock
	{
		get { return true; }
	}

	/// <summary>
	/// A new spark and sound start only when none exists or the last spark has finished, so rapid
	/// hits do not stack effects. The sound depends on whether the current weapon is the stick.
	/// </summary>
	public void Block()
	{
		if (blockTransform == null || (blockParticles != null && !blockParticles.isPlaying))
		{
			blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);

			blockParticles = blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();
			Services.AudioManager.PlayOneShot(
				Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds,
				transform.position);
		}
	}

	#endregion

	public override void ExitTransitionBegin()
	{
		base.ExitTransitionBegin();
		_pushable.ForceStop();
	}

	#region Nested Classes

	/// <summary>
	/// Owns the sprite, its state and its direction. The sprite's local offset is built from a
	/// flying lift plus a frozen lift. Changing State or Direction replays the clip, and entering
	/// Frozen starts the landing sequence.
	/// </summary>
	public class Animator
	{
		public enum EState
		{
			Flying,
			Frozen,
		}

		Vector2 originalSpriteLocalPosition;

		EState state;
		Direction direction;

		Vector2 flyingOffset;
		Vector2 frozenOffset;
		Titan titan;

		public SpriteAnimation sprite;

		public TurnToBlockCallback TurnToBlockCallback;
		ICoroutineID freezeCoroutine;

		/// <summary>
		/// Rows are indexed by EState and columns by the Direction value cast to int.
		/// </summary>
		readonly string[,] animations = new[,]
		{
			{ "Right", "Up", "Left", "Down" },
			{ "FrozenRight", "FrozenUp", "FrozenLeft", "FrozenDown" }
		};

		public void Load(Titan titan)
		{
			this.titan = titan;
			sprite = Services.AnimationManager.CreateAnimation("Titan", titan.transform);
		}

		public void Create()
		{
			originalSpriteLocalPosition = sprite.GameObject.transform.localPosition;
			flyingOffset = new Vector2(0f, Constants.Titan.FlightHeight);
			Direction = Direction.Right;
		}

		public void Destroy()
		{
			freezeCoroutine.Stop();
			sprite.Destroy();
		}

		public Direction Direction
		{
			get { return direction; }
			set
			{
				direction = value;
				Play();
			}
		}
		public EState State
		{
			get { return state; }
			set
			{
				state = value;
				Play();
			}
		}

		public float FlyingValue { get { return flyingOffset.y; } }

		public bool IsVisible
		{
			get { return sprite.Visible; }
			set { sprite.Visible = value; }
		}

		public SpriteAnimation Sprite { get { return sprite; } }

		public void Tick()
		{
			// Freezing only changes the offsets; this per-tick sum is what actually moves the
			// sprite.
			sprite.GameObject.transform.localPosition = originalSpriteLocalPosition + flyingOffset + frozenOffset;
		}

		void Play()
		{
			sprite.Play(animations[(int) state, (int) direction]);

			if(state == EState.Frozen)
			{
				titan.moveCoroutine.Stop();
				titan.moveCoroutine = null;

				freezeCoroutine = Services.CoroutineManager.StartCoroutine(Freezing());
				
				titan._reserver.CollisionTags |= CollisionTags.Enemy;
			}
		}


		/// <summary>
		/// The first phase slides the Titan linearly to the reserver over FreezeFlyTime while
		/// lifting it with SmoothStep up to FreezeRaiseHeight. The second phase shrinks both lifts
		/// linearly to zero over FreezeFallTime. Then comes the block conversion and the impact
		/// effects. Example: a FreezeFlyTime of 0.5 with an Elapsed of 0.1 gives fractions 0.2, 0.4
		/// and so on, reaching 1 on the fifth frame.
		/// </summary>
		IEnumerator Freezing()
		{
			Vector2 startPosition = titan.Position;
			Vector2 endPosition = titan._reserver.Position;
			Vector2 travel = endPosition - startPosition;

			Services.AudioManager.PlayOneShot(
				titan._hitGroundSounds,
				titan.transform.position);

			float counter = 0;
			while(counter < Constants.Titan.FreezeFlyTime)
			{
				counter += Constants.Elapsed;

				var fraction = counter/Constants.Titan.FreezeFlyTime;

				// counter can overshoot the duration on the last frame, so the fraction is clamped
				// to avoid sliding past the target.
				if(fraction > 1f)
				{
					fraction = 1f;
				}

				titan.Position = startPosition + travel * fraction;

				frozenOffset.y = Constants.Titan.FreezeRaiseHeight * Utility.Misc.SmoothStep(fraction);

				titan._reserver.Position = endPosition;

				yield return null;
			}

			counter = 0;
			// The lifts are captured once so each frame scales from their starting heights rather
			// than compounding.
			float frozenOffsetY = frozenOffset.y;
			float flyingOffsetY = flyingOffset.y;
			while(counter < Constants.Titan.FreezeFallTime)
			{
				counter += Constants.Elapsed;

				float fraction = counter/Constants.Titan.FreezeFallTime;

				if(fraction > 1f)
				{
					fraction = 1f;
				}

				float invertedFraction = 1f - fraction;

				frozenOffset.y = frozenOffsetY*invertedFraction;
				flyingOffset.y = flyingOffsetY*invertedFraction;
				titan._reserver.Position = endPosition;

				yield return null;
			}

			TurnToBlockCallback();

			ParticleSystem particles = new ParticleSystem("TitanFallImpact", null, true);
			// The impact particles are destroyed after five seconds.
			Object.Destroy(particles.Transform.gameObject, 5);
			Vector3 newPosition = titan.Character.Collider.Center;
			// The effect is placed one unit further along z than the Titan, with y negated.
			newPosition.z = titan.gameObject.transform.position.z + 1.0f;
			newPosition.y *= -1;

			particles.Transform.position = newPosition;
			Services.CameraEffects.Impact(Constants.Titan.FallShakeStrength, Constants.Titan.FallShakeNegation);
			yield return null;
		}
	}

	#endregion
}
