using System;
using System.Collections;
using Core;
using Core.Collision;
using Coroutines;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

// A bomb on the floor. The fire sword (or a burning stick) lights it; after its fuse it explodes: its explosion
// collider, whose parent carries the Bomb, hurts what it meets for a frame. A Pancake may eat it: it is gone, and a
// lit one goes off inside the Pancake.
public class Bomb : PrefabListItem, IRoomObject
{
	[SerializeField] private RectCollider _bodyCollider;
	[SerializeField] private RectCollider _explosionCollider;
	[SerializeField] private AudioSource[] _fuseSounds;
	[SerializeField] private AudioSource[] _explosionSounds;

	private ICoroutineID fuseCoroutine;

	public event Action<Bomb> OnExplode;

	public override ObjectType Type { get { return ObjectType.Bomb; } }
	public Transform Transform { get { return transform; } }
	public SpriteAnimation Sprite { get; private set; }
	public bool SpawnedByBoss { get; set; }
	public bool IsTaggedAsEaten { get; set; }
	public bool IsDestroying { get; private set; }
	public bool IsLit { get { return fuseCoroutine != null; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Position2D.Set2DPositionAutoDepth(transform, tilePosition);
		Sprite = Services.AnimationManager.CreateAnimation("Bomb", transform);
		Sprite.Play("Idle");
		_bodyCollider.Tag = this;
		_explosionCollider.Tag = this;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		Sprite.Destroy();
	}

	public void Light()
	{
		if (IsLit || IsDestroying)
			return;

		Sprite.Play("Lit");
		Services.AudioManager.PlayOneShot(_fuseSounds, transform.position, AudioManager.AudioLayer.World);
		fuseCoroutine = Services.CoroutineManager.StartCoroutine(Fuse());
	}

	public void Eaten()
	{
		bool lit = IsLit;
		Remove();

		if (lit)
			Services.CoroutineManager.StartCoroutine(Explode());
	}

	public void BossDeactivate()
	{
		// What a boss's bomb does when the boss takes it away belongs to the issue "Puzzles: switches, blocks, bombs and trigger groups".
		throw new NotImplementedException();
	}

	private IEnumerator Fuse()
	{
		yield return Core.Utility.Coroutines.WaitForTime(Constants.Bomb.FuseTime);

		fuseCoroutine = null;
		Remove();
		yield return Explode();
	}

	private IEnumerator Explode()
	{
		Services.ParticleSystemManager.CreateParticleSystem("Explosion", transform);
		Services.AudioManager.PlayOneShot(_explosionSounds, transform.position, AudioManager.AudioLayer.World);
		if (OnExplode != null)
			OnExplode(this);

		_explosionCollider.Register();
		yield return null;
		_explosionCollider.Unregister();
	}

	private void Remove()
	{
		IsDestroying = true;
		Sprite.Visible = false;
		PreExitBegin();
	}

	private void Collided(RectCollider self, RectCollider other)
	{
		MeleeWeapon weapon = other.Tag as MeleeWeapon;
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
		if (IsDestroying)
			return;

		_bodyCollider.Register();
		_bodyCollider.CollisionCallback += Collided;
	}

	public void PreExitBegin()
	{
		fuseCoroutine.Stop();
		fuseCoroutine = null;
		_bodyCollider.Unregister();
		_bodyCollider.CollisionCallback -= Collided;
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
