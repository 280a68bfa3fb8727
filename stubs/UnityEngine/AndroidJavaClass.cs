// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): a Java class on Android; of its static fields only Unity's current activity is here.
using System;

namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		private readonly string _className;

		public AndroidJavaClass(string className) : base(className)
		{
			_className = className;
		}

		public T GetStatic<T>(string fieldName)
		{
			if (_className == "com.unity3d.player.UnityPlayer" && fieldName == "currentActivity")
			{
				return (T)(object)new AndroidJavaObject("com.unity3d.player.UnityPlayerActivity");
			}
			throw new MissingFieldException(_className, fieldName);
		}
	}
}
