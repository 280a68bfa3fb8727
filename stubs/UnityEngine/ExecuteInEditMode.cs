// Stand-in for UnityEngine.ExecuteInEditMode (Unity engine): runs a script in the editor too; no meaning in a player.
using System;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}
}
