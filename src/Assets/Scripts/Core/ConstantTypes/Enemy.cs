/*
 * Adds combat, drop, freeze, death and fly-away settings to Character, again as serialized private
 * fields behind plain get/set properties. Construction runs Character's field initializers, then
 * these, then Enemy(), and finally any subclass constructor or object initializer. Each step can
 * overwrite the earlier values, and Constants relies on that order for its enemy table.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes
{
	[Serializable]
	public class Enemy : Character
	{
		[SerializeField] private int _damage = 1;
		[SerializeField] private float _knockBackForce = 1f;
		/// <summary>
		/// Every shown setting keeps MinWalkTime at or below MaxWalkTime: 1 and 2 here, 1.5 and 2.5
		/// in Cactus, and 1 and 3 in Constants.PetalSlug.
		/// </summary>
		[SerializeField] private float _minWalkTime = 1f;
		[SerializeField] private float _maxWalkTime = 2f;
		[SerializeField] private float _spawnDelay = 0.5f;
		/// <summary>
		/// Defaults to 25. Cactus raises it to 100, while TheRuby, DeerJenny, MechaItan and several
		/// other Constants entries set it to 0.
		/// </summary>
		[SerializeField] private float _percentageOfHeartDrops = 25f;
		[SerializeField] private bool _canFreeze = true;
		[SerializeField] private float _freezeTime = 3f;
		[SerializeField] private float _freezeShakeStartAtFraction = 0.7f;
		/// <summary>
		/// Together with the max below, this forms a shake range of 0.02 to 0.08.
		/// </summary>
		[SerializeField] private float _freezeShakeMinMagnitude = 0.02f;
		[SerializeField] private float _freezeShakeMaxMagnitude = 0.08f;
		/// <summary>
		/// The freeze, death-effect and melt offsets default to the same (0.5, 0.5) or (0.5, -0.5)
		/// pairs as Character's feet and shadow offsets.
		/// </summary>
		[SerializeField] private Vector2 _freezeParticleOffset = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 _deathEffectOffset = new Vector2(0.5f, -0.5f);
		[SerializeField] private float _dieParticleDelay = 0.3f;
		[SerializeField] private float _deathDelay = 0.5f;
		[SerializeField] private float _flyTime = 1f;
		[SerializeField] private float _flyDistance = 10f;
		[SerializeField] private Vector2 _meltOffset = new Vector2(0.5f, 0.5f);
		[SerializeField] private float _deathShakeStrength = 0.2f;
		[SerializeField] private float _deathShakeNegation = 1f;

		/// <summary>
		/// This is the only change from Character: enemies default to dying over spikes. A subclass
		/// or initializer can still set it back to false.
		/// </summary>
		public Enemy()
		{
			ShouldDieOverSpikes = true;
		}

		public int Damage { get { return _damage; } set { _damage = value; } }
		public float KnockBackForce { get { return _knockBackForce; } set { _knockBackForce = value; } }
		public float MinWalkTime { get { return _minWalkTime; } set { _minWalkTime = value; } }
		public float MaxWalkTime { get { return _maxWalkTime; } set { _maxWalkTime = value; } }
		public float SpawnDelay { get { return _spawnDelay; } set { _spawnDelay = value; } }
		public float PercentageOfHeartDrops { get { return _percentageOfHeartDrops; } set { _percentageOfHeartDrops = value; } }
		public bool CanFreeze { get { return _canFreeze; } set { _canFreeze = value; } }
		public float FreezeTime { get { return _freezeTime; } set { _freezeTime = value; } }
		public float FreezeShakeStartAtFraction { get { return _freezeShakeStartAtFraction; } set { _freezeShakeStartAtFraction = value; } }
		public float FreezeShakeMinMagnitude { get { return _freezeShakeMinMagnitude; } set { _freezeShakeMinMagnitude = value; } }
		public float FreezeShakeMaxMagnitude { get { return _freezeShakeMaxMagnitude; } set { _freezeShakeMaxMagnitude = value; } }
		public Vector2 FreezeParticleOffset { get { return _freezeParticleOffset; } set { _freezeParticleOffset = value; } }
		public Vector2 DeathEffectOffset { get { return _deathEffectOffset; } set { _deathEffectOffset = value; } }
		public float DieParticleDelay { get { return _dieParticleDelay; } set { _dieParticleDelay = value; } }
		public float DeathDelay { get { return _deathDelay; } set { _deathDelay = value; } }
		public float FlyTime { get { return _flyTime; } set { _flyTime = value; } }
		public float FlyDistance { get { return _flyDistance; } set { _flyDistance = value; } }
		public Vector2 MeltOffset { get { return _meltOffset; } set { _meltOffset = value; } }
		public float DeathShakeStrength { get { return _deathShakeStrength; } set { _deathShakeStrength = value; } }
		public float DeathShakeNegation { get { return _deathShakeNegation; } set { _deathShakeNegation = value; } }
	}
}
