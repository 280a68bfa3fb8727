// Stand-in for UnityEngine.MonoBehaviour (Unity engine): a script component with message methods and engine coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineHost.StartCoroutine(this, routine);
		}
	}
}
