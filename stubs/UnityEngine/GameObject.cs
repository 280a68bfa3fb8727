// Stand-in for UnityEngine.GameObject (Unity engine): an object of the scene (or a prefab asset) holding components and children.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly bool isAsset;
		internal bool keptOnLoad;
		internal bool wakeDeferred;

		private readonly Transform _transform;
		private bool _activeSelf = true;

		public GameObject(string name)
		{
			this.name = name;
			isAsset = EngineHost.BuildingPrefab;
			_transform = new Transform();
			Attach(_transform);
			EngineHost.Register(this);
		}

		public Transform transform
		{
			get { return _transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		/// <summary>
		/// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for
		/// others.
		/// </summary>
		public int layer { get; set; }

		/// <summary>
		/// Any string is taken as a tag in this stub, whereas Unity throws when the tag is not
		/// defined in the project's tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";

		public bool CompareTag(string tag)
		{
			return this.tag == tag;
		}

		public bool activeSelf
		{
			get { return _activeSelf; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = _transform.parent;
				return _activeSelf && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public bool active
		{
			get { return activeInHierarchy; }
			set { SetActive(value); }
		}

		public void SetActive(bool value)
		{
			if (_activeSelf == value)
			{
				return;
			}
			List<GameObject> tree = EngineHost.Subtree(this);
			bool[] before = EngineHost.ActiveStates(tree);
			_activeSelf = value;
			EngineHost.ActivityChanged(tree, before);
		}

		public void SetActiveRecursively(bool state)
		{
			List<GameObject> tree = EngineHost.Subtree(this);
			bool[] before = EngineHost.ActiveStates(tree);
			foreach (GameObject go in tree)
			{
				go._activeSelf = state;
			}
			EngineHost.ActivityChanged(tree, before);
		}

		internal void SetActiveSilently(bool value)
		{
			_activeSelf = value;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent require in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new[] { require.m_Type0, require.m_Type1 })
				{
					if (required != null && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component component = (Component)Activator.CreateInstance(componentType, true);
			Attach(component);
			EngineHost.Added(component);
			return component;
		}

		internal void Attach(Component component)
		{
			component.owner = this;
			components.Add(component);
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T && c)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
			{
				if (type.IsInstanceOfType(c) && c)
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
			{
				if (c is T && c)
				{
					found.Add((T)(object)c);
				}
			}
			return found.ToArray();
		}

		public T GetComponentInChildren<T>()
		{
			foreach (GameObject go in EngineHost.Subtree(this))
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				T found = go.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			foreach (GameObject go in EngineHost.Subtree(this))
			{
				if (includeInactive || go.activeInHierarchy)
				{
					found.AddRange(go.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = _transform; t != null; t = t.parent)
			{
				if (!t.gameObject.activeInHierarchy)
				{
					continue;
				}
				T found = t.gameObject.GetComponent<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}

		// The game only sends messages that need no receiver.
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			Component[] receivers = activeInHierarchy ? components.ToArray() : new Component[0];
			foreach (Component c in receivers)
			{
				if (!(c is MonoBehaviour) || !c)
				{
					continue;
				}
				MethodInfo method = Messages.Find(c.GetType(), methodName, value);
				if (method != null)
				{
					Messages.Invoke(c, method, method.GetParameters().Length == 0 ? null : new[] { value });
				}
			}
		}

		/// <summary>
		/// The name is matched whole here, while Unity treats a name containing '/' as a path
		/// through the hierarchy.
		/// </summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (go.name == name && go.activeInHierarchy)
				{
					return go;
				}
			}
			return null;
		}

		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> found = new List<GameObject>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (go.tag == tag && go.activeInHierarchy)
				{
					found.Add(go);
				}
			}
			return found.ToArray();
		}
	}
}
