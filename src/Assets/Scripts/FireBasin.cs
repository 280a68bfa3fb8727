/*
 * Drives a fire basin that a sword-spin hit puts out. Putting it out is done by activating its
 * trigger, so IsBurning is just the inverse of Trigger.IsActivated. CreateVisuals builds the
 * sprite, the particle emitter, the light and the looping fire sound, all left idle.
 * EnterTransitionBegin then lights the basin unless its group is already complete with no linked
 * gates. Only a basin whose emitter is playing registers for hits. On a hit, Activate stops the
 * flames, runs LightsOut to fade the light and the sound together, and unregisters the collider.
 * Basins spawned by a boss always start burning and never join the trigger group.
 */
using System.Collections;
using UnityEngine;
using Core;
using Core.Utility;
using Core.Collision;
using Coroutines;
using World.Interfaces;
using World.Settings;

internal class FireBasin : PrefabListItem, ITriggerObject
{
	[SerializeField] private RectCollider _triggerCollider = null;
	[SerializeField] private AudioSource[] _fireSounds = null;
	[SerializeField] private AudioSource[] _fireExtinguishSound = null;

	private SpriteAnimation spriteAnimation;
	private Transform particleSystemTransform;
	private UnityEngine.ParticleSystem emitter;
	private LightSource lightSource;
	private float lightIntensity;
	private Animation glowAnimation;
	/// <summary>
	/// Created once in CreateVisuals and stopped at once; its volume at that point is kept in
	/// startVolume as the full level for the fade.
	/// </summary>
	private AudioSource fireSound;
	private float startVolume;
	private Coroutines.ICoroutineID lightsOutCoroutine;

	// PrefabListItem
	public override World.ObjectType Type { get { return World.ObjectType.FireBasin; } }

	public Vector3 SparklePosition { get { return transform.position + new Vector3(0.5f, -0.5f, 0.0f); } }
	public Vector2 WorldPosition { get; private set; }

	// ITriggerObject interface
	public ITrigger Trigger { get; set; }
	public Transform Transform { get { return transform; } }

	// FireBasin
	public bool IsBurning { get { return !Trigger.IsActivated; } }
	/// <summary>
	/// When set, the basin lights regardless of group state and is never added to or removed from
	/// the group.
	/// </summary>
	public bool SpawnedByBoss { get; set; }
	public SpriteAnimation Sprite { get { return spriteAnimation; } }

	public void Activate()
	{
		// Guard so a second hit on a basin that is already out does nothing.
		if (!Trigger.IsActivated)
		{
			emitter.Stop();
			Services.AudioManager.PlayOneShot(_fireExtinguishSound, transform.position, AudioManager.AudioLayer.World);
			// 1.25 is the fall in intensity per unit of Constants.Elapsed, so an intensity of 1.0
			// reaches zero after the elapsed values add up to 0.8.
			lightsOutCoroutine = Services.CoroutineManager.StartCoroutine(LightsOut(1.25f));
			spriteAnimation.Play("Extinguished");
			// Unregistered here so no further hits arrive once the fire is out.
			_triggerCollider.Unregister();
			Trigger.Activate();
		}
	}

	private void Collided(RectCollider self, RectCollider other)
	{
		if ((Trigger != null) && (!Trigger.IsActivated))
		{
			// Only colliders carrying the SwordSpin flag put the fire out.
			if ((other.CollisionTags & CollisionTags.SwordSpin) != 0)
			{
				Activate();
			}
		}
	}

