/*
 * The hit box is registered from BeginUsing until the swing ends, either when the use wait (the
 * current animation's length) finishes in UsingFinalizer or when the use is aborted. EndSwing is
 * guarded by isSwinging, so either path, or a new swing, can call it safely.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using Coroutines;
using UnityEngine;

// A weapon swung in front of Ittle: its hit box is live while the use animation plays and hurts each enemy it meets once;
// an enemy that can block (IBlockableEnemy) blocks it instead.
public abstract class MeleeWeapon : Weapon
{
	[SerializeField]
	private RectCollider _hitBox;

	/// <summary>
	/// Characters already struck this swing; cleared on each BeginUsing.
	/// </summary>
	private readonly List<Character> hitCharacters = new List<Character>();
	private bool isSwinging;

	protected abstract DamageType DamageType { get; }
	protected abstract float KnockBackForce { get; }
	protected abstract float Reach { get; }
	protected abstract CollisionTags HitTags { get; }

	public RectCollider HitBox { get { return _hitBox; } }

	protected virtual void Awake()
	{
		_hitBox.Tag = this;
		_hitBox.ChangeTags(HitTags, CollisionTags.Enemy | CollisionTags.Boss);
	}

	protected override void BeginUsing(Direction toolDirection)
	{
		base.BeginUsing(toolDirection);

		// Closes a swing still running so Hit is never subscribed twice.
		EndSwing();
		hitCharacters.Clear();
		// Centred Reach units from the player along the direction; for example, Reach 1 facing
		// right from (5,3) gives (6,3). Position is then the corner half the size below and left
		// of that centre.
		Vector2 center = Services.Player.Character.Center + toolDirection.GetVectorFromDirection() * Reach;
		_hitBox.Position = center - new Vector2(_hitBox.Width / 2f, _hitBox.Height / 2f);
		_hitBox.CollisionCallback += Hit;
		_hitBox.Register();
		isSwinging = true;
	}

	protected override IEnumerator GetUsingCoroutine(Direction toolDirection)
	{
		return Core.Utility.Coroutines.WaitForTime(Animator.GetCurrentAnimationSettings().Length, UpdateLayer.Player);
	}

	protected override void UsingFinalizer(ICoroutineID id)
	{
		EndSwing();
	}

	protected override void Aborted()
	{
		EndSwing();
	}

	private void EndSwing()
	{
		if (!isSwinging)
			return;

		isSwinging = false;
		_hitBox.Unregister();
		_hitBox.CollisionCallback -= Hit;
	}

	private void Hit(RectCollider self, RectCollider other)
	{
		Character target = other.Tag as Character;
		if (target == null || target == Services.Player.Character || hitCharacters.Contains(target))
			return;
		if ((other.CollisionTags & (CollisionTags.Enemy | CollisionTags.Boss)) == 0)
			return;

		// Recorded before the block check, so a blocking enemy blocks only once per swing.
		hitCharacters.Add(target);
		IBlockableEnemy blockable = target.Owner as IBlockableEnemy;
		if (blockable != null && blockable.CanBlock)
		{
			blockable.Block();
			return;
		}

		// Points from the player's centre to the target's, scaled to KnockBackForce; equal centres
		// give a zero vector.
		Vector2 knock = (target.Center - Services.Player.Character.Center).normalized * KnockBackForce;
		target.TakeDamage(Damage, knock, DamageType);
	}
}
