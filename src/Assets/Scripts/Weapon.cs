using Core;
using Core.Utility;
using UnityEngine;

/// <summary>
/// Tools that shoot.
/// </summary>
public abstract class Weapon : Tool
{
	/// <summary>
	/// Each shooting tool supplies its own damage and whether it burns.
	/// </summary>
	public		abstract int Damage	{ get; }
	public		abstract bool IsBurning { get; }
}
