using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Game.Tests")]

// The platform the game runs on, from the engine's Application.platform: a desktop player is the Steam build.
public static class Platform
{
	public enum Platforms
	{
		Steam,
		Mobile,
		Kiosk,
		Wii,
		Wii_HDMI,
	}

	public static Platforms Current
	{
		get
		{
			switch (Application.platform)
			{
				case RuntimePlatform.Android:
				case RuntimePlatform.IPhonePlayer:
					return Platforms.Mobile;
				case RuntimePlatform.WiiU:
					return Platforms.Wii;
				default:
					return Platforms.Steam;
			}
		}
	}

	public static bool IsSteam
	{
		get { return Current == Platforms.Steam; }
	}

	public static bool HasTouch
	{
		get { return Current == Platforms.Mobile; }
	}

	// The Ouya is an Android console that names itself in its device model.
	public static bool IsOuya
	{
		get { return Application.platform == RuntimePlatform.Android && SystemInfo.deviceModel.ToUpperInvariant().Contains("OUYA"); }
	}

	// Whether the full game was bought: false (unpaid).
	public static bool BoughtFullgame { get; }
}