	private IEnumerator LightsOut(float speed)
	{
		glowAnimation.Stop();

		float startIntensity = lightSource.Intensity;

		while (lightSource.Intensity > 0.0f)
		{
			// The clamp keeps the last step from overshooting below zero, which the volume ratio
			// would otherwise pass on.
			lightSource.Intensity -= Constants.Elapsed * speed;
			if (lightSource.Intensity < 0.0f)
			{
				lightSource.Intensity = 0.0f;
			}

			// Volume follows intensity in proportion; for example, with start intensity 2.0,
			// current 0.5 and startVolume 0.8, the volume is 0.2. If intensity starts at zero, the
			// loop body never runs.
			fireSound.volume = lightSource.Intensity / startIntensity * startVolume;

			yield return null;
		}

		lightSource.IsActive = false;
		// The light is switched off and its original intensity is put back, so the stored value
		// holds for the next time the light is turned on.
		lightSource.Intensity = lightIntensity;
		fireSound.Stop();
	}

	// IRoomObject interface
	public void CreateVisuals(Core.Point tilePosition, World.Interfaces.IRoom owningRoom)
	{
		Vector2 worldPosition = Position.ToWorldPosition(tilePosition);
		WorldPosition = worldPosition;

		Position2D.Set2DPosition(transform, worldPosition, Constants.DepthOrder.Trigger);

		spriteAnimation = Services.AnimationManager.CreateAnimation("FireBasin", gameObject.transform);

		particleSystemTransform = Services.ParticleSystemManager.CreateParticleSystem("FireBasin", transform);
		// The flames take their depth from the tile centre rather than the basin's origin.
		float flameDepth = Position2D.GetDepth(worldPosition + new Vector2(Constants.Tile.Width / 2.0f, Constants.Tile.Height / 2.0f));
		Position2D.SetDepth(particleSystemTransform, flameDepth);
		emitter = particleSystemTransform.GetComponent<UnityEngine.ParticleSystem>();
		// Stopped and cleared so no flames show until EnterTransitionBegin decides to light the
		// basin.
		emitter.Stop();
		emitter.Clear();

		lightSource = gameObject.GetComponent<LightSource>();
		lightSource.Create(tilePosition, owningRoom);
		lightSource.IsActive = false;
		lightIntensity = lightSource.Intensity;

		glowAnimation = gameObject.GetComponent<Animation>();

		// Started and stopped at once to get the live source instance that EnterTransitionBegin
		// plays later.
		fireSound = Services.AudioManager.Play(_fireSounds, transform.position, AudioManager.AudioLayer.World);
		fireSound.Stop();
		startVolume = fireSound.volume;
	}

	public void DestroyVisuals(World.Interfaces.IRoom owningRoom)
	{
		lightSource.Destroy();
		spriteAnimation.Destroy();
		Destroy(particleSystemTransform.gameObject);
		Destroy(fireSound.gameObject);
	}

	public void EnterTransitionBegin()
	{
		// Stays out when the group is already complete with no linked gates, unless the basin was
		// spawned by a boss.
		if (!SpawnedByBoss && (Trigger.IsGroupActivated && !Trigger.HaveLinkedGates))
		{
			spriteAnimation.Play("Extinguished");
		}
		else
		{
			// Fire is burning all stop.
			spriteAnimation.Play("Burning");
			emitter.Play();
			glowAnimation.Play();
			lightSource.IsActive = true;

			fireSound.Play();
		}
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// A playing emitter marks a basin that was lit on entry, and only such a basin can be hit.
		if (emitter.isPlaying)
		{
			_triggerCollider.Register();
			_triggerCollider.CollisionCallback += Collided;
		}

		if (!SpawnedByBoss)
		{
			Trigger.Group.TriggerObjects.Add(this);
		}
	}

	public void PreExitBegin()
	{
		if (!SpawnedByBoss)
		{
			Trigger.Group.TriggerObjects.Remove(this);
			Trigger.Deactivate();
		}
		
		// Unregistering and unhooking run even for an unlit basin that never registered.
		_triggerCollider.Unregister(); 
		_triggerCollider.CollisionCallback -= Collided;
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
		emitter.Stop();
		emitter.transform.parent = null;

		lightsOutCoroutine.Stop();
		lightsOutCoroutine = null;
	}
}
