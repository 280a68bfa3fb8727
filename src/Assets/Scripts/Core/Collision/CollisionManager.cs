using System;
using System.Collections.Generic;
using UnityEngine;

namespace Core.Collision
{
	// The World scene's holder of the registered colliders. Each frame, between the Ticks and the LateTicks of the
	// update loop (and not while the world's update layer is paused), it raises CollisionCallback(a, b) on every
	// collider a that overlaps a collider b whose tags a collides with. Boxes overlap when they share more than an
	// edge; a collider that is disabled or inactive takes no part.
	public class CollisionManager : MonoBehaviour
	{
		private static CollisionManager instance;

		private readonly List<RectCollider> colliders = new List<RectCollider>();

		private void Awake()
		{
			instance = this;
		}

		private void OnDestroy()
		{
			if (instance == (object)this)
				instance = null;
		}

		// Whether the collider would stand free at that position (its top-left corner): no collider whose tags
		// it collides with overlaps it there. The colliders that stop it are added to hits; with fireCallbacks
		// it gets a CollisionCallback for each, and each of them that collides with its tags gets one too.
		public static bool CanColliderBeHere(RectCollider collider, Vector2 position, bool fireCallbacks = false, List<RectCollider> hits = null)
		{
			CollisionManager manager = Find();
			Rectangle box = collider.GetHitBox(position);
			bool free = true;

			foreach (RectCollider other in manager.colliders.ToArray())
			{
				if (other == (object)collider || !other.Participates || (other.CollisionTags & collider.CollidesWithTags) == 0)
					continue;
				if (!Overlap(box, other.GetHitBox()))
					continue;

				free = false;
				if (hits != null)
					hits.Add(other);

				if (fireCallbacks)
				{
					collider.RaiseCollision(other);
					if ((collider.CollisionTags & other.CollidesWithTags) != 0)
						other.RaiseCollision(collider);
				}
			}

			return free;
		}

		// The same for the collider standing in the middle of that tile.
		public static bool CanColliderBeHere(RectCollider collider, Point tile)
		{
			Vector2 position = Utility.Position.ToWorldPosition(tile) + new Vector2((1f - collider.Width) / 2f, (1f - collider.Height) / 2f);
			return CanColliderBeHere(collider, position);
		}

		// Casts a beam from origin along vector (both in Unity space) and returns how far it gets: up to the first
		// collider with any of the tags, which gets a BeamedCallback, or the whole length of the vector.
		public float Beam(Vector3 origin, Vector2 vector, CollisionTags tags)
		{
			Vector2 start = Position2D.FromVector3(origin);
			Vector2 direction = new Vector2(vector.x, -vector.y);

			RectCollider stopper = null;
			float nearest = 1f;
			foreach (RectCollider other in colliders.ToArray())
			{
				if (!other.Participates || (other.CollisionTags & tags) == 0)
					continue;

				float entry;
				if (Enters(start, direction, other.GetHitBox(), out entry) && entry <= nearest)
				{
					nearest = entry;
					stopper = other;
				}
			}

			if (stopper != null)
				stopper.RaiseBeamed(direction);

			return nearest * vector.magnitude;
		}

		internal static CollisionManager Find()
		{
			if (instance == null)
				instance = FindObjectOfType(typeof(CollisionManager)) as CollisionManager;
			if (instance == null)
				throw new InvalidOperationException("There is no CollisionManager in the scene");
			return instance;
		}

		internal void Add(RectCollider collider)
		{
			colliders.Add(collider);
		}

		internal void Remove(RectCollider collider)
		{
			colliders.Remove(collider);
		}

		internal static void RaiseCollisionCallbacks()
		{
			if (instance != null && !UpdateManager.GetPause(UpdateLayer.World))
				instance.RaiseCallbacks();
		}

		private void RaiseCallbacks()
		{
			RectCollider[] all = colliders.ToArray();
			Rectangle[] boxes = new Rectangle[all.Length];
			for (int i = 0; i < all.Length; i++)
			{
				if (all[i].Participates)
					boxes[i] = all[i].GetHitBox();
			}

			for (int i = 0; i < all.Length; i++)
			{
				RectCollider self = all[i];
				if (self.CollidesWithTags == 0)
					continue;

				for (int j = 0; j < all.Length; j++)
				{
					RectCollider other = all[j];
					if (i == j || (other.CollisionTags & self.CollidesWithTags) == 0 || !Overlap(boxes[i], boxes[j]))
						continue;
					if (!self.Participates || !other.Participates)
						continue;

					try
					{
						self.RaiseCollision(other);
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		private static bool Overlap(Rectangle a, Rectangle b)
		{
			return a.Left < b.Right && b.Left < a.Right && a.Top < b.Bottom && b.Top < a.Bottom;
		}

		// Where along start + t * direction (t from 0 to 1) the line first meets the box.
		private static bool Enters(Vector2 start, Vector2 direction, Rectangle box, out float entry)
		{
			float near = 0f;
			float far = 1f;
			if (!Slab(start.x, direction.x, box.Left, box.Right, ref near, ref far) ||
				!Slab(start.y, direction.y, box.Top, box.Bottom, ref near, ref far))
			{
				entry = 0f;
				return false;
			}

			entry = near;
			return true;
		}

		private static bool Slab(float start, float direction, float min, float max, ref float near, ref float far)
		{
			if (direction == 0f)
				return start >= min && start <= max;

			float t1 = (min - start) / direction;
			float t2 = (max - start) / direction;
			near = Math.Max(near, Math.Min(t1, t2));
			far = Math.Min(far, Math.Max(t1, t2));
			return near <= far;
		}
	}
}
