/*
 * Drives a floor pad that stays pressed only while something overlaps it. Every Tick clears
 * collisionThisFrame. Collided sets it and activates the pad if the trigger is not already active.
 * LateTick releases the pad when no overlap came in and the group is still incomplete. The glow
 * animation exists only for a pad that was not locked on entry, so its being null marks the pad as
 * locked. Such a pad never registers its collider or joins the update loop. When the whole group
 * activates, Lock freezes the pad and stops listening for overlaps.
 */
using UnityEngine;
using Core;
using Core.Collision;
using World.Interfaces;
using World.Settings;

public class PressurePad : PrefabListItem, ITriggerObject, IUpdatable
{
	[SerializeField] private RectCollider _triggerCollider = null;
	[SerializeField] private Transform _glowParent = null;
	[SerializeField] private AudioSource[] _stepOnSounds = null;
	[SerializeField] private AudioSource[] _stepOffSounds = null;

	/// <summary>
	/// Set by Collided and cleared by Tick; LateTick reads it to tell whether the pad is still held
	/// down.
	/// </summary>
	private bool collisionThisFrame = false;
	private SpriteAnimation spriteAnimation;
	private SpriteAnimation glowAnimation;
	/// <summary>
	/// Written into the glow tint's alpha on every tick.
	/// </summary>
	[SerializeField] private float _blendAlpha = 0.1f;

	// PrefabListItem
	public override World.ObjectType Type { get { return World.ObjectType.PressurePad; } }

	// ITriggerObject interface
	public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0.0f); } }

	public ITrigger Trigger { get; set; }
	public Transform Transform { get { return transform; } }

	// IUpdatable interface
	public int UpdateOrder { get { return Constants.UpdateOrder.Trigger; } }
	public int StartOrder { get { return Constants.StartupOrder.Trigger; } }

	// IRoomObject interface
	public void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		Position2D.Set2DPosition(transform, tilePosition, Constants.DepthOrder.Trigger);

		spriteAnimation = Services.AnimationManager.CreateAnimation("PressurePad", transform);

		Position2D.SetDepth(_glowParent, Constants.DepthOrder.PressurePadGlow);
	}

	public void DestroyVisuals(World.Interfaces.IRoom owningRoom)
	{
		spriteAnimation.Destroy();
		spriteAnimation = null;

		// Glow parent is unparented from pressure pad parent, so we need to clean that up specifically.
		if (glowAnimation != null)
		{
			glowAnimation.Destroy();
			glowAnimation = null;
		}
	}

	/// <summary>
	/// True when EnterTransitionBegin skipped creating the glow, which happens only when the pad
	/// starts locked.
	/// </summary>
	private bool StartedDeactivated
	{
		get { return (glowAnimation == null); }
	}

	public void EnterTransitionBegin()
	{
		if (Trigger.IsGroupActivated && !Trigger.HaveLinkedGates)
		{
			spriteAnimation.Play("PadLocked");
			// Leaving this null is what marks the pad as locked for every later step.
			glowAnimation = null;
		}
		else
		{
			spriteAnimation.PlayLoop("PadIdle");

			glowAnimation = Services.AnimationManager.CreateAnimation("Glow", _glowParent.transform);
			glowAnimation.Play("Orange Glow");
			// The glow is created hidden and is shown only while the pad is pressed.
			glowAnimation.GameObject.SetActive(false);
		}
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// Only a pad that was unlocked on entry listens for overlaps, group completion and
		// updates.
		if (!StartedDeactivated)
		{
			Trigger.Group.AllTriggersActivated += Lock;

			_triggerCollider.CollisionCallback += Collided;
			_triggerCollider.Register();

			UpdateManager.Add(this);
		}

		// Locked pads still join the group's object list.
		Trigger.Group.TriggerObjects.Add(this);
	}

	public void PreExitBegin()
	{
		Trigger.Group.TriggerObjects.Remove(this);

		if (!StartedDeactivated)
		{
			_triggerCollider.CollisionCallback -= Collided;
			_triggerCollider.Unregister();

			Trigger.Deactivate();
			Trigger.Group.AllTriggersActivated -= Lock;

			UpdateManager.Remove(this);
		}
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
	}

	// IUpdatable interface
	public void Initialize()
	{
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
		collisionThisFrame = false;
		
		// Only alpha is forced to _blendAlpha; the RGB of the current tint is kept.
		Color tint = glowAnimation.Material.GetColor("_TintColor");
		glowAnimation.Material.SetColor("_TintColor", new Color(tint.r, tint.g, tint.b, _blendAlpha));
	}

	public void LateTick()
	{
		// Once the group is complete the pad is never released, so it stays pressed.
		if (!Trigger.IsGroupActivated && Trigger.IsActivated)
		{
			if (!collisionThisFrame)
			{
				Deactivate();
			}
		}
	}

	private void Lock(ITriggerGroup triggerGroup)
	{
		spriteAnimation.Play("PadLocked");
		
		glowAnimation.GameObject.SetActive(false);
		// The pad's own Animation component is stopped together with hiding the glow.
		GetComponent<Animation>().Stop();

		_triggerCollider.CollisionCallback -= Collided;
		_triggerCollider.Unregister();
	}

	private void Activate()
	{
		spriteAnimation.Play("PadActive");

		glowAnimation.GameObject.SetActive(true);
		GetComponent<Animation>().Play();

		Trigger.Activate();

		Services.AudioManager.PlayOneShot(_stepOnSounds, transform.position, AudioManager.AudioLayer.World);
	}

	private void Deactivate()
	{
		spriteAnimation.PlayLoop("PadIdle");

		GetComponent<Animation>().Stop();
		glowAnimation.GameObject.SetActive(false);

		Trigger.Deactivate();

		Services.AudioManager.PlayOneShot(_stepOffSounds, transform.position, AudioManager.AudioLayer.World);
	}

	private void Collided(RectCollider self, RectCollider other)
	{
		// Marks the pad as held down for this tick, so LateTick does not release it.
		collisionThisFrame = true;

		// "Activate" would be an external trigger i.e. the remote crystal triggering this one.
		if (!Trigger.IsActivated)
		{
			Activate();
		}
	}
}
