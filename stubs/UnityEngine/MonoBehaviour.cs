// Stand-in for UnityEngine.MonoBehaviour (Unity engine): a script component with message methods and engine coroutines.
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			return EngineHost.StartCoroutine(this, routine, null);
		}

		public Coroutine StartCoroutine(string methodName)
		{
			System.Reflection.MethodInfo method = Messages.Find(GetType(), methodName);
			if (method == null || !typeof(IEnumerator).IsAssignableFrom(method.ReturnType))
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return EngineHost.StartCoroutine(this, (IEnumerator)method.Invoke(this, null), methodName);
		}

		public void StopCoroutine(IEnumerator routine)
		{
			EngineHost.StopCoroutines(this, c => c.Runs(routine));
		}

		public void StopCoroutine(Coroutine routine)
		{
			EngineHost.StopCoroutines(this, c => c == routine);
		}

		public void StopCoroutine(string methodName)
		{
			EngineHost.StopCoroutines(this, c => c.methodName == methodName);
		}

		public void StopAllCoroutines()
		{
			EngineHost.StopCoroutines(this, c => true);
		}
	}
}
