using UnityEngine;

namespace Core.Utility
{
	public static class Components
	{
		// Logs an error when the scene holds more than one object of the instance's type.
		public static void ShowErrorOnMultipleInstances<T>(T instance) where T : Component
		{
			Object[] instances = Object.FindObjectsOfType(typeof(T));
			if (instances.Length > 1)
				Debug.LogError("There are " + instances.Length + " instances of " + typeof(T).Name + " (" + instance.name + "); there must be one.");
		}

		// A new GameObject of that name under the parent, holding a new T.
		public static T CreateComponent<T>(string name, Transform parent) where T : Component
		{
			GameObject go = new GameObject(name);
			go.transform.parent = parent;
			return go.AddComponent<T>();
		}
	}
}
