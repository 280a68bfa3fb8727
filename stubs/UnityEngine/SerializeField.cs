// Stand-in for UnityEngine.SerializeField (Unity engine): marks a private field the scene loader and Instantiate copy.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}
