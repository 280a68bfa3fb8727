using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Core.Collision;

namespace Core
{
	// The game's frame loop, run by its UpdateDriver each frame:
	//   Update:     Initialize what was added in an earlier frame (StartOrder order, after the engine's Starts),
	//               Tick (UpdateOrder order), the coroutines, the collision callbacks;
	//   LateUpdate: LateTick (UpdateOrder order).
	// A paused layer does not Tick or LateTick. Adding and removing while the loop runs is safe.
	public static class UpdateManager
	{
		/// <summary>
		/// Removed is set when an entry is dropped, so the start batch and the running snapshots
		/// skip it.
		/// </summary>
		private sealed class Entry
		{
			public IUpdatable Item;
			public UpdateLayer Layer;
			public int Order;
			public int AddedFrame;
			public bool Removed;
		}

		// Each object by itself: a destroyed engine object equals null and every other destroyed one.
		private sealed class SameObject : IEqualityComparer<IUpdatable>
		{
			public bool Equals(IUpdatable x, IUpdatable y)
			{
				return ReferenceEquals(x, y);
			}

			public int GetHashCode(IUpdatable obj)
			{
				return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
			}
		}

		private static readonly List<Entry> pending = new List<Entry>();
		private static readonly List<Entry> running = new List<Entry>();
		private static readonly Dictionary<IUpdatable, Entry> entries = new Dictionary<IUpdatable, Entry>(new SameObject());
		private static readonly HashSet<UpdateLayer> paused = new HashSet<UpdateLayer>();
		/// <summary>
		/// Distinct keeps each value once when two enum names share a number.
		/// </summary>
		private static readonly UpdateLayer[] layers = Enum.GetValues(typeof(UpdateLayer)).Cast<UpdateLayer>().Distinct().ToArray();
		private static UpdateLayer currentLayer = UpdateLayer.Zero;
		private static CoroutineManager coroutines;
		private static UpdateDriver driver;

		// The CoroutineManager whose coroutines run each frame after the Ticks.
		public static CoroutineManager Coroutines
		{
			get { return coroutines; }
			set
			{
				coroutines = value;
				EnsureDriver();
			}
		}

		// Adds to the layer that PauseAllExcept made current (the game world's layer Zero at first).
		public static void Add(IUpdatable updatable)
		{
			Add(updatable, currentLayer);
		}

		public static void Add(IUpdatable updatable, UpdateLayer layer)
		{
			if (updatable == null)
				throw new ArgumentNullException("updatable");

			// Adding twice does nothing, and the layer from the first Add stays.
			if (entries.ContainsKey(updatable))
				return;

			Entry entry = new Entry { Item = updatable, Layer = layer, AddedFrame = Time.frameCount };
			entries.Add(updatable, entry);
			pending.Add(entry);
			EnsureDriver();
		}

		public static void Remove(IUpdatable updatable)
		{
			Entry entry;
			if (updatable == null || !entries.TryGetValue(updatable, out entry))
				return;

			// Only what was initialized is cleaned up: one still waiting in this frame's start batch was not.
			bool initialized = running.Contains(entry);
			Drop(entry);

			// If Remove finds the entry still pending, it never started, so Cleanup is not called.
			if (!pending.Remove(entry) && initialized)
				updatable.Cleanup();
		}

		/// <summary>
		/// Removes only when the object is registered under this layer; otherwise nothing happens.
		/// </summary>
		public static void Remove(IUpdatable updatable, UpdateLayer layer)
		{
			Entry entry;
			if (updatable != null && entries.TryGetValue(updatable, out entry) && entry.Layer == layer)
				Remove(updatable);
		}

		public static bool GetPause(UpdateLayer layer)
		{
			return paused.Contains(layer);
		}

		public static void SetPause(UpdateLayer layer, bool pause)
		{
			if (pause)
				paused.Add(layer);
			else
				paused.Remove(layer);
		}

		// Pauses every layer below the given one and runs the given one and those above it; what is added
		// without a layer from now on goes to the given one.
		public static void PauseAllExcept(UpdateLayer layer)
		{
			currentLayer = layer;
			foreach (UpdateLayer l in layers)
				SetPause(l, l < layer);
		}

		internal static void RunUpdate()
		{
			if (pending.Count > 0)
			{
				// What was added in this frame waits for the next one: its Start has not run yet.
				Entry[] starting = pending.Where(e => e.AddedFrame < Time.frameCount).OrderBy(e => e.Item.StartOrder).ToArray();
				pending.RemoveAll(e => e.AddedFrame < Time.frameCount);

				foreach (Entry entry in starting)
				{
					if (entry.Removed || !Alive(entry))
						continue;

					// UpdateOrder is read once, here. Changing it later does not move the entry.
					entry.Order = entry.Item.UpdateOrder;
					Insert(entry);
					Run(entry.Item.Initialize);
				}
			}

			// The Ticks run over a snapshot, so Add and Remove during a Tick do not disturb the
			// loop. Removed entries are skipped through Runs.
			foreach (Entry entry in running.ToArray())
			{
				if (Runs(entry))
					Run(entry.Item.Tick);
			}

			if (coroutines != null)
				Run(coroutines.Tick);

			Run(CollisionManager.RaiseCollisionCallbacks);
		}

		internal static void RunLateUpdate()
		{
			foreach (Entry entry in running.ToArray())
			{
				if (Runs(entry))
					Run(entry.Item.LateTick);
			}
		}

		internal static void DriverDestroyed(UpdateDriver destroyed)
		{
			// The object cast compares references, so only the current driver's destruction
			// resets; a stale driver's does nothing.
			if (destroyed == (object)driver)
				Reset();
		}

		// Forgets everything: what was added, the pauses and the driver (for tests; the engine's Reset destroys
		// the driver, which does the same).
		internal static void Reset()
		{
			driver = null;
			coroutines = null;
			pending.Clear();
			running.Clear();
			entries.Clear();
			paused.Clear();
			currentLayer = UpdateLayer.Zero;
		}

		private static void EnsureDriver()
		{
			// A destroyed driver counts as null here, so a new one is created.
			if (driver == null)
			{
				GameObject go = new GameObject("Update Manager");
				UnityEngine.Object.DontDestroyOnLoad(go);
				driver = go.AddComponent<UpdateDriver>();
			}
		}

		private static void Insert(Entry entry)
		{
			// Inserts after the last entry whose Order is not greater, so equal orders keep their
			// insertion order. For example, 5 put into [0, 5, 5, 9] lands before the 9.
			int index = running.Count;
			while (index > 0 && running[index - 1].Order > entry.Order)
				index--;
			running.Insert(index, entry);
		}

		private static void Drop(Entry entry)
		{
			entry.Removed = true;
			entries.Remove(entry.Item);
			running.Remove(entry);
		}

		private static bool Runs(Entry entry)
		{
			return !entry.Removed && Alive(entry) && !paused.Contains(entry.Layer);
		}

		// A destroyed engine object stops being updated, as the engine stops its Update.
		private static bool Alive(Entry entry)
		{
			UnityEngine.Object obj = entry.Item as UnityEngine.Object;
			// A null result means the item is not an engine object, and such an item is always
			// alive. Otherwise the bool test turns false once the object is destroyed.
			if (ReferenceEquals(obj, null) || obj)
				return true;

			Drop(entry);
			return false;
		}

		// One failing object must not stop the frame for the others: its exception is logged, as the engine does
		// for an Update.
		private static void Run(Action action)
		{
			try
			{
				action();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
	}
}
