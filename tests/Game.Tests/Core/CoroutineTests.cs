/*
 * Starts iterator coroutines on the World scene's coroutine manager and advances frames to check
 * the order they run in, nesting, stopping from inside, done callbacks and paused layers. Every
 * test's log records the order of the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Coroutines;
using Xunit;

namespace Game.Tests
{
	// The game's coroutines, ticked by the update loop through the World scene's CoroutineManager.
	public class CoroutineTests
	{
		/// <summary>
		/// Written to by the local iterators, so the assertions see the order of their steps across
		/// frames.
		/// </summary>
		private readonly List<string> log = new List<string>();
		private readonly Manager manager;

		public CoroutineTests()
		{
			Harness.Reset();
			manager = Harness.World().GetComponent<CoroutineManager>().Manager;
		}

		[Fact]
		public void ANestedCoroutineRunsInsideItsParentAndOnDoneIsCalledOnceAtTheEnd()
		{
			IEnumerator Child()
			{
				log.Add("child 1");
				yield return null;
				log.Add("child 2");
			}
			IEnumerator Parent()
			{
				log.Add("parent 1");
				yield return Child();
				log.Add("parent 2");
			}
			var done = new List<ICoroutineID>();
			ICoroutineID id = manager.StartCoroutine(Parent(), done.Add);

			// After one frame the parent has yielded into the child and the child has stopped at
			// its yield null, so the parent's second step and done are still waiting.
			Harness.Frames();
			Assert.Equal(new[] { "parent 1", "child 1" }, log);
			Assert.Empty(done);

			Harness.Frames(3);
			Assert.Equal(new[] { "parent 1", "child 1", "child 2", "parent 2" }, log);
			Assert.Equal(new[] { id }, done);
		}

		[Fact]
		public void StoppingInsideANestedCoroutineEndsItsParentToo()
		{
			ICoroutineID id = null;
			int done = 0;
			IEnumerator Child()
			{
				log.Add("child");
				// Stop is called on the outer coroutine's id from inside the child; after it
				// neither the child's later step nor the parent's runs, yet done is still called
				// once and nothing is left running.
				id.Stop();
				yield return null;
				log.Add("child after stop");
			}
			IEnumerator Parent()
			{
				yield return Child();
				log.Add("parent after child");
			}
			id = manager.StartCoroutine(Parent(), _ => done++);

			Harness.Frames(3);

			Assert.Equal(new[] { "child" }, log);
			Assert.Equal(1, done);
			Assert.False(id.Active);
			Assert.Equal(0, manager.RunningCount);
		}

		[Fact]
		public void APausedLayerWaitsUntilItRunsAgain()
		{
			int world = 0, music = 0;
			IEnumerator Count(Action step)
			{
				while (true)
				{
					step();
					yield return null;
				}
			}
			manager.StartCoroutine(Count(() => world++), null, CoroutineLayer.Zero);
			manager.StartCoroutine(Count(() => music++), null, CoroutineLayer.Music);

			// Everything is paused but One, and then Music alone is resumed: over three frames
			// only music counts, giving (0, 3).
			manager.PauseAllExcept(CoroutineLayer.One);
			manager.SetPause(CoroutineLayer.Music, false);
			Harness.Frames(3);
			Assert.Equal((0, 3), (world, music));

			// Resuming Zero leaves Music running as well: two more frames give world 2 and music
			// 5.
			manager.PauseAllExcept(CoroutineLayer.Zero);
			Harness.Frames(2);
			Assert.Equal((2, 5), (world, music));
		}
	}
}
