/*
 * Holds the world data asset and prefab list set in the inspector; GetPrefab returns the first
 * non-null prefab whose Type matches, or null.
 */
using UnityEngine;

namespace World.Settings
{
	public class WorldFactorySettings : MonoBehaviour
	{
		[SerializeField] private TextAsset _worldData;
		[SerializeField] private PrefabListItem[] _prefabs;

		public TextAsset WorldData { get { return _worldData; } }

		public PrefabListItem GetPrefab(ObjectType type)
		{
			foreach (PrefabListItem prefab in _prefabs)
			{
				if (prefab != null && prefab.Type == type)
					return prefab;
			}
			return null;
		}
	}
}
