/*
 * Gives room enemies a shared life cycle: a spawn effect, a freeze and thaw cycle, hit sounds, and
 * three death sequences that end in heart drops and a room door check. Initialize starts the Spawn
 * coroutine, which after Data.SpawnDelay calls OnSpawn to register colliders and subscribe to the
 * Character's damage, death and teleport callbacks; OnDespawn undoes all of that and also thaws.
 * Freeze starts a Frozen coroutine that counts up to Data.FreezeTime, shaking the enemy near the
 * end, then calls Thaw; IsFrozen is true exactly while that coroutine's handle is held. OnDeath
 * picks an effect coroutine from deathReason, and each effect ends by calling OnDied. Data must be
 * assigned through Set before Initialize, since Spawn reads it.
 */
using System;
using System.Collections;
using Coroutines;
using UnityEngine;
using Core;
using Core.Collision;
using Core.Utility;
using World;
using World.Settings;
using World.Interfaces;

using static Position2D;
using static Core.Constants;

public abstract class Enemy : PrefabListItem, IRoomObject, IUpdatable, ISparkleObject, IRoomObjectTransitions
{
	#region Fields

	[SerializeField]
	Position2D _position2D;
	[SerializeField]
	Character _character;
	[SerializeField]
	Heart _heartPrefab;
	[SerializeField]
	protected RectCollider _hurtBox;

	[SerializeField]
	protected AudioSource[] _freezeSound;
	[SerializeField]
	protected AudioSource _unfreezeSound;
	[SerializeField]
	protected AudioSource[] _iceBreakSound;

	[SerializeField]
	protected AudioSource[] _damagedBySwordSound;
	[SerializeField]
	protected AudioSource[] _damagedByStickSound;
	[SerializeField]
	protected AudioSource[] _damagedByExplosionSound;
	[SerializeField]
	protected AudioSource[] _spawnDespawnSmokeSounds;

	[SerializeField]
	protected AudioSource[] _deathSounds;

	/// <summary>
	/// Handle of the running Frozen coroutine; IsFrozen reports whether it is non-null, and Thaw
	/// clears it.
	/// </summary>
	ICoroutineID frozenCoroutine;
	/// <summary>
	/// Held while Spawn is still waiting out its delay; Spawn clears it itself once OnSpawn has
	/// run.
	/// </summary>
	protected ICoroutineID spawnCoroutine;
	/// <summary>
	/// Handle of whichever death effect OnDeath started, kept so Stop can cancel it.
	/// </summary>
	ICoroutineID deathCoroutine;

	/// <summary>
	/// Seconds spent frozen so far; OnFreeze and OnRefreeze reset it to zero, so a refreeze
	/// restarts the full FreezeTime.
	/// </summary>
	protected float frozenCounter;

	ParticleSystem frozenParticles;

	/// <summary>
	/// Makes OnFreezeShakeBegin fire once per freeze; cleared on refreeze and on thaw.
	/// </summary>
	bool freezeShakeBegin;
	/// <summary>
	/// Chooses the death effect OnDeath runs; Launch and Melt set it before killing the Character,
	/// and Initialize resets it to Normal for each new life.
	/// </summary>
	DeathReason deathReason;

	// hack
	protected AudioSource unfreezeSound;

	enum DeathReason
	{
		Normal,
		Launch,
		Melt
	}

	#endregion

	#region Properties

	public virtual int UpdateOrder { get { return Constants.UpdateOrder.Enemy; } }
	public virtual int StartOrder { get { return StartupOrder.Enemy; } }

	/// <summary>
	/// Static, so one value is shared by every enemy instance.
	/// </summary>
	public static IBoss CurrentBoss { get; set; }

	// dear future self: the reason why these are properties is because they are only assigned once, but need to be accessed in awake functions by subclasses
	public Character Character { get { return _character; } }
	/// <summary>
	/// The base class has no animation of its own and returns null; subclasses that own one
	/// override this.
	/// </summary>
	public virtual SpriteAnimation Sprite { get { return null; } }

	public Core.ConstantTypes.Enemy Data { get; protected set; }

	public bool SpawnedByBoss { get; set; }

	public Position2D Position2D { get { return _position2D; } }
	public virtual bool IsAlive { get { return Character.IsAlive; } }
	public virtual bool IsFrozen { get { return frozenCoroutine != null; } }

	public Transform Transform { get { return this.transform; } }

	#endregion

	#region Methods

	/// <summary>
	/// Resets the death reason and begins the spawn sequence; colliders and callbacks are not live
	/// until Spawn reaches OnSpawn.
	/// </summary>
	public virtual void Initialize()
	{
		deathReason = DeathReason.Normal;

		spawnCoroutine = Services.CoroutineManager.StartCoroutine(Spawn());
	}

