/*
 * An NPC that reacts to player actions instead of fighting. When a collider hits it, it burns and
 * then explodes if the weapon is burning, gives a deflect spark and a remark for a plain stick,
 * remarks on a bomb, and freezes for a while when hit by a freeze collider. Messages go through
 * one reused speech bubble, and a looping swing sound plays while it is calm. frozenCoroutine,
 * burningCoroutine and shakeVector are shared between the reactions, and LateTick applies the
 * shake to the sprite. EnterTransitionEnd starts collisions and updates, and ExitTransitionEnd
 * stops them once. Old men spawned by the boss skip the loop sound and all bubbles.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using Coroutines;
using World;
using World.Interfaces;

class OldMan : Enemy, IOldMan
{
	/// <summary>
	/// Only receives hits between EnterTransitionEnd, which registers it and hooks Collided, and
	/// either Explode or ExitTransitionEnd, which unregister it.
	/// </summary>
	[SerializeField]
	private RectCollider _bodyCollider;
	[SerializeField]
	private SpeechBubble _speechBubblePrefab;

	/// <summary>
	/// Registered for a single frame in Explode, so the blast can touch other colliders only during
	/// that frame.
	/// </summary>
	[SerializeField]
	private RectCollider _explosionCollider;
	[SerializeField]
	private AudioSource[] _oldManBurningSounds;
	[SerializeField]
	private AudioSource[] _oldManExplodingSounds;
	[SerializeField]
	private AudioSource[] _swingSounds;
	[SerializeField]
	private AudioSource[] _stickDeflectSounds;

	/// <summary>
	/// Created in CreateVisuals only when SpawnedByBoss is false, and each later use is guarded by
	/// the same check.
	/// </summary>
	private AudioSource loopSound;

	private SpeechBubble speechBubble;
	private SpriteAnimation spriteAnimation;
	private SpriteAnimation shadowSprite;


	/// <summary>
	/// Non-null exactly while frozen; IsFrozen reads this instead of keeping its own flag.
	/// </summary>
	private ICoroutineID frozenCoroutine;
	private ICoroutineID burningCoroutine;

	/// <summary>
	/// Seconds left during which Collided ignores every hit. It is set to 0.75 after each handled
	/// hit and counted down in Tick.
	/// </summary>
	private float ignoreCollisionTime;

	/// <summary>
	/// Captured once in CreateVisuals; LateTick places the sprite at this offset plus shakeVector.
	/// </summary>
	private Vector3 originalSpriteOffset;
	private Vector3 shakeVector;
	/// <summary>
	/// Seconds spent frozen so far. A repeated freeze resets it to 0, which restarts the full
	/// freeze time.
	/// </summary>
	private float freezeCounter;

	public override bool IsFrozen { get { return frozenCoroutine != null; } }
	public override int UpdateOrder { get { return Constants.UpdateOrder.Sign; } }
	public override int StartOrder { get { return Constants.StartupOrder.Sign; } }
	public override bool IsAlive { get { return _isAlive; } }
	public override ObjectType Type { get { return ObjectType.OldMan; } }

	private bool _isAlive;

	/// <summary>
	/// Message IDs for an insane old man; EnterTransitionEnd picks one of them at random.
	/// </summary>
	private static readonly string[] insaneTexts = new string[] {
		"OldManUseButtons",
		"OldManAboutBombs",
		"OldManTeleportation",
		"OldManHiddenRoom",
		"OldManFrozenPancakes",
		"OldManGlorifiedKey",
		"OldManHiddenInSnow",
		"OldManRelive",
		"OldManNoMoneyNoArrows",
		"OldManForeverDoor",
		"OldManDangerousStairs",
		"OldManRealJerk",
		"OldManTurnipsPush",
		"OldManMapsEqualsMaps",
		"OldManTheBossHasIt",
		"OldManBringHearts",
		"OldManDontDestroy",
		"OldManStrawMan",
		"OldManMasterCave",
		"OldManFoxJenny"
	};

	public bool Insane { get; set; }
	public string MessageID { get; set; }
	public SpriteAnimation ShadowSprite { get { return shadowSprite; } }
	/// <summary>
	/// Set by the first ExitTransitionEnd so that teardown runs only once, even when Explode has
	/// already called it for a boss-spawned old man.
	/// </summary>
	public bool Removing { get; private set; }
    public override Vector3 SparklePosition { get { return transform.position; } }

    public override void Cleanup()
	{
	}

	/// <summary>
	/// Thawing without a bubble stops the freeze coroutine before the object goes away.
	/// </summary>
	protected override void OnDespawn()
	{
		if(IsFrozen)
			Thawed(false);
	}

	public override void CreateVisuals(Core.Point tilePosition, IRoom owningRoom)
	{
		// Adds half a tile on each axis to the tile's world position, so the old man stands in the
		// middle of the tile.
		var position = tilePosition.ToWorldPosition() + new Vector2(0.5f, 0.5f);

		Position2D.Set2DPositionAutoDepth(transform, position);

		spriteAnimation = Services.AnimationManager.CreateAnimation("OldMan", gameObject.transform);
		spriteAnimation.PlaySingleFrame("Idle", 0);

		// One bubble instance is parented to the old man and reused for every message;
		// RemoveBubble and CreatingBubble work on this instance.
		speechBubble = Object.Instantiate(_speechBubblePrefab);
		speechBubble.transform.parent = transform;
		originalSpriteOffset = spriteAnimation.Transform.localPosition;
		shakeVector = Vector3.zero;

		shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
		shadowSprite.Play("Character");
		Position2D.SetDepth(shadowSprite.Transform, Constants.DepthOrder.Shadow);
		shadowSprite.Transform.localPosition = new Vector3(0, 0.03f, 0);
		shadowSprite.Transform.localScale = new Vector3(0.75f, 0.5f, 1);
		shadowSprite.Alpha = 0.3f;

		// Both colliders carry this object as their Tag, so whatever they hit can reach the old
		// man through it.
		_explosionCollider.Tag = this;
		_bodyCollider.Tag = this;

		_isAlive = true;


		if(!SpawnedByBoss)
		{
			// Returns the playing AudioSource, which is then parented at the old man's origin so
			// it follows him.
			loopSound = Services.AudioManager.Play(_swingSounds, transform.position);

			loopSound.transform.parent = gameObject.transform;
			loopSound.transform.localPosition = Vector3.zero;
		}
	}

	protected override IEnumerator Spawn()
	{
		yield break;
	}

	public override void Stop()
	{
	}

	public override void Tick()
	{
		// Decreases by one frame's Constants.Elapsed per tick; a value that dips below zero still
		// counts as expired.
		if(ignoreCollisionTime > 0)
			ignoreCollisionTime -= Constants.Elapsed;
	}

	public override void LateTick()
	{
		// Re-applied every late tick, so a zero shakeVector puts the sprite back at its original
		// offset.
		if(spriteAnimation.IsAlive)
			spriteAnimation.Transform.localPosition = originalSpriteOffset + shakeVector;
	}

	public void LateUpdate()
	{
		//fix pitch doppler effect since the old man is continously swinging the sword.
		if(loopSound != null)
		{
			loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
		}
	}

	public void Collided(RectCollider self, RectCollider other)
	{
		// Because of this cooldown, a swing that overlaps the body for several frames triggers
		// only one reaction.
		if(ignoreCollisionTime > 0)
			return;

		// The Sword bit covers both melee weapons and bombs, and the collider's Tag decides
		// between them. A Sword-tagged collider whose Tag is neither type leaves the cooldown
		// unset.
		if((other.CollisionTags & CollisionTags.Sword) != 0)
		{
			MeleeWeapon weapon = other.Tag as MeleeWeapon;
			if(weapon != null)
			{
				if(weapon.IsBurning)
					Burned();
				else
					Sticked();
				ignoreCollisionTime = 0.75f;
			}

			Bomb bomb = other.Tag as Bomb;

			if(bomb != null)
			{
				Bombed();
				ignoreCollisionTime = 0.75f;
			}
		}
		else if((other.CollisionTags & CollisionTags.Freeze) != 0)
		{
			// Reached only when the Sword bit is clear, so a collider that carries both tags is
			// handled as a sword hit.
			Freezed();
			ignoreCollisionTime = 0.75f;
		}
	}

	void CreateBubble(string message)
	{
		// A boss-spawned old man never shows a bubble, whatever reaction asks for one.
		if(!SpawnedByBoss)
		{
			Services.CoroutineManager.StartCoroutine(CreatingBubble(message));
		}
	}

	/// <summary>
	/// First asks the current bubble to leave, then waits the two frames noted below, then waits
	/// until the bubble reports Ended before it activates the new message.
	/// </summary>
	IEnumerator CreatingBubble(string message)
	{
		RemoveBubble();

		yield return null; // Wait a frame for current bubble to get there.
		yield return null; // And another one, to make sure SpeechBubble.Activate calls are always executed asynchroneously.

		while(!speechBubble.Ended)
			yield return null;

		// Anchors the bubble at the body collider's center with its y negated, plus
		// SpeechBubbleOffset, and keeps the old man's depth.
		speechBubble.Activate(message, new Vector3(_bodyCollider.Center.x, -_bodyCollider.Center.y, transform.position.z) + Constants.OldMan.SpeechBubbleOffset, transform);
	}

	/// <summary>
	/// quickRemove and autoDestroy are passed straight to SpeechBubble.Deactivate. The null check
	/// covers calls made before CreateVisuals has created the bubble.
	/// </summary>
	void RemoveBubble(bool quickRemove = false, bool autoDestroy = false)
	{
		if(speechBubble == null)
			return;

		speechBubble.Deactivate(quickRemove, autoDestroy);
	}

	/// <summary>
	/// Fire on a frozen old man thaws him without a bubble and does not set him alight. When he is
	/// not frozen, burning starts only if it is not already running.
	/// </summary>
	void Burned()
	{
		if(!SpawnedByBoss)
		{
			loopSound.Stop();
		}

		if(IsFrozen) //Fire over ice.
			Thawed(true);
		else if(burningCoroutine == null)
			burningCoroutine = Services.CoroutineManager.StartCoroutine(Burning());
	}

	IEnumerator Burning()
	{
		RemoveBubble();

		spriteAnimation.Play("Burning");

		Services.AudioManager.PlayOneShot(_oldManBurningSounds, transform.position);

		// Counts BurnTimeBeforeImminentDeath down by Constants.Elapsed each frame before the
		// explosion starts.
		float time = Constants.OldMan.BurnTimeBeforeImminentDeath;
		while(time > 0)
		{
			time -= Constants.Elapsed;
			yield return null;
		}

		// Explode runs on this component's own coroutine runner, so burningCoroutine does not hold
		// it.
		StartCoroutine(Explode());
	}

	/// <summary>
	/// Removes the old man from play in this order: sound and particles, body collider off, sprites
	/// and bubble hidden, alive flag cleared, room doors and bombables rechecked, and a one-frame
	/// blast collider.
	/// </summary>
	IEnumerator Explode()
	{
		Services.AudioManager.PlayOneShot(_oldManExplodingSounds, transform.position);
		
		var emitter = Services.ParticleSystemManager.CreateParticleSystem("Explosion", transform);

		emitter.position += Constants.OldMan.ExplosionOffset;
		_bodyCollider.Unregister();

		spriteAnimation.Visible = false;
		shadowSprite.Visible = false;
		RemoveBubble();

		_isAlive = false;

		Room room = (Room)Services.World.ActiveRoom;

		// While not all of the room's monster triggers are on, a sparkle flies from the old man to
		// each portal object, aimed half a tile in from the portal's corner.
		if (!room.MonsterTriggerGroup.IsAllTriggersOn)
			foreach (var portal in room.MonsterTriggerGroup.PortalObjects)
				Services.SparkleManager.CreateSingle(transform.position, portal.transform.position + new Vector3(.5f, -.5f), true);

		room.CheckMonsterDoors();
		// Runs the room's bombable check at the old man's position, converted with
		// Position2D.FromVector3.
		room.CheckBombables(global::Position2D.FromVector3(transform.position));

		_explosionCollider.Register();

		// Waiting one frame keeps the explosion collider registered for exactly that frame.
		yield return null;

		_explosionCollider.Unregister();

		// Boss-spawned old men are not torn down through a room exit, so the exit steps run here
		// and the GameObject is destroyed 2 seconds later.
		if(SpawnedByBoss)
		{
			ExitTransitionBegin();
			ExitTransitionEnd();
			Destroy(gameObject, 2f);
		}
	}

	/// <summary>
	/// Freezing cancels any burning in progress. If he is already frozen, only the counter
	/// restarts; otherwise he plays the Frozen animation, says a line and starts the freeze timer.
	/// </summary>
	void Freezed()
	{
		if(!SpawnedByBoss)
		{
			loopSound.Stop();
		}

		if(burningCoroutine != null)
		{
			burningCoroutine.Stop();
			burningCoroutine = null;
		}

		if(frozenCoroutine != null)
			freezeCounter = 0;
		else
		{
			spriteAnimation.Play("Frozen");

			CreateBubble("OldManFrozen");

			frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());
		}
	}

	/// <summary>
	/// Runs until freezeCounter reaches FreezeTime, then thaws. On every second frame, once the
	/// elapsed fraction passes FreezeShakeStartFraction, it picks a new random shake. The shake's
	/// magnitude grows linearly from the minimum: with a start fraction of 0.5 and an elapsed
	/// fraction of 0.75, shakeFraction is 0.25 and the magnitude is min + 0.25 × (max − min).
	/// </summary>
	protected override IEnumerator Frozen()
	{
		int frameCounter = 0;
		freezeCounter = 0;

		while(freezeCounter < Constants.OldMan.FreezeTime)
		{
			freezeCounter += Constants.Elapsed;

			if(++frameCounter % 2 == 0)
			{
				float timeFraction = freezeCounter / Constants.OldMan.FreezeTime;
				float shakeFraction = Mathf.Max(0, timeFraction - Constants.OldMan.FreezeShakeStartFraction);

				if(shakeFraction != 0)
				{
					Core.ConstantTypes.Enemy constants = Constants.Turnip;
					float shakeRange = constants.FreezeShakeMaxMagnitude - constants.FreezeShakeMinMagnitude;
					float currentMaxMagnitude = constants.FreezeShakeMinMagnitude + shakeRange * shakeFraction;

					// A random point inside the unit circle, scaled, so the shake has a random
					// direction and a length up to the current magnitude.
					shakeVector = Random.insideUnitCircle * currentMaxMagnitude;
				}
			}

			yield return null;
		}

		Thawed();
	}

	/// <summary>
	/// Expects frozenCoroutine to be set. Callers check IsFrozen first, and when Frozen calls this
	/// itself it stops its own running coroutine.
	/// </summary>
	void Thawed(bool withBubble = true)
	{
		if(!SpawnedByBoss)
		{
			loopSound.Play();
		}

		shakeVector = Vector3.zero;
		frozenCoroutine.Stop();
		frozenCoroutine = null;

		spriteAnimation.Play("Idle");

		var emitter = Services.ParticleSystemManager.CreateParticleSystem("Vapor", gameObject.transform);
		// Places the vapor half a tile left of and 0.8 above the emitter's parented position.
		emitter.localPosition += new Vector3(-0.5f, 0.8f, 0);

		if(withBubble)
			CreateBubble("OldManThawed");
	}

	/// <summary>
	/// A bomb hit only interrupts the swing sound and makes him comment; it does not harm him.
	/// </summary>
	void Bombed()
	{
		if(!SpawnedByBoss)
		{
			loopSound.Stop();
		}

		CreateBubble("OldManBombed");
	}

	void Sticked()
	{
		if(!SpawnedByBoss)
		{
			loopSound.Stop();
		}

		float realTime = Time.realtimeSinceStartup;

		// If the player's stick was put out less than one real-time second ago, he remarks that he
		// was almost burned instead of making the usual stick remark.
		if((realTime - (Services.Player.Stick as Stick).ExtinguishTime) < 1)
			CreateBubble("OldManAlmostBurned");
		else
			CreateBubble("OldManSticked");

		var block = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
		block.transform.position += new Vector3(-0.15f, 0.3f);

		Services.AudioManager.PlayOneShot(_stickDeflectSounds, transform.position);
	}

	public override void DestroyVisuals(IRoom owningRoom)
	{
		// Removes the bubble quickly and lets it destroy itself, because the old man's visuals are
		// going away.
		RemoveBubble(true, true);
		spriteAnimation.Destroy();
		shadowSprite.Destroy();

		if(!SpawnedByBoss)
		{
			Destroy(loopSound);
		}

	}

	public override void EnterTransitionBegin()
	{
		spriteAnimation.Play("Idle");
	}

	public override void EnterTransitionTick(float f)
	{
	}

	/// <summary>
	/// Joins the update loop, shows the opening line, then enables collisions. An insane old man
	/// ignores MessageID, and an empty or null MessageID shows no bubble.
	/// </summary>
	public override void EnterTransitionEnd()
	{
		UpdateManager.Add(this);

		if(Insane)
		{
			// Random.Range with int arguments excludes the upper bound, so every index from 0 to
			// Length − 1 can be picked.
			int rand = Random.Range(0, insaneTexts.Length);
			CreateBubble(insaneTexts[rand]);
		}
		else if(!string.IsNullOrEmpty(MessageID))
		{
			CreateBubble(MessageID);
		}

		_bodyCollider.Register();
		_bodyCollider.CollisionCallback += Collided;
	}

	/// <summary>
	/// Thaws silently before the room starts to exit, so no freeze carries over.
	/// </summary>
	public override void PreExitBegin()
	{
		if(IsFrozen)
			Thawed(false);
	}

	public override void ExitTransitionBegin()
	{
		if(burningCoroutine != null)
			burningCoroutine.Stop();
		// The bubble is asked to destroy itself after it leaves, since the room is being exited.
		RemoveBubble(false, true);
	}

	public override void ExitTransitionEnd()
	{
		if(Removing)
			return;

		Removing = true;

		UpdateManager.Remove(this);
		_bodyCollider.Unregister();
		_bodyCollider.CollisionCallback -= Collided;
	}

	/// <summary>
	/// Clears the current bubble at once, then moves him and shows the teleport line through
	/// Teleported.
	/// </summary>
	public void Teleport(Core.Point tile)
	{
		RemoveBubble(true);

		Services.CoroutineManager.StartCoroutine(Teleported(tile, "OldManTeleported"));
	}

	public override void Launch()
	{
		RemoveBubble(true);

		Services.CoroutineManager.StartCoroutine(FlyDieEffect());
	}

	/// <summary>
	/// Moves the old man straight up the screen over FlyTime, with the smoke following his position
	/// but not parented to him. Afterwards it stops emission and destroys the smoke after the
	/// longest particle lifetime (maxEnergy), so particles already in flight can finish.
	/// </summary>
	protected override IEnumerator FlyDieEffect()
	{
		//Note: can't parent the particles or readjust based on position because the particle system will
		//drag along the fly away with it, causing the animation to not happen correctly
		var particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyFlySmoke");

		// The y is negated to convert the transform's position into Position2D's coordinates; the
		// lambda keeps the same convention.
		Vector2 startPosition = new Vector2(transform.position.x, -transform.position.y);

		Position2D.Set2DPosition(particles, startPosition, Constants.DepthOrder.EnemyFlySmokeParticle);

		yield return Core.Utility.Coroutines.DoActionForTime(Constants.OldMan.FlyTime, (t) =>
		{
			Vector2 newPosition = new Vector2(startPosition.x, startPosition.y - t * Constants.OldMan.FlyHeight);

			Position2D.Set2DPositionAutoDepth(transform, newPosition);
			Position2D.Set2DPositionNoDepthChange(particles, newPosition);
		});

		ParticleEmitter[] particleEmitters = particles.GetComponentsInChildren<ParticleEmitter>();

		var highestTTL = 0f;
		foreach(ParticleEmitter emitter in particleEmitters)
		{
			emitter.emit = false;

			highestTTL = System.Math.Max(highestTTL, emitter.maxEnergy);
		}

		Destroy(particles.gameObject, highestTTL);
	}

	/// <summary>
	/// Unlike CreatingBubble, this activates the bubble immediately without waiting for the old one
	/// to end.
	/// </summary>
	IEnumerator Teleported(Core.Point tile, string message)
	{
		var position = tile.ToWorldPosition() + new Vector2(0.5f, 0.5f);

		Position2D.Set2DPositionAutoDepth(transform, position);

		if(!SpawnedByBoss)
		{
			speechBubble.Activate(message, new Vector3(_bodyCollider.Center.x, -_bodyCollider.Center.y, transform.position.z) + Constants.OldMan.SpeechBubbleOffset, transform);
		}

		yield return null;
	}
}
