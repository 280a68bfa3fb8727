// Stand-in for UnityEngine.YieldInstruction (Unity engine): base of what an engine coroutine can wait for.
namespace UnityEngine
{
	public class YieldInstruction
	{
	}
}
