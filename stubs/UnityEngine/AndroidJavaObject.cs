// Stand-in for UnityEngine.AndroidJavaObject (Unity engine): a Java object on Android. There is no Java here: the calls the game
// makes reach Unity's activity, its package manager and the launch intent of the one app installed, Google Play Games.
using System;

namespace UnityEngine
{
	public class AndroidJavaObject
	{
		private const string InstalledPackage = "com.google.android.play.games";

		private readonly string _className;

		public AndroidJavaObject(string className, params object[] args)
		{
			_className = className;
		}

		public T Call<T>(string methodName, params object[] args)
		{
			switch (methodName)
			{
				case "getPackageManager":
					return (T)(object)new AndroidJavaObject("android.content.pm.PackageManager");
				case "getLaunchIntentForPackage":
					return (string)args[0] == InstalledPackage ? (T)(object)new AndroidJavaObject("android.content.Intent") : default(T);
			}
			throw new MissingMethodException(_className, methodName);
		}
	}
}
