// Stand-in for UnityEngine.Coroutine (Unity engine): an engine coroutine run by a MonoBehaviour, stepped by the player loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly string methodName;
		internal bool done;

		private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
		private double _resumeTime = double.NegativeInfinity;
		private Coroutine _waitFor;
		private AsyncOperation _waitForOperation;
		private int _lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
		{
			this.owner = owner;
			this.methodName = methodName;
			_stack.Push(routine);
		}

		internal bool Runs(IEnumerator routine)
		{
			foreach (IEnumerator e in _stack)
			{
				if (ReferenceEquals(e, routine))
				{
					return true;
				}
			}
			return false;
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
				if (_waitForOperation != null && !_waitForOperation.isDone)
				{
					return false;
				}
				return Time.now + Time.Epsilon >= _resumeTime;
			}
		}

		// Runs the coroutine up to its next yield, as the engine does when it starts or resumes one.
		internal void Step()
		{
			_lastStepFrame = Time.frameCount;
			_waitFor = null;
			_waitForOperation = null;
			_resumeTime = double.NegativeInfinity;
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
				WaitForSeconds wait = current as WaitForSeconds;
				IEnumerator nested = current as IEnumerator;
				if (wait != null)
				{
					_resumeTime = Time.now + wait.seconds;
				}
				else if (current is Coroutine)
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
