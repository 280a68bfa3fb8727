// Stand-in for the Unity engine's message dispatch: finds Awake, Start, Update, ... by name through reflection and calls them.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	internal static class Messages
	{
		private const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		private static readonly Dictionary<KeyValuePair<Type, string>, MethodInfo> _cache = new Dictionary<KeyValuePair<Type, string>, MethodInfo>();

		// The most derived method of that name without parameters, public or private, in the type or its base classes.
		internal static MethodInfo Find(Type type, string name)
		{
			KeyValuePair<Type, string> key = new KeyValuePair<Type, string>(type, name);
			MethodInfo method;
			if (_cache.TryGetValue(key, out method))
			{
				return method;
			}
			for (Type t = type; t != null && method == null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition)
					{
						method = m;
						break;
					}
				}
			}
			_cache[key] = method;
			return method;
		}

		// A method that takes the value as its one parameter, or else one without parameters (what SendMessage calls).
		internal static MethodInfo Find(Type type, string name, object value)
		{
			for (Type t = type; t != null; t = t.BaseType)
			{
				foreach (MethodInfo m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition)
					{
						continue;
					}
					ParameterInfo[] parameters = m.GetParameters();
					if (parameters.Length == 1 && (value == null ? !parameters[0].ParameterType.IsValueType : parameters[0].ParameterType.IsInstanceOfType(value)))
					{
						return m;
					}
					if (parameters.Length == 0)
					{
						return m;
					}
				}
			}
			return null;
		}

		// Calls the message on the component if its type has it; an exception is logged and the loop goes on, as in the engine.
		internal static object Send(Component target, string name)
		{
			MethodInfo method = Find(target.GetType(), name);
			if (method == null)
			{
				return null;
			}
			return Invoke(target, method, null);
		}

		internal static object Invoke(object target, MethodInfo method, object[] args)
		{
			try
			{
				return method.Invoke(target, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
	}
}
