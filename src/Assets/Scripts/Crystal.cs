/*
 * Drives a crystal switch that wakes when hit and then falls asleep again. When a room is entered,
 * a crystal whose group is already complete with no linked gates shows Locked and never listens
 * for hits; otherwise it registers its collider, joins the update loop and listens for its group's
 * completion. A hit goes through Activate: it plays a sound chosen by the hitting collider's tag
 * and runs Smack, which spins and then hands off to Active. Active bobs for ActiveTime and then
 * calls Deactivate. collisionImmune, set on a hit and cleared in LateTick, makes one continuous
 * overlap count as a single hit.
 */
using System.Collections;
using UnityEngine;
using Core;
using Core.Collision;
using Core.Utility;
using Coroutines;
using World.Interfaces;
using World.Settings;

public class Crystal : PrefabListItem, ICrystal, IUpdatable
{
	[SerializeField] private RectCollider _triggerCollider = null;
	[SerializeField] private AudioSource _bobbingSound = null;
	[SerializeField] private AudioSource _sleepSound = null;
	/// <summary>
	/// Each activation plays from exactly one of these three sets, chosen by what the hitting
	/// collider is tagged with.
	/// </summary>
	[SerializeField] private AudioSource[] _activateStickSound = null;
	[SerializeField] private AudioSource[] _activateSwordSound = null;
	[SerializeField] private AudioSource[] _activateSpellSound = null;

	private SpriteAnimation spriteAnimation;
	/// <summary>
	/// Handle of the Active() coroutine; Update plays the bob sound only while this is non-null.
	/// </summary>
	private Coroutines.ICoroutineID activeCoroutine = null;
	/// <summary>
	/// Handle of the Smack() coroutine; Smack nulls it before it starts Active.
	/// </summary>
	private Coroutines.ICoroutineID hitCoroutine = null;
	/// <summary>
	/// Set by a successful Activate and cleared only by a LateTick that follows a tick with no
	/// collision, so an overlap that lasts many ticks activates once.
	/// </summary>
	private bool collisionImmune = false;
	private bool collisionThisTick = false;
	/// <summary>
	/// Fixed in EnterTransitionBegin; EnterTransitionEnd and PreExitBegin both read it, so the
	/// update loop is added to and removed from in matching pairs.
	/// </summary>
	private bool startedLocked = false;
	private bool isLocked = false;

	// Prefablistitem
	public override World.ObjectType Type { get { return World.ObjectType.Crystal; } }

