// Stand-in for UnityEngine.AndroidJavaObject (Unity engine): a Java object on Android; there is no Java here, so every call answers its type's default (no object, not signed in).
namespace UnityEngine
{
	public class AndroidJavaObject
	{
		public AndroidJavaObject(string className, params object[] args)
		{
		}

		public T Call<T>(string methodName, params object[] args)
		{
			return default(T);
		}
	}
}
