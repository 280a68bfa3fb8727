using System.Collections;
using Coroutines;
using Core;
using Core.Collision;
using UnityEngine;
using World;
using World.Interfaces;

// The fish boss. It stands in its room and throws dumbbells at Ittle that bounce inside the room's walls, and keeps a
// bell homing in on her while it lives. Weapons glance off it; only its own dumbbells, sent back by them, hurt it.
public class Fishbunjin : Enemy, IBoss, IBlockableEnemy
{
	[SerializeField]
	private FishbunjinDumbbell _dumbbellPrefab;
	[SerializeField]
	private FishbunjinDumbbell _bellPrefab;

	private SpriteAnimation sprite;
	private ICoroutineID throwCoroutine;
	private FishbunjinDumbbell bell;
	private Bounds bounds;

	public override ObjectType Type { get { return ObjectType.Fishbunjin; } }

	public Vector2 CameraPosition { get { return Character.Collider.Center; } }
	public bool IntroCutsceneDone { get { return true; } }
	public bool DeathAnimationIsRunning { get { return false; } }
	public bool CanBlock { get { return true; } }

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);
		sprite = Services.AnimationManager.CreateAnimation("Fishbunjin", transform);
		Set(Constants.Fishbunjin, sprite.GameObject);
		Enemy.CurrentBoss = this;
	}

	public override void Initialize()
	{
		base.Initialize();
		sprite.Play("Idle");
	}

	public override void Cleanup()
	{
		base.Cleanup();
		sprite.Destroy();
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();

		// Where a dumbbell's corner may go: the room's floor inside its walls.
		Room room = (Room)Services.World.ActiveRoom;
		Vector2 min = Position2D.FromVector3(room.Transform.position) + Vector2.one;
		Vector2 max = min + new Vector2(room.Width - 2f - _dumbbellPrefab.Collider.Width, room.Height - 2f - _dumbbellPrefab.Collider.Height);
		bounds = new Bounds((min + max) / 2f, max - min);

		throwCoroutine = Services.CoroutineManager.StartCoroutine(Throwing());
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();
		throwCoroutine.Stop();
		throwCoroutine = null;
	}

	public override void Stop()
	{
		base.Stop();
		throwCoroutine.Stop();
		throwCoroutine = null;
	}

	// Every two seconds it throws a dumbbell at Ittle, and a new bell when it has none.
	private IEnumerator Throwing()
	{
		while (true)
		{
			yield return Core.Utility.Coroutines.WaitForTime(2f);
			if (bell == null)
				bell = Throw(_bellPrefab);
			Throw(_dumbbellPrefab);
		}
	}

	private FishbunjinDumbbell Throw(FishbunjinDumbbell prefab)
	{
		FishbunjinDumbbell dumbbell = Instantiate(prefab);
		dumbbell.SetBounds(bounds);
		dumbbell.Fire(Services.Player.Character.Center - Character.Collider.Center, Character.Collider.Center);
		return dumbbell;
	}

	public void Block()
	{
		Destroy(Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform).gameObject, 0.3f);
	}

	// A dumbbell sent back (it then collides with bosses) hurts it and is gone.
	protected override void OnBodyCollision(RectCollider self, RectCollider other)
	{
		FishbunjinDumbbell dumbbell = other.Tag as FishbunjinDumbbell;
		if (dumbbell != null && (other.CollidesWithTags & CollisionTags.Boss) != 0)
		{
			if (dumbbell == bell)
				bell = null;
			dumbbell.KillBell();
			Character.TakeDamage(1, Vector2.zero, DamageType.Misc);
		}
	}

	protected override void OnDeath()
	{
		Enemy.CurrentBoss = null;
		if (bell != null)
			bell.KillBell();
		sprite.Play("Death");
		base.OnDeath();
	}

	public void OnDeathCameraArrived()
	{
	}

	public void OnDeathCameraMovementDone()
	{
	}
}
