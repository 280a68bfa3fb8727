/*
 * Bit flags. Two colliders pair when one's CollisionTags shares a bit with the other's
 * CollidesWithTags. The enum is a long, so tags past bit 31 fit, such as Staff at 1L << 32.
 */
using System;

namespace Core.Collision
{
	// What a collider is (RectCollider.CollisionTags) and what it reacts to (RectCollider.CollidesWithTags).
	// Every tag is a bit of its own.
	[Flags]
	public enum CollisionTags : long
	{
		None = 0,
		/// <summary>
		/// NullTag is another name for None, so both mean no tags.
		/// </summary>
		NullTag = None,

		Wall = 1L << 0,
		Spikes = 1L << 1,
		Sand = 1L << 2,
		Pit = 1L << 3,
		Ground = 1L << 4,
		Ice = 1L << 5,
		Snow = 1L << 6,
		Landscape = 1L << 7,
		Behind = 1L << 8,
		Obstacle = 1L << 9,
		Solid = 1L << 10,
		HookshotSolid = 1L << 11,
		Block = 1L << 12,
		BlockReserver = 1L << 13,
		Pushable = 1L << 14,
		Plate = 1L << 15,
		Bush = 1L << 16,
		Crystal = 1L << 17,
		Bomb = 1L << 18,
		Hazard = 1L << 19,
		Character = 1L << 20,
		Player = 1L << 21,
		Enemy = 1L << 22,
		MovingEnemy = 1L << 23,
		Boss = 1L << 24,
		PetSpawned = 1L << 25,
		Weapon = 1L << 26,
		PlayerWeapon = 1L << 27,
		EnemyWeapon = 1L << 28,
		BladedWeapon = 1L << 29,
		Sword = 1L << 30,
		SwordSpin = 1L << 31,
		Staff = 1L << 32,
		Thrown = 1L << 33,
		Freeze = 1L << 34,
		FreezeKill = 1L << 35,
		TeleportTarget = 1L << 36,
		TeleportInflated = 1L << 37,
	}
}
