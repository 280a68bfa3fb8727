using UnityEngine;

namespace Core.Collision
{
	// Holds the wall colliders a room builds from its col_room files: they take part in collisions while the
	// container is enabled.
	public class WallContainer : MonoBehaviour
	{
		private void OnEnable()
		{
			foreach (RectCollider wall in GetComponentsInChildren<RectCollider>(true))
				wall.Register();
		}

		private void OnDisable()
		{
			foreach (RectCollider wall in GetComponentsInChildren<RectCollider>(true))
				wall.Unregister();
		}
	}
}
