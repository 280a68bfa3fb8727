// Stand-in for the Unity engine's Instantiate: deep-copies a GameObject tree and points references inside it at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Assembly _engine = typeof(Object).Assembly;

		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation)
		{
			if (!original)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			Component sourceComponent = original as Component;
			GameObject sourceRoot = sourceComponent != null ? sourceComponent.gameObject : (GameObject)original;
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			EngineHost.BeginDefer();
			try
			{
				GameObject rootCopy = CopyTree(sourceRoot, null, map);
				rootCopy.name = sourceRoot.name + "(Clone)";
				Transform source = sourceRoot.transform;
				Transform target = rootCopy.transform;
				target.localPosition = position ?? source.position;
				target.localRotation = rotation ?? source.rotation;
				foreach (KeyValuePair<Object, Object> pair in map)
				{
					if (pair.Key is Component && !(pair.Key is Transform))
					{
						CopyFields(pair.Key, pair.Value, typeof(Component), map);
					}
				}
			}
			finally
			{
				EngineHost.EndDefer();
			}
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Transform parent, Dictionary<Object, Object> map)
		{
			GameObject copy = new GameObject(source.name);
			map[source] = copy;
			map[source.transform] = copy.transform;
			copy.SetActiveSilently(source.activeSelf);
			copy.tag = source.tag;
			copy.layer = source.layer;
			if (parent != null)
			{
				copy.transform.SetParent(parent, false);
			}
			copy.transform.localPosition = source.transform.localPosition;
			copy.transform.localRotation = source.transform.localRotation;
			copy.transform.localScale = source.transform.localScale;
			foreach (Component c in source.components)
			{
				if (c is Transform || !c)
				{
					continue;
				}
				Component componentCopy = (Component)CreateInstance(c.GetType());
				copy.Attach(componentCopy);
				map[c] = componentCopy;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyTree(child.gameObject, copy.transform, map);
			}
			return copy;
		}

		private static object CreateInstance(Type type)
		{
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return constructor != null ? constructor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
		}

		// Copies the fields declared below the engine base type: for the game's scripts the fields Unity serializes,
		// for the engine's own components every field.
		private static void CopyFields(object source, object target, Type stopAt, Dictionary<Object, Object> map)
		{
			for (Type t = source.GetType(); t != null && t != stopAt; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(Fields))
				{
					if (ShouldCopy(field))
					{
						field.SetValue(target, CopyValue(field.GetValue(source), map));
					}
				}
			}
		}

		private static bool ShouldCopy(FieldInfo field)
		{
			if (field.IsDefined(typeof(NonSerializedAttribute), false) || typeof(Delegate).IsAssignableFrom(field.FieldType))
			{
				return false;
			}
			if (field.DeclaringType.Assembly == _engine)
			{
				return true;
			}
			if (field.IsInitOnly || !(field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
			{
				return false;
			}
			return Serializable(field.FieldType);
		}

		private static bool Serializable(Type type)
		{
			if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
			{
				return true;
			}
			if (type.IsArray)
			{
				// Jagged arrays and lists of lists pass this check here, whereas Unity does not
				// serialize nested containers, so its clone would leave such fields at their
				// initial values.
				return type.GetArrayRank() == 1 && Serializable(type.GetElementType());
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				return Serializable(type.GetGenericArguments()[0]);
			}
			if (type.Assembly == _engine && type.IsValueType)
			{
				return true;
			}
			return !type.IsAbstract && !type.IsInterface && !type.IsGenericType && Marked(type);
		}

		private static bool Marked(Type type)
		{
			return type.IsDefined(typeof(SerializableAttribute), false);
		}

		private static object CopyValue(object value, Dictionary<Object, Object> map)
		{
			// A null array, list or Serializable class field stays null in this clone, whereas
			// Unity's serializer gives the clone an empty array or list or a new instance.
			if (value == null || value is string || value.GetType().IsPrimitive || value.GetType().IsEnum)
			{
				return value;
			}
			if (value is Object)
			{
				Object mapped;
				return map.TryGetValue((Object)value, out mapped) ? mapped : value;
			}
			Type type = value.GetType();
			if (type.IsArray)
			{
				Array source = (Array)value;
				Array copy = Array.CreateInstance(type.GetElementType(), source.Length);
				for (int i = 0; i < source.Length; i++)
				{
					copy.SetValue(CopyValue(source.GetValue(i), map), i);
				}
				return copy;
			}
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList source = (IList)value;
				IList copy = (IList)Activator.CreateInstance(type, source.Count);
				foreach (object item in source)
				{
					copy.Add(CopyValue(item, map));
				}
				return copy;
			}
			if (type.Assembly == _engine)
			{
				return value;
			}
			if (Marked(type) && !type.IsGenericType)
			{
				object copy = type.IsValueType ? Activator.CreateInstance(type) : CreateInstance(type);
				CopyFields(value, copy, null, map);
				return copy;
			}
			return value;
		}
	}
}
