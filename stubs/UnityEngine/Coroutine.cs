// Stand-in for UnityEngine.Coroutine (Unity engine): an engine coroutine run by a MonoBehaviour, stepped by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal bool done;

		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		private Coroutine _waitFor;
		private AsyncOperation _waitForOperation;
		private int _lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			_stack.Push(routine);
		}

		internal bool Ready
		{
			get
			{
				if (done || _lastStepFrame == Time.frameCount)
				{
					return false;
				}
				if (_waitFor != null && !_waitFor.done)
				{
					return false;
				}
				return _waitForOperation == null || _waitForOperation.isDone;
			}
		}

		// Runs the coroutine up to its next yield, as the engine does when it starts or resumes one.
		internal void Step()
		{
			_lastStepFrame = Time.frameCount;
			_waitFor = null;
			_waitForOperation = null;
			while (!done)
			{
				IEnumerator top = _stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					done = true;
					Debug.LogException(e);
					return;
				}
				if (done)
				{
					return;
				}
				if (!more)
				{
					_stack.Pop();
					if (_stack.Count == 0)
					{
						done = true;
					}
					continue;
				}
				object current = top.Current;
				IEnumerator nested = current as IEnumerator;
				if (current is Coroutine)
				{
					_waitFor = (Coroutine)current;
				}
				else if (current is AsyncOperation)
				{
					_waitForOperation = (AsyncOperation)current;
				}
				else if (nested != null)
				{
					_stack.Push(nested);
					continue;
				}
				return;
			}
		}
	}
}