	/// <summary>
	/// Stores the enemy data and passes it to the Character together with the object that draws it;
	/// isTileBased is handed through unchanged.
	/// </summary>
	protected void Set(Core.ConstantTypes.Enemy data, GameObject drawerObject, bool isTileBased = false)
	{
		Data = data;

		Character.Set(data, drawerObject, this, isTileBased);
	}

	/// <summary>
	/// Cancels the spawn coroutine and detaches everything OnSpawn attached.
	/// </summary>
	public virtual void Cleanup()
	{
		spawnCoroutine.Stop();
		spawnCoroutine = null;

		OnDespawn();
	}

	/// <summary>
	/// Plays the smoke sound and places a smoke effect at DeathEffectOffset, destroyed after two
	/// seconds, then waits SpawnDelay before making the enemy active.
	/// </summary>
	protected virtual IEnumerator Spawn()
	{
		Services.AudioManager.PlayOneShot(_spawnDespawnSmokeSounds, transform.position, AudioManager.AudioLayer.World);

		Transform smoke = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
		smoke.localPosition = transform.position + (Vector3)Data.DeathEffectOffset;
		Destroy(smoke.gameObject, 2.0f);

		yield return Core.Utility.Coroutines.WaitForTime(Data.SpawnDelay);

		OnSpawn();

		spawnCoroutine = null;
	}

	/// <summary>
	/// Cancels a running death effect and, if the enemy is still alive, shows the same smoke puff
	/// and sound as a spawn and hides the shadow so it appears to vanish.
	/// </summary>
	public virtual void Stop()
	{
		if (deathCoroutine != null)
		{
			// The death coroutine may have already run to completion, so only an active one is
			// stopped.
			if (deathCoroutine.Active)
			{
				deathCoroutine.Stop();
			}

			deathCoroutine = null;
		}

		if (IsAlive)
		{
			Transform smoke = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
			smoke.localPosition = transform.position + (Vector3)Data.DeathEffectOffset;
			Destroy(smoke.gameObject, 2.0f);

			Character.ShadowSprite.Alpha = 0f;
			Services.AudioManager.PlayOneShot(_spawnDespawnSmokeSounds, transform.position, AudioManager.AudioLayer.World);
		}
	}

	/// <summary>
	/// Each subscription here is paired with a removal in OnDespawn; the hurt box is tagged with
	/// the Character, so colliders touching it see the Character as its tag.
	/// </summary>
	protected virtual void OnSpawn()
	{
		Character.ShadowSprite.Visible = true;

		Character.Collider.Register();
		Character.Collider.CollisionCallback += OnBodyCollision;
		Character.TakeDamageCallback += OnTakeDamage;
		Character.DeathCallback += OnDeath;
		Character.TeleportCallback += OnTeleport;

		_hurtBox.Tag = Character;
		// Both the body collider and the hurt box feed the same handler, so OnBodyCollision may
		// receive either as self.
		_hurtBox.CollisionCallback += OnBodyCollision;
		_hurtBox.Register();
	}
	/// <summary>
	/// Thaws first so freeze particles, the unfreeze sound and the Frozen coroutine do not outlive
	/// the enemy's active state.
	/// </summary>
	protected virtual void OnDespawn()
	{
		Character.ShadowSprite.Visible = false;

		Thaw();

		Character.Collider.Unregister();
		Character.Collider.CollisionCallback -= OnBodyCollision;
		Character.TakeDamageCallback -= OnTakeDamage;
		Character.DeathCallback -= OnDeath;
		Character.TeleportCallback -= OnTeleport;

		_hurtBox.CollisionCallback -= OnBodyCollision;
		_hurtBox.Unregister();
	}


	public virtual void Tick()
	{
	}

	public virtual void LateTick()
	{
	}

