/*
 * Enemy data with two serialized floats, wake-up distance 4 and turn speed 3. Its constructor runs
 * after Enemy() and overrides eight values, for example raising heart drops from 25 to 100 and
 * setting knockability off.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes.Enemies
{
	[Serializable]
	public class Cactus : Enemy
	{
		[SerializeField] private float _wakeUpDistance = 4f;
		[SerializeField] private float _turnSpeed = 3f;

		public Cactus()
		{
			StartingHealth = 6;
			MoveSpeed = 1.5f;
			IsKnockable = false;
			Damage = 1;
			KnockBackForce = 1.5f;
			MinWalkTime = 1.5f;
			MaxWalkTime = 2.5f;
			PercentageOfHeartDrops = 100f;
		}

		public float WakeUpDistance { get { return _wakeUpDistance; } set { _wakeUpDistance = value; } }
		public float TurnSpeed { get { return _turnSpeed; } set { _turnSpeed = value; } }
	}
}
