using System;
using UnityEngine;

namespace Core.Collision
{
	// A box collider in game space: Position is its top-left corner (the transform's position), Width and Height
	// in tiles. Registered with the CollisionManager it stops what collides with its tags, and its
	// CollisionCallback(self, other) is raised on every frame it overlaps a collider whose tags it collides with.
	public class RectCollider : MonoBehaviour
	{
		[SerializeField] private float _width = 1f;
		[SerializeField] private float _height = 1f;
		[SerializeField] private CollisionTags _collisionTags;
		[SerializeField] private CollisionTags _collidesWithTags;
		[SerializeField] private bool _canGlideAround = true;

		private CollisionManager manager;

		public event Action<RectCollider, RectCollider> CollisionCallback;
		public event Action<Vector2> BeamedCallback;

		public float Width
		{
			get { return _width; }
			set { _width = value; }
		}

		public float Height
		{
			get { return _height; }
			set { _height = value; }
		}

		// What this collider is.
		public CollisionTags CollisionTags
		{
			get { return _collisionTags; }
			set { _collisionTags = value; }
		}

		// What this collider is stopped by and reacts to.
		public CollisionTags CollidesWithTags
		{
			get { return _collidesWithTags; }
			set { _collidesWithTags = value; }
		}

		// Whether a character may glide round its corners.
		public bool CanGlideAround
		{
			get { return _canGlideAround; }
		}

		// The object this collider belongs to, for the callbacks of others.
		public object Tag { get; set; }

		public Vector2 Position
		{
			get { return Position2D.FromVector3(transform.position); }
			set { transform.position = Position2D.ToVector3(value, transform.position.z); }
		}

		public Vector2 Center { get { return Position + new Vector2(Width / 2f, Height / 2f); } }
		public Vector2 TopLeft { get { return Position; } }
		public Vector2 TopRight { get { return Position + new Vector2(Width, 0f); } }
		public Vector2 BottomLeft { get { return Position + new Vector2(0f, Height); } }
		public Vector2 BottomRight { get { return Position + new Vector2(Width, Height); } }
		public Vector2 CenterBottom { get { return Position + new Vector2(Width / 2f, Height); } }

		// The center in Unity space, at the collider's depth.
		public Vector3 UnityCenter
		{
			get { return Position2D.ToVector3(Center, transform.position.z); }
		}

		// Taking part in collisions: registered, enabled and active.
		internal bool Participates
		{
			get { return manager != null && this && enabled && gameObject.activeInHierarchy; }
		}

		public Rectangle GetHitBox()
		{
			return GetHitBox(Position);
		}

		internal Rectangle GetHitBox(Vector2 position)
		{
			return new Rectangle(position.x, position.y, Width, Height);
		}

		public void ChangeTags(CollisionTags collisionTags, CollisionTags collidesWithTags)
		{
			CollisionTags = collisionTags;
			CollidesWithTags = collidesWithTags;
		}

		public void Register()
		{
			if (manager == null)
			{
				manager = CollisionManager.Find();
				manager.Add(this);
			}
		}

		public void Unregister()
		{
			if (manager != null)
			{
				manager.Remove(this);
				manager = null;
			}
		}

		internal void RaiseCollision(RectCollider other)
		{
			if (CollisionCallback != null)
				CollisionCallback(this, other);
		}

		internal void RaiseBeamed(Vector2 vector)
		{
			if (BeamedCallback != null)
				BeamedCallback(vector);
		}

		private void OnDestroy()
		{
			Unregister();
		}
	}
}
