using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Coroutines
{
	// The game's coroutines. A coroutine started here takes its first step at the next Tick (or Step); each Tick
	// runs every coroutine whose layer is not paused up to its next yield. A yielded IEnumerator runs inside its
	// parent at once, and the parent goes on when it ends; any other yielded value waits one Tick.
	public sealed class Manager : IDisposable
	{
		internal sealed class Routine : ICoroutineID
		{
			public Manager Owner;
			public readonly Stack<IEnumerator> Stack = new Stack<IEnumerator>();
			public Action<ICoroutineID> OnDone;
			public CoroutineLayer Layer;
			public bool Entered;
			public bool Finished;
			public bool Paused;
			public bool Stepping;

			public bool Active
			{
				get { return Entered && !Finished; }
			}

			public void Pause()
			{
				Paused = true;
			}

			public void Resume()
			{
				Paused = false;
			}

			public bool Step()
			{
				return Owner.Step(this);
			}
		}

		private static readonly CoroutineLayer[] layers = Enum.GetValues(typeof(CoroutineLayer)).Cast<CoroutineLayer>()
			.Where(l => l != CoroutineLayer.Default).ToArray();

		private readonly string name;
		private readonly List<Routine> routines = new List<Routine>();
		private readonly HashSet<CoroutineLayer> paused = new HashSet<CoroutineLayer>();
		private CoroutineLayer currentLayer = CoroutineLayer.Zero;

		public Manager(string name)
		{
			this.name = name;
		}

		public int RunningCount
		{
			get { return routines.Count; }
		}

		public ICoroutineID StartCoroutine(IEnumerator routine, Action<ICoroutineID> onDone = null, CoroutineLayer layer = CoroutineLayer.Default)
		{
			ICoroutineID id = CreateID();
			EnterID(id, routine, onDone, layer);
			return id;
		}

		// An id to hand to a coroutine before it starts; EnterID starts the coroutine under it.
		public ICoroutineID CreateID()
		{
			return new Routine { Owner = this };
		}

		public void EnterID(ICoroutineID id, IEnumerator routine, Action<ICoroutineID> onDone = null, CoroutineLayer layer = CoroutineLayer.Default)
		{
			Routine r = id as Routine;
			if (r == null || r.Owner != this)
				throw new ArgumentException("The id was not made by this manager (" + name + ")", "id");
			if (r.Entered)
				throw new InvalidOperationException("The id already has a coroutine");
			if (routine == null)
				throw new ArgumentNullException("routine");

			r.Stack.Push(routine);
			r.OnDone = onDone;
			r.Layer = layer == CoroutineLayer.Default ? currentLayer : layer;
			r.Entered = true;
			routines.Add(r);
		}

		public void Tick()
		{
			foreach (Routine r in routines.ToArray())
			{
				if (!r.Finished && !r.Paused && !paused.Contains(r.Layer))
					Step(r);
			}
		}

		// Pauses every layer below the given one and runs the given one and those above it; coroutines started
		// with the Default layer from now on go to the given one.
		public void PauseAllExcept(CoroutineLayer layer)
		{
			currentLayer = layer;
			foreach (CoroutineLayer l in layers)
				SetPause(l, l < layer);
		}

		public void SetPause(CoroutineLayer layer, bool pause)
		{
			if (pause)
				paused.Add(layer);
			else
				paused.Remove(layer);
		}

		// Drops every coroutine without calling its onDone.
		public void Dispose()
		{
			foreach (Routine r in routines)
				r.Finished = true;
			routines.Clear();
		}

		internal void Stop(Routine r)
		{
			if (r.Entered && !r.Finished)
				End(r);
		}

		internal bool Step(Routine r)
		{
			if (!r.Entered || r.Finished || r.Stepping)
				return r.Active;

			r.Stepping = true;
			try
			{
				while (!r.Finished)
				{
					IEnumerator top = r.Stack.Peek();
					bool more = top.MoveNext();
					if (r.Finished)
						break;

					if (!more)
					{
						r.Stack.Pop();
						if (r.Stack.Count == 0)
							End(r);
						continue;
					}

					IEnumerator nested = top.Current as IEnumerator;
					if (nested == null)
						break;

					r.Stack.Push(nested);
				}
			}
			catch (Exception e)
			{
				Debug.LogException(e);
				if (!r.Finished)
					End(r);
			}
			finally
			{
				r.Stepping = false;
			}

			return !r.Finished;
		}

		private void End(Routine r)
		{
			r.Finished = true;
			r.Stack.Clear();
			routines.Remove(r);

			if (r.OnDone != null)
				r.OnDone(r);
		}
	}
}
