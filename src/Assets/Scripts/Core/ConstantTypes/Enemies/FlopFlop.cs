/*
 * Enemy data whose constructor, run after Enemy(), sets health 2 and speed 3, plus a serialized
 * MoveTowardsPlayerChance defaulting to 0.5.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes.Enemies
{
	[Serializable]
	public class FlopFlop : Enemy
	{
		[SerializeField] private float _moveTowardsPlayerChance = 0.5f;

		public FlopFlop()
		{
			StartingHealth = 2;
			MoveSpeed = 3f;
		}

		public float MoveTowardsPlayerChance { get { return _moveTowardsPlayerChance; } set { _moveTowardsPlayerChance = value; } }
	}
}
