// Stand-in for UnityEngine.AndroidJavaClass (Unity engine): a Java class on Android; there is no Java here, so every static field answers its type's default.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className) : base(className)
		{
		}

		public T GetStatic<T>(string fieldName)
		{
			return default(T);
		}
	}
}
