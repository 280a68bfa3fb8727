// Stand-in for UnityEngine.WaitForSeconds (Unity engine): an engine coroutine waits this long in scaled game time.
namespace UnityEngine
{
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}
}
