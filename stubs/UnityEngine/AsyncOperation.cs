// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation (a level load) a coroutine can wait for.
namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }

		internal void Finish()
		{
			isDone = true;
		}
	}
}
