// Stand-in for UnityEngine.ThreadPriority (Unity engine): priority of background loading.
namespace UnityEngine
{
	public enum ThreadPriority
	{
		Normal = 2
	}
}