	/// <summary>
	/// A FreezeTime of zero makes the enemy immune. A first freeze starts the Frozen coroutine;
	/// freezing while already frozen only restarts the timer through OnRefreeze.
	/// </summary>
	public virtual void Freeze()
	{
		if (Data.FreezeTime != 0)
		{
			if (!IsFrozen)
			{
				OnFreeze();

				frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());
			}
			else
			{
				OnRefreeze();
			}
		}
	}

	protected virtual void OnFreeze()
	{
		frozenCounter = 0.0f;

		// An earlier particle system is told to stop emitting before being replaced.
		if (frozenParticles != null)
		{
			frozenParticles.Emit = false;
		}

		frozenParticles = new ParticleSystem("EnemyFrozen", gameObject.transform, isSelfContained: true);

		Vector3 pos = frozenParticles.Transform.localPosition;
		// The offset's y is negated, so an offset of (0, 0.5) moves the particles 0.5 down in
		// Unity space.
		pos += new Vector3(Data.FreezeParticleOffset.x, -Data.FreezeParticleOffset.y, 0);
		frozenParticles.Transform.localPosition = pos;

		frozenParticles.Emit = true;

		Services.AudioManager.PlayOneShot(_freezeSound, transform.position, AudioManager.AudioLayer.World);
	}

	protected virtual IEnumerator Frozen()
	{
		int frameCounter = 0;

		while (frozenCounter < Data.FreezeTime)
		{
			frozenCounter += Constants.Elapsed;

			// Shake is applied only every other frame, halving how often the offset jumps.
			if (++frameCounter % 2 == 0)
			{
				float timePerc = frozenCounter / Data.FreezeTime;
				// Example: with FreezeTime 4 and FreezeShakeStartAtFraction 0.75, shaking starts
				// after 3 seconds; at 3.5 seconds timePerc is 0.875, the excess is 0.125, and the
				// magnitude is the minimum plus one eighth of the range.
				float timePastFrozeShakeStart = Mathf.Max(0, timePerc - Data.FreezeShakeStartAtFraction);

				if (timePastFrozeShakeStart != 0)
				{
					if (!freezeShakeBegin)
					{
						OnFreezeShakeBegin();
						freezeShakeBegin = true;
					}

					float freezeShakeRange = Constants.Turnip.FreezeShakeMaxMagnitude - Constants.Turnip.FreezeShakeMinMagnitude;
					float freezeShakeMagnitude = Constants.Turnip.FreezeShakeMinMagnitude + (freezeShakeRange * timePastFrozeShakeStart);

					OnFreezeShake(UnityEngine.Random.insideUnitCircle * freezeShakeMagnitude);
				}
			}

			yield return null;
		}

		// Running out the timer thaws through the same path as an outside call to Thaw.
		Thaw();
	}

	/// <summary>
	/// Restarts the countdown and the shake phase, letting any unfreeze sound play out before
	/// dropping it so the next shake can start a fresh one.
	/// </summary>
	protected virtual void OnRefreeze()
	{
		frozenCounter = 0.0f;
		freezeShakeBegin = false;

		// hack - if unfreezesound is not immediately destroyed & it doesn't stop before the update after, it crashes!
		if (unfreezeSound != null)
		{
			Destroy(unfreezeSound.gameObject, unfreezeSound.clip.length);
			unfreezeSound = null;
		}

		Services.AudioManager.PlayOneShot(_freezeSound, transform.position, AudioManager.AudioLayer.World);
	}

	/// <summary>
	/// Keeps the returned source so Thaw or a refreeze can dispose of it.
	/// </summary>
	protected virtual void OnFreezeShakeBegin()
	{
		if (unfreezeSound == null)
		{
			unfreezeSound = Services.AudioManager.Play(_unfreezeSound, transform.position, AudioManager.AudioLayer.World);
		}
	}

	/// <summary>
	/// Can be called whether or not the enemy is frozen: it always resets the shake offset, but
	/// stops the particles, calls OnThaw and stops the coroutine only when they exist.
	/// </summary>
	public void Thaw()
	{
		freezeShakeBegin = false;

		OnFreezeShake(Vector2.zero);

		if (frozenParticles != null)
		{
			frozenParticles.Emit = false;
			frozenParticles = null;
		}

		if (frozenCoroutine != null)
		{
			OnThaw();

			frozenCoroutine.Stop();
			frozenCoroutine = null;
		}

		// hack - if unfreezesound is not immediately destroyed & it doesn't stop before the update after, it crashes!
		if (unfreezeSound != null)
		{
			Destroy(unfreezeSound.gameObject, unfreezeSound.clip.length);
			unfreezeSound = null;
		}
	}

	protected virtual void OnThaw()
	{
	}

	protected virtual void OnFreezeShake(Vector2 vector)
	{
	}

	/// <summary>
	/// A burning melee weapon melts a frozen enemy and skips the rest. A weapon whose parent has a
	/// Bomb component deals explosion damage with knockback. Freeze-tagged contact freezes only
	/// enemies whose data allows it.
	/// </summary>
	protected virtual void OnBodyCollision(RectCollider self, RectCollider other)
	{
		if ((other.CollisionTags & CollisionTags.Weapon) != 0)
		{
			if (IsFrozen)
			{
				MeleeWeapon weapon = other.Tag as MeleeWeapon;
				if (weapon != null && weapon.IsBurning)
				{
					Melt();
					return;
				}
			}

			if (other.transform.parent.GetComponent<Bomb>() != null)
			{
				// self minus other points from the bomb toward the enemy, snapped to a general
				// direction, so the knockback pushes the enemy away.
				Direction kbDir = Position.GeneralDirectionFromVector((self.Center - other.Center));

				Character.TakeDamage(Constants.Bomb.EnemyDamage, Position.GetVectorFromDirection(kbDir) * Constants.Bomb.EnemyExplosionKnockBackForce, DamageType.Explosion);
			}
		}
		else if ((other.CollisionTags & CollisionTags.Freeze) != 0 && Data.CanFreeze)
		{
			Freeze();
		}
	}

	/// <summary>
	/// Only picks a hit sound; damage types other than explosion and sword use the stick sound.
	/// </summary>
	protected virtual void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
	{
		switch (damageType)
		{
			case DamageType.Explosion:
				Services.AudioManager.PlayOneShot(_damagedByExplosionSound, AudioManager.AudioLayer.World);
				break;
			case DamageType.Sword:
				Services.AudioManager.PlayOneShot(_damagedBySwordSound, AudioManager.AudioLayer.World);
				break;
			default:
				Services.AudioManager.PlayOneShot(_damagedByStickSound, AudioManager.AudioLayer.World);
				break;
		}
	}

	protected virtual void OnDeath()
	{
		// orthographicSize is half the view height and aspect times it is half the width, so the
		// test below unlocks the achievement for a death anywhere outside the visible area.
		float height = Services.WorldCamera.GetComponent<Camera>().orthographicSize;
		float width = Services.WorldCamera.GetComponent<Camera>().aspect * height;
		Vector2 pos = transform.position - Services.WorldCamera.GetComponent<Camera>().transform.position;

		if (Mathf.Abs(pos.x) > width ||
			Mathf.Abs(pos.y) > height)
		{
			Services.ProfileManager.GlobalProfile.UnlockAchivement(Achivement.TechnicalPacifist);
		}

		// Colliders and callbacks are removed before the effect starts, so the dying enemy no
		// longer reacts to hits.
		OnDespawn();

		switch (deathReason)
		{
			case DeathReason.Normal:

				deathCoroutine = Services.CoroutineManager.StartCoroutine(NormalDieEffect());
				break;

			case DeathReason.Launch:

				deathCoroutine = Services.CoroutineManager.StartCoroutine(FlyDieEffect());
				break;

			case DeathReason.Melt:

				deathCoroutine = Services.CoroutineManager.StartCoroutine(MeltDieEffect());
				break;
		}
	}

	public virtual void OnTeleport()
	{
	}

	public virtual void Launch()
	{
		// The reason must be set before Kill, since OnDeath reads it to pick the death effect.
		deathReason = DeathReason.Launch;

		Character.Kill();
	}

	public virtual void Melt()
	{
		deathReason = DeathReason.Melt;

		Character.Kill();

		Services.AudioManager.PlayOneShot(_iceBreakSound, transform.position, AudioManager.AudioLayer.World);
	}

	protected virtual void OnDied()
	{
		// Launched enemies drop nothing. Each 100 of PercentageOfHeartDrops is one roll: 150 rolls
		// at 150, always a heart, then at 50, a half chance, giving one or two hearts, each
		// numbered by i.
		if (deathReason != DeathReason.Launch && _heartPrefab != null)
		{
			float percOfHeartDrops = Data.PercentageOfHeartDrops;

			int i = 0;
			while (percOfHeartDrops > 0)
			{
				if (UnityEngine.Random.Range(0f, 100f) < percOfHeartDrops)
				{
					Heart heart = Instantiate<Heart>(_heartPrefab);
					Vector3 flippedFootLoc = Character.FeetOffset;
					// FeetOffset's y is flipped to place the heart at the feet in Unity space.
					flippedFootLoc.y = -flippedFootLoc.y;
					heart.Create(transform.position + flippedFootLoc, ++i);
				}

				percOfHeartDrops -= 100f;
			}
		}

		var room = Services.World.ActiveRoom as Room;

		// Unless a boss spawned it, while the room's monster triggers are not all on, sparkles
		// travel from the enemy to each portal; the door check runs either way.
		if ((!SpawnedByBoss && !room.MonsterTriggerGroup.IsAllTriggersOn))
		{
			foreach (GameObject portal in room.MonsterTriggerGroup.PortalObjects)
			{
				Services.SparkleManager.CreateSingle(Character.Collider.UnityCenter, portal.transform.position + new Vector3(0.5f, -0.5f), true);
			}
		}

		(room).CheckMonsterDoors();
	}

	/// <summary>
	/// Only boss-spawned enemies remove themselves: they stop, leave the update lists and are
	/// destroyed two seconds later.
	/// </summary>
	protected virtual void PostDeathEffect()
	{
		if (SpawnedByBoss)
		{
			PreExitBegin();
			Destroy(gameObject, 2.0f);
		}
	}

	/// <summary>
	/// Death sound at once, particles parented to the enemy after DieParticleDelay, then DeathDelay
	/// before OnDied.
	/// </summary>
	protected virtual IEnumerator NormalDieEffect()
	{
		Services.AudioManager.PlayOneShot(_deathSounds, transform.position, AudioManager.AudioLayer.World);

		yield return Core.Utility.Coroutines.WaitForTime(Data.DieParticleDelay);

		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyDie", transform);
		Vector3 position = particles.transform.position;
		position += (Vector3)Data.DeathEffectOffset;
		particles.transform.position = position;

		yield return Core.Utility.Coroutines.WaitForTime(Data.DeathDelay);

		OnDied();
	}

	/// <summary>
	/// Over FlyTime the enemy moves t times FlyDistance along negative y from where it started,
	/// with the smoke following at a fixed depth.
	/// </summary>
	protected virtual IEnumerator FlyDieEffect()
	{
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyFlySmoke");

		Vector2 startPosition = Position2D.Position;
		Set2DPosition(particles, startPosition, DepthOrder.EnemyFlySmokeParticle);

		yield return Core.Utility.Coroutines.DoActionForTime(Data.FlyTime,
			(t) =>
			{
				Vector2 newPosition = new Vector2(startPosition.x, startPosition.y - t * Data.FlyDistance);
				Position2D.Position = newPosition;
				Set2DPositionNoDepthChange(particles, newPosition);
			}
		);

		ParticleEmitter[] emitters = particles.GetComponentsInChildren<ParticleEmitter>();

		float highestTTL = 0.0f;
		foreach (ParticleEmitter emitter in emitters)
		{
			emitter.emit = false;
			highestTTL = Math.Max(highestTTL, emitter.maxEnergy);
		}

		// Destroying after the longest maxEnergy lets particles already emitted live out their
		// lifetime.
		Destroy(particles.gameObject, highestTTL);

		OnDied();
	}

	protected virtual IEnumerator MeltDieEffect()
	{
		Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);
		Set2DPosition(particles, Position2D.Position + Data.MeltOffset, DepthOrder.EnemyFlySmokeParticle);

		// Shakes the camera while the melt particles play, then waits DeathDelay before OnDied.
		Services.CameraEffects.Impact(Data.DeathShakeStrength, Data.DeathShakeNegation);

		yield return Core.Utility.Coroutines.WaitForTime(Data.DeathDelay);

		OnDied();
	}
	#endregion

	#region Interfaces

	#region IRoomObject Interface

	public virtual void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Position2D.TilePosition = tilePosition;
	}

	public virtual void DestroyVisuals(IRoom owningRoom)
	{
	}

	#endregion

	#region IRoomObjectTransitions Interface

	public virtual void EnterTransitionBegin()
	{
	}

	public virtual void EnterTransitionTick(float f)
	{
	}

	public virtual void EnterTransitionEnd()
	{
		// The flag keeps the enemy and its Character from being added twice.
		if (!isInUpdateManager)
		{
			UpdateManager.Add(this);
			UpdateManager.Add(Character);
			isInUpdateManager = true;
		}
	}

	/// <summary>
	/// Stop's vanish effect runs first, then the enemy leaves the update lists and any freeze is
	/// undone.
	/// </summary>
	public virtual void PreExitBegin()
	{
		Stop();

		if (isInUpdateManager)
		{
			UpdateManager.Remove(this);
			UpdateManager.Remove(Character);
			isInUpdateManager = false;
		}

		if (IsFrozen)
		{
			Thaw();
		}
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public virtual void ExitTransitionBegin()
	{
	}

	public virtual void ExitTransitionTick(float f)
	{
	}

	public virtual void ExitTransitionEnd()
	{
	}

	/// <summary>
	/// Tracks whether this enemy and its Character are currently registered with UpdateManager.
	/// </summary>
	bool isInUpdateManager = false;

	#endregion

	#region ISparkleObject Interface

	public GameObject GameObject { get { return gameObject; } }
	public virtual Vector3 SparklePosition { get { return Character.Collider.UnityCenter; } }

	#endregion

	#endregion
}
