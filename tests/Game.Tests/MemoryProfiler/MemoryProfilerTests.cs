using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class MemoryProfilerTests
	{
		public MemoryProfilerTests()
		{
			Harness.Reset();
		}

		// ProfilePoint writes memoryReflection.txt to the working directory: each source (an object, or "Static" and a
		// type), then a "-" line for each object it references.
		[Fact]
		public void TheProfilerInTheWorldSceneWritesWhatTheObjectsAndStaticsReference()
		{
			// Deleting the file first means a file left from an earlier run cannot satisfy the
			// asserts.
			File.Delete("memoryReflection.txt");
			Scenes.Profiler = true;
			WorldHarness.Start();

			string[] lines = File.ReadAllLines("memoryReflection.txt");
			int services = Array.FindIndex(lines, l => l.StartsWith("Services | ") && l.EndsWith("| UnityName = Services | InstanceID = " + Services.Instance.GetInstanceID()));
			Assert.NotEqual(-1, services);
			// A source's references are the "-" lines right after it, up to the next source line.
			string[] references = lines.Skip(services + 1).TakeWhile(l => l.StartsWith("-")).ToArray();
			Assert.Contains(references, l => l.StartsWith("-CoroutineManager | ") && l.Contains("| UnityName = Coroutine Manager |"));
			Assert.Contains(lines, l => l.StartsWith("Static Core.UpdateManager | "));
			// No reference line may name a string.
			Assert.DoesNotContain(lines, l => l.StartsWith("-System.String "));
		}

		private class Holder : MonoBehaviour
		{
			public Node First, Second;
		}

		private class Node
		{
			public object Leaf = new object();
		}

		// An object that a second field references adds that one reference, not the node's own ones once more.
		[Fact]
		public void AnObjectReferencedTwiceIsVisitedOnce()
		{
			string logged = null;
			// Only the last logged text is kept; its third word is read as the number of
			// relationships counted.
			Application.RegisterLogCallback((text, stack, type) => logged = text);
			Func<int> relationships = () =>
			{
				new MemoryReflection(null, new Assembly[0]).SampleApplication();
				return int.Parse(logged.Split(' ')[2]);
			};
			Holder holder = Harness.Make<Holder>();
			holder.First = new Node();
			int once = relationships();

			// The same node is now reachable through a second field, which should add exactly one
			// relationship.
			holder.Second = holder.First;
			Assert.Equal(once + 1, relationships());
		}
	}
}
