// Stand-in for UnityEngine.SystemInfo (Unity engine): facts about the machine; there is no graphics device.
using System;

namespace UnityEngine
{
	/// <summary>
	/// Graphics values are fixed, deviceModel gives the OS version, and systemMemorySize gives the
	/// runtime's available memory, where Unity reports the actual hardware.
	/// </summary>
	public static class SystemInfo
	{
		public static string deviceName
		{
			get { return Environment.MachineName; }
		}

		public static string deviceModel
		{
			get { return Environment.OSVersion.VersionString; }
		}

		public static DeviceType deviceType
		{
			get
			{
				switch (Application.platform)
				{
					case RuntimePlatform.Android:
					case RuntimePlatform.IPhonePlayer:
					case RuntimePlatform.WP8Player:
					case RuntimePlatform.BlackBerryPlayer:
					case RuntimePlatform.TizenPlayer:
					case RuntimePlatform.PSP2:
						return DeviceType.Handheld;
					case RuntimePlatform.PS3:
					case RuntimePlatform.PS4:
					case RuntimePlatform.XBOX360:
					case RuntimePlatform.XboxOne:
					case RuntimePlatform.WiiU:
					case RuntimePlatform.tvOS:
						return DeviceType.Console;
					default:
						return DeviceType.Desktop;
				}
			}
		}

		public static int systemMemorySize
		{
			get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
		}

		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static string graphicsDeviceVendor
		{
			get { return "Unity Technologies"; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static int maxTextureSize
		{
			get { return 4096; }
		}
	}
}
