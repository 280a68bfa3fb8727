/*
 * Serializable bundle of per-character stats: health, knock and invincibility behaviour, movement
 * speed, and sprite feet, shadow and glide offsets. Each value lives in a private [SerializeField]
 * field so Unity can store and edit it. A public property reads and writes that same field. Enemy
 * extends the class, and Constants builds shared instances through object initializers that
 * override only the defaults they list.
 */
using System;
using UnityEngine;

namespace Core.ConstantTypes
{
	[Serializable]
	public class Character
	{
		/// <summary>
		/// Field initializers run before any derived constructor, so Enemy and its subclasses start
		/// from these values and then overwrite some of them.
		/// </summary>
		[SerializeField] private int _startingHealth = 1;
		[SerializeField] private bool _isKnockable = true;
		[SerializeField] private bool _isInvincible;
		[SerializeField] private bool _canGlide;
		[SerializeField] private bool _shouldDieOverSpikes;
		[SerializeField] private float _moveSpeed = 2f;
		[SerializeField] private float _knockTime = 0.2f;
		[SerializeField] private float _invincibleTime = 0.5f;
		[SerializeField] private Vector2 _feetOffset = new Vector2(0.5f, 0.5f);
		[SerializeField] private Vector2 _shadowOffset = new Vector2(0.5f, -0.5f);
		[SerializeField] private Vector3 _shadowScale = new Vector3(0.75f, 0.5f, 1f);
		/// <summary>
		/// All four glide offsets default to 0.3, and no entry in Constants changes them.
		/// </summary>
		[SerializeField] private float _glideOffsetTop = 0.3f;
		[SerializeField] private float _glideOffsetBottom = 0.3f;
		[SerializeField] private float _glideOffsetLeft = 0.3f;
		[SerializeField] private float _glideOffsetRight = 0.3f;

		/// <summary>
		/// Setters pass values straight through with no checks, so zero or negative health and
		/// speeds are accepted as given.
		/// </summary>
		public int StartingHealth { get { return _startingHealth; } set { _startingHealth = value; } }
		public bool IsKnockable { get { return _isKnockable; } set { _isKnockable = value; } }
		public bool IsInvincible { get { return _isInvincible; } set { _isInvincible = value; } }
		public bool CanGlide { get { return _canGlide; } set { _canGlide = value; } }
		public bool ShouldDieOverSpikes { get { return _shouldDieOverSpikes; } set { _shouldDieOverSpikes = value; } }
		public float MoveSpeed { get { return _moveSpeed; } set { _moveSpeed = value; } }
		public float KnockTime { get { return _knockTime; } set { _knockTime = value; } }
		public float InvincibleTime { get { return _invincibleTime; } set { _invincibleTime = value; } }
		public Vector2 FeetOffset { get { return _feetOffset; } set { _feetOffset = value; } }
		public Vector2 ShadowOffset { get { return _shadowOffset; } set { _shadowOffset = value; } }
		public Vector3 ShadowScale { get { return _shadowScale; } set { _shadowScale = value; } }
		public float GlideOffsetTop { get { return _glideOffsetTop; } set { _glideOffsetTop = value; } }
		public float GlideOffsetBottom { get { return _glideOffsetBottom; } set { _glideOffsetBottom = value; } }
		public float GlideOffsetLeft { get { return _glideOffsetLeft; } set { _glideOffsetLeft = value; } }
		public float GlideOffsetRight { get { return _glideOffsetRight; } set { _glideOffsetRight = value; } }
	}
}
