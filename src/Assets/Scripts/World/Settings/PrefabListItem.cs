/*
 * Base component that lets a prefab report its ObjectType for lookup.
 */
using UnityEngine;

namespace World.Settings
{
	public abstract class PrefabListItem : MonoBehaviour
	{
		public abstract ObjectType Type { get; }
	}
}
