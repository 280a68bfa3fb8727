/*
 * Registers Probe objects with the static UpdateManager and runs frames, checking the log for the
 * order of Initialize, Tick, LateTick and Cleanup, what removal does during a frame, and how
 * update layers pause. Each Probe writes its call and name to a shared list, and a test can hook
 * code into its Initialize or Tick.
 */
using System;
using System.Collections.Generic;
using Core;
using Xunit;

namespace Game.Tests
{
	public class UpdateManagerTests
	{
		private readonly List<string> log = new List<string>();

		/// <summary>
		/// UpdateManager is reached through static members, so every test starts from
		/// Harness.Reset.
		/// </summary>
		public UpdateManagerTests()
		{
			Harness.Reset();
		}

		[Fact]
		public void InitializesInStartOrderThenTicksAndLateTicksInUpdateOrder()
		{
			// StartOrders of 1, 3 and 2 give init a, c, b, in the first frame only; UpdateOrders
			// of 3, 1 and 2 give b, c, a for every tick, and all of a frame's ticks come before
			// its late ticks.
			UpdateManager.Add(new Probe("a", log, updateOrder: 3, startOrder: 1));
			UpdateManager.Add(new Probe("b", log, updateOrder: 1, startOrder: 3));
			UpdateManager.Add(new Probe("c", log, updateOrder: 2, startOrder: 2));

			Harness.Frames(2);

			Assert.Equal(new[]
			{
				"init a", "init c", "init b",
				"tick b", "tick c", "tick a", "late b", "late c", "late a",
				"tick b", "tick c", "tick a", "late b", "late c", "late a",
			}, log);
		}

		[Fact]
		public void RemovingDuringATickCleansUpAndStopsUpdatingAtOnce()
		{
			Probe a = new Probe("a", log, updateOrder: 1);
			Probe b = new Probe("b", log, updateOrder: 2);
			Probe c = new Probe("c", log, updateOrder: 3);
			// a removes itself and c during the first tick: both are cleaned up at once, c never
			// ticks, a gets no late tick, and b goes on unchanged.
			a.OnTick = () =>
			{
				UpdateManager.Remove(a);
				UpdateManager.Remove(c);
			};
			UpdateManager.Add(a);
			UpdateManager.Add(b);
			UpdateManager.Add(c);

			Harness.Frames(2);

			Assert.Equal(new[]
			{
				"init a", "init b", "init c",
				"tick a", "cleanup a", "cleanup c", "tick b", "late b",
				"tick b", "late b",
			}, log);
		}

		// Removed by another's Initialize in the same start batch before its own Initialize ran, it is not cleaned up.
		[Fact]
		public void RemovingWhatIsStillWaitingInTheStartBatchDoesNotCleanItUp()
		{
			Probe a = new Probe("a", log, startOrder: 1);
			Probe b = new Probe("b", log, startOrder: 2);
			a.OnInitialize = () => UpdateManager.Remove(b);
			UpdateManager.Add(a);
			UpdateManager.Add(b);

			Harness.Frames();

			// b is never initialized, ticked or cleaned up.
			Assert.Equal(new[] { "init a", "tick a", "late a" }, log);
		}

		[Fact]
		public void APausedLayerDoesNotTickUntilItRunsAgain()
		{
			// Both probes have UpdateOrder 0, and here world is logged before menu; the first
			// frame's inits are cleared so only the ticks are compared.
			UpdateManager.Add(new Probe("world", log), UpdateLayer.Zero);
			UpdateManager.Add(new Probe("menu", log), UpdateLayer.One);
			Harness.Frames();
			log.Clear();

			UpdateManager.PauseAllExcept(UpdateLayer.One);
			Harness.Frames();
			Assert.Equal(new[] { "tick menu", "late menu" }, log);

			log.Clear();
			// Pausing all but Zero still lets One tick, so both probes run again.
			UpdateManager.PauseAllExcept(UpdateLayer.Zero);
			Harness.Frames();
			Assert.Equal(new[] { "tick world", "tick menu", "late world", "late menu" }, log);
		}

		/// <summary>
		/// Logs each call before running its hook, so anything a hook removes shows up after the
		/// call that removed it.
		/// </summary>
		private sealed class Probe : IUpdatable
		{
			private readonly string name;
			private readonly List<string> log;

			public Probe(string name, List<string> log, int updateOrder = 0, int startOrder = 0)
			{
				this.name = name;
				this.log = log;
				UpdateOrder = updateOrder;
				StartOrder = startOrder;
			}

			public int UpdateOrder { get; }
			public int StartOrder { get; }
			public Action OnTick { get; set; }
			public Action OnInitialize { get; set; }

			public void Initialize() { log.Add("init " + name); OnInitialize?.Invoke(); }
			public void Tick() { log.Add("tick " + name); OnTick?.Invoke(); }
			public void LateTick() { log.Add("late " + name); }
			public void Cleanup() { log.Add("cleanup " + name); }
		}
	}
}
