/*
 * A bomb moves through Light, Fuse, Vanish and Explode, and Eaten skips the fuse. The body
 * collider is registered only from EnterTransitionEnd until Deactivate, which PreExitBegin,
 * BossDeactivate and Vanish call. A non-null fuseCoroutine marks a lit bomb. IsDestroying keeps a
 * bomb that has vanished from being lit or made active again.
 */
using System;
using System.Collections;
using Core;
using Core.Collision;
using Coroutines;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

// A bomb of a room or of a boss: fire lights it, and after its fuse it explodes, shaking the world camera. The explosion
// collider (a child of the bomb) hurts what it covers for a frame, and the room opens the bomb doors and blows the bomb
// blocks it reaches. A Pancake may eat it: it is gone, and a lit one goes off inside the Pancake.
public class Bomb : PrefabListItem, IRoomObject
{
	[SerializeField] private RectCollider _bodyCollider = null;
	[SerializeField] private RectCollider _explosionCollider = null;
	[SerializeField] private AudioSource[] _fuseSounds = null;
	[SerializeField] private AudioSource[] _explosionSounds = null;

	private Vector2 worldPosition;
	private ICoroutineID fuseCoroutine;
	/// <summary>
	/// Set while the body collider is registered and Collided is subscribed, so neither is done
	/// twice.
	/// </summary>
	private bool isActive;

	public event Action<Bomb> OnExplode;

	public override ObjectType Type { get { return ObjectType.Bomb; } }
	public Transform Transform { get { return transform; } }
	public SpriteAnimation Sprite { get; private set; }
	public bool SpawnedByBoss { get; set; }
	public bool IsTaggedAsEaten { get; set; }
	public bool IsDestroying { get; private set; }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		worldPosition = Core.Utility.Position.ToWorldPosition(tilePosition);
		Position2D.Set2DPositionAutoDepth(transform, worldPosition);

		Sprite = Services.AnimationManager.CreateAnimation("Bomb", transform);
		Sprite.PlayLoop("Idle");
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		Sprite.Destroy();
	}

	public void Light()
	{
		// A bomb that is already lit or has vanished ignores more fire, so the fuse starts only
		// once.
		if (fuseCoroutine != null || IsDestroying)
			return;

		Sprite.PlayLoop("Lit");
		Services.AudioManager.PlayOneShot(_fuseSounds, transform.position, AudioManager.AudioLayer.World);
		fuseCoroutine = Services.CoroutineManager.StartCoroutine(Fuse());
	}

	public void Eaten()
	{
		// Read before Vanish, because Vanish clears fuseCoroutine.
		bool lit = fuseCoroutine != null;
		Vanish();

		// A lit bomb still explodes at once where it was; an unlit boss bomb is destroyed; an
		// unlit room bomb just stays hidden.
		if (lit)
			Services.CoroutineManager.StartCoroutine(Explode());
		else if (SpawnedByBoss)
			Destroy(gameObject);
	}

	public void BossDeactivate()
	{
		Deactivate();
	}

	private IEnumerator Fuse()
	{
		yield return Core.Utility.Coroutines.WaitForTime(Constants.Bomb.FuseTime);

		// Cleared first, so the Deactivate inside Vanish does not stop this running coroutine
		// before Explode.
		fuseCoroutine = null;
		Vanish();
		yield return Explode();
	}

	private IEnumerator Explode()
	{
		Transform explosion = Services.ParticleSystemManager.CreateParticleSystem("Explosion", transform);
		explosion.localPosition = new Vector3(0.5f, -0.5f, 0f);
		Services.AudioManager.PlayOneShot(_explosionSounds, transform.position, AudioManager.AudioLayer.World);
		Services.CameraEffects.Impact(Constants.Bomb.ExplosionShakeStrength, Constants.Bomb.ExplosionShakeNegation);

		((Room)Services.World.ActiveRoom).CheckBombables(worldPosition);

		// Registered for one frame only. In that frame's collision pass, colliders that react to
		// its tags get it, with this bomb as Tag.
		_explosionCollider.Tag = this;
		_explosionCollider.Register();
		yield return null;
		_explosionCollider.Unregister();

		if (OnExplode != null)
			OnExplode(this);

		// Boss bombs are destroyed 2 seconds later, together with the explosion effect, which is
		// their child.
		if (SpawnedByBoss)
			Destroy(gameObject, 2f);
	}

	private void Vanish()
	{
		Deactivate();
		IsDestroying = true;
		Sprite.Visible = false;
	}

	private void Deactivate()
	{
		fuseCoroutine.Stop();
		fuseCoroutine = null;

		if (isActive)
		{
			isActive = false;
			_bodyCollider.Unregister();
			_bodyCollider.CollisionCallback -= Collided;
		}
	}

	private void Collided(RectCollider self, RectCollider other)
	{
		MeleeWeapon weapon = other.Tag as MeleeWeapon;
		// Only a burning melee weapon lights the bomb.
		if (weapon != null && weapon.IsBurning)
			Light();
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// A bomb that has vanished stays out of collisions when its room is entered again.
		if (isActive || IsDestroying)
			return;

		isActive = true;
		_bodyCollider.Tag = this;
		_bodyCollider.CollisionCallback += Collided;
		_bodyCollider.Register();
	}

	public void PreExitBegin()
	{
		Deactivate();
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
}
