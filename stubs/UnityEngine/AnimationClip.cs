// Stand-in for UnityEngine.AnimationClip (Unity engine): a keyframed animation's length, and the curves that set a component's
// field of the animated object (or of a child by path) while it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class AnimationClip : Object
	{
		internal sealed class Binding
		{
			public string Path;
			public Type Type;
			public string Property;
			public AnimationCurve Curve;
		}

		internal readonly List<Binding> bindings = new List<Binding>();

		public float length { get; set; }

		public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve)
		{
			bindings.Add(new Binding { Path = relativePath, Type = type, Property = propertyName, Curve = curve });
		}
	}
}
