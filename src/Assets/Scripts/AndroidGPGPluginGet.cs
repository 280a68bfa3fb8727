/*
 * Gives the NerdGPG plugin on Android only, null elsewhere, and whether it is available and signed
 * in.
 */
using UnityEngine;

public static class AndroidGPGPluginGet
{
	public static NerdGPG Plugin
	{
		get { return Application.platform == RuntimePlatform.Android ? NerdGPG.Instance : null; }
	}

	public static bool IsAvailable
	{
		get { return Plugin != null && NerdGPG.IsAvailable; }
	}

	public static bool IsSignedIn
	{
		get { return IsAvailable && Plugin.isSignedIn(); }
	}
}