	// ICrystal interface
	public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0.0f); } }
	/// <summary>
	/// Duration handed to DoActionForTime for the awake, bobbing phase.
	/// </summary>
	public float ActiveTime { get; set; }

	// ITriggerObject interface
	public ITrigger Trigger { get; set; }
	public Transform Transform { get { return transform; } }

	// IUpdatable interface
	public int UpdateOrder { get { return Constants.UpdateOrder.Trigger; } }
	public int StartOrder { get { return Constants.StartupOrder.Trigger; } }

	public void Initialize()
	{
		collisionImmune = false;
		collisionThisTick = false;
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
		// Cleared at the start of every tick; Collision sets it again if an overlap is still
		// reported before LateTick.
		collisionThisTick = false;
	}

	public void LateTick()
	{
		if (!collisionThisTick)
		{
			// No overlap this tick, so the next hit can activate again.
			collisionImmune = false;
		}
	}

	// Custom methods
	public void Deactivate()
	{
		spriteAnimation.Play("Sleep");
		Services.AudioManager.PlayOneShot(_sleepSound, transform.position, AudioManager.AudioLayer.World);
		// Reports to the trigger system that this crystal is no longer active.
		Trigger.Deactivate();
	}

	public void Lock(ITriggerGroup triggerGroup)
	{
		Services.ParticleSystemManager.CreateParticleSystem("CrystalLock", transform);

		// Both sequences are stopped so a pending spin or bob cannot later replace the Locked
		// animation or call Deactivate.
		activeCoroutine.Stop();
		hitCoroutine.Stop();

		spriteAnimation.Play("Locked");
		// Activate checks this and ignores all later hits.
		isLocked = true;
	}

	// Collider callbacks
	private void Collision(RectCollider self, RectCollider other)
	{
		collisionThisTick = true;
		Activate(other);
	}

	private int prevFrame;
	public void Update()
	{
		if (activeCoroutine != null)
		{
			// Hack for what is ultimately an animation callback issue. :I
			if (prevFrame == 2 && spriteAnimation.GetAnimation("Active").CurrentFrame == 3)
			{
				Services.AudioManager.PlayOneShot(_bobbingSound, transform.position, AudioManager.AudioLayer.World);
			}
			prevFrame = spriteAnimation.GetAnimation("Active").CurrentFrame;
		}
		else
		{
			// With -1 as the last frame, a restarted Active animation cannot match the frame-2
			// check on its first update.
			prevFrame = -1;
		}
	}

	/// <summary>
	/// A null collider means the activation did not come from a collision, and it plays the stick
	/// sound.
	/// </summary>
	public void Activate(RectCollider other = null)
	{
		if (!collisionImmune && !isLocked)
		{
			if (other == null)
			{
				Services.AudioManager.PlayOneShot(_activateStickSound, transform.position, AudioManager.AudioLayer.World);
			}
			else if (other.Tag as Stick != null)
			{
				Services.AudioManager.PlayOneShot(_activateStickSound, transform.position, AudioManager.AudioLayer.World);
			}
			else if (other.Tag as FireSword != null)
			{
				Services.AudioManager.PlayOneShot(_activateSwordSound, transform.position, AudioManager.AudioLayer.World);
			}
			else
			{
				Services.AudioManager.PlayOneShot(_activateSpellSound, transform.position, AudioManager.AudioLayer.World);
			}

			Services.ParticleSystemManager.CreateParticleSystem("CrystalHit", transform);

			// Stopping both sequences lets a hit during a spin or a bob restart the whole sequence
			// from the spin.
			activeCoroutine.Stop();
			hitCoroutine.Stop();

			hitCoroutine = Services.CoroutineManager.StartCoroutine(Smack());
			Trigger.Activate();

			collisionImmune = true;
		}
	}

	private IEnumerator Smack()
	{
		spriteAnimation.Play("Spin");

		while (!spriteAnimation.IsDone)
		{
			yield return null;
		}

		// Cleared before Active starts, so at most one of the two handles is set once the spin
		// ends.
		hitCoroutine = null;
		activeCoroutine = Services.CoroutineManager.StartCoroutine(Active());
	}

	private IEnumerator Active()
	{
		spriteAnimation.Play("Active");
		// The playback rate eases from MaxActiveFPS down to MinActiveFPS by SmoothStep; at t = 0.5
		// it is exactly halfway between the two.
		yield return Core.Utility.Coroutines.DoActionForTime(ActiveTime, (float t) => spriteAnimation.PackedSprite.SetFramerate(Mathf.SmoothStep(Constants.Crystal.MaxActiveFPS, Constants.Crystal.MinActiveFPS, t)));

		spriteAnimation.Play("GoSleep");

		while (!spriteAnimation.IsDone)
		{
			yield return null;
		}

		// Plays Sleep and deactivates the trigger, then clears the handle so Update stops tracking
		// frames.
		Deactivate();
		activeCoroutine = null;
	}

	// IRoomObject interface
	public void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		Vector2 worldPos = Core.Utility.Position.ToWorldPosition(tilePosition);
		// Depth is taken at the feet offset, not at the tile origin, so the crystal sorts against
		// others by its base.
		float depth = Position2D.GetDepth(worldPos + Constants.Crystal.FeetOffset);
		Position2D.Set2DPosition(transform, worldPos, depth);

		spriteAnimation = Services.AnimationManager.CreateAnimation("Crystal", transform);
		spriteAnimation.PlayLoop("Sleep");
	}

	public void DestroyVisuals(World.Interfaces.IRoom owningRoom)
	{
		spriteAnimation.Destroy();
	}

	public void EnterTransitionBegin()
	{
		// Locked means the group is already fully activated and has no gates linked to it.
		startedLocked = Trigger.IsGroupActivated && !Trigger.HaveLinkedGates;
		
		if (!startedLocked)
		{
			spriteAnimation.PlayLoop("Sleep");
		}
		else
		{
			spriteAnimation.Play("Locked");
			isLocked = true;
		}
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// The collider is registered in both cases, but the hit callback is attached only to an
		// unlocked crystal.
		_triggerCollider.Register();

		if (!startedLocked)
		{
			UpdateManager.Add(this);
			_triggerCollider.CollisionCallback += Collision;
			_triggerCollider.Tag = this;

			Trigger.Group.AllTriggersActivated += Lock;
		}

		// Locked crystals still join the group's object list.
		Trigger.Group.TriggerObjects.Add(this);
	}

	public void PreExitBegin()
	{
		if (!startedLocked)
		{
			// Removed only when EnterTransitionEnd added it.
			UpdateManager.Remove(this);
		}
		
		_triggerCollider.Unregister();
		// Removing a handler that was never added is a no-op for C# events, so this also holds for
		// locked crystals.
		_triggerCollider.CollisionCallback -= Collision;
		
		Trigger.Group.AllTriggersActivated -= Lock;
		Trigger.Group.TriggerObjects.Remove(this);
		
		Trigger.Deactivate();
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
		// Stops any spin or bob still running once the room has finished exiting.
		activeCoroutine.Stop();
		hitCoroutine.Stop();
	}
}
