using UnityEngine;

namespace Core.Collision
{
	// Holds the wall colliders a room builds from its col_room files: they take part in collisions while the
	// container is enabled, and each tile they cover shades the room's light map (a block transform per tile).
	public class WallContainer : MonoBehaviour
	{
		private void Awake()
		{
			LightMap lightMap = GetComponentInParent<Room>().LightMap;
			foreach (RectCollider wall in GetComponentsInChildren<RectCollider>(true))
			{
				if (wall.CollisionTags != CollisionTags.Wall)
					continue;

				for (int x = 0; x < wall.Width; x++)
				{
					for (int y = 0; y < wall.Height; y++)
					{
						Transform block = new GameObject("Light Block").transform;
						block.parent = transform;
						block.localPosition = wall.transform.localPosition + new Vector3(x, -y, 0f);
						lightMap.Register(block);
					}
				}
			}
		}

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
