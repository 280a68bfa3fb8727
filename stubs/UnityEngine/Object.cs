// Stand-in for UnityEngine.Object (Unity engine): base of every engine object: name, Destroy, Instantiate, finding, "== null" once destroyed.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public class Object
	{
		private static int _nextInstanceID;
		private static readonly ConditionalWeakTable<Object, object> _all = new ConditionalWeakTable<Object, object>();

		private string _name = "";
		private readonly int _instanceID;

		internal bool isDestroyed;
		internal bool destroyPending;

		public Object()
		{
			_instanceID = ++_nextInstanceID;
			_all.Add(this, null);
		}

		// Every live object, in the scene or not (Resources.FindObjectsOfTypeAll).
		internal static Object[] FindAll(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (KeyValuePair<Object, object> pair in _all)
			{
				if (pair.Key && type.IsInstanceOfType(pair.Key))
				{
					found.Add(pair.Key);
				}
			}
			found.Sort((a, b) => a._instanceID.CompareTo(b._instanceID));
			return found.ToArray();
		}

		public virtual string name
		{
			get { return _name; }
			set { _name = value; }
		}

		public int GetInstanceID()
		{
			return _instanceID;
		}

		public override bool Equals(object other)
		{
			Object o = other as Object;
			if (o == null && other != null && !(other is Object))
			{
				return false;
			}
			return this == o;
		}

		public override int GetHashCode()
		{
			return _instanceID;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = ReferenceEquals(a, null) || a.isDestroyed;
			bool bNull = ReferenceEquals(b, null) || b.isDestroyed;
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !ReferenceEquals(o, null) && !o.isDestroyed;
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!obj)
			{
				return;
			}
			if (obj is Transform)
			{
				Debug.LogError("Destroying the transform component is not allowed.");
				return;
			}
			EngineHost.ScheduleDestroy(obj, t);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			Component c = target as Component;
			if (c != null)
			{
				go = c.gameObject;
			}
			if (go != null)
			{
				go.transform.root.gameObject.keptOnLoad = true;
			}
		}

		public static Object Instantiate(Object original)
		{
			return Cloner.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Cloner.Clone(original, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)Cloner.Clone(original, position, rotation);
		}

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.SceneObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c) && c)
					{
						found.Add(c);
					}
				}
			}
			return found.ToArray();
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}
	}
}
