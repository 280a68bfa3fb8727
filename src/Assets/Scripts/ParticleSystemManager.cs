/*
 * Clones a particle-effect prefab by name: the first call maps the serialized prefabs by their
 * object names, then each call copies the named one under the given parent.
 */
using System.Collections.Generic;
using UnityEngine;

// Makes the game's particle effects from their prefabs, found by name.
public class ParticleSystemManager : MonoBehaviour
{
	[SerializeField]
	private GameObject[] _particleSystems;

	private Dictionary<string, GameObject> prefabs;

	public Transform CreateParticleSystem(string name, Transform parent = null)
	{
		// A repeated prefab name makes Add throw here.
		if (prefabs == null)
		{
			prefabs = new Dictionary<string, GameObject>();
			foreach (GameObject prefab in _particleSystems)
				prefabs.Add(prefab.name, prefab);
		}

		GameObject particlePrefab;
		// An unknown name throws rather than returning null.
		if (!prefabs.TryGetValue(name, out particlePrefab))
			throw new System.ArgumentException(string.Format("No particle system with name {0}", name), "name");

		GameObject instance = Instantiate(particlePrefab);
		instance.name = name;

		Transform particleTransform = instance.transform;
		particleTransform.parent = parent;
		// Set after parenting, so the prefab's offset is relative to parent, or to the world when
		// parent is null.
		particleTransform.localPosition = particlePrefab.transform.localPosition;
		return particleTransform;
	}
}
