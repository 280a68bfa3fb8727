/*
 * Builds small worlds of characters and tagged boxes through the harness and checks what collision
 * does to them: how far Character.Move gets a character past, along or around boxes, when overlap
 * callbacks fire, and how far a beam reaches. Movement tests call Move directly, one step per loop
 * pass, while the callback tests run whole frames with Harness.Frames. Across the stop tests the
 * character halts one tile short of the box's x, so the numbers below read as the box's edge less
 * 1.
 */
using System.Collections.Generic;
using System.Linq;
using Core.Collision;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// A 1 x 1 character that collides with walls, moved by Character.Move at 0.1 tiles a frame.
	public class CollisionTests
	{
		/// <summary>
		/// Walker and Glider differ only in CanGlide, which is the flag the corner test compares.
		/// </summary>
		private static readonly Core.ConstantTypes.Character Walker = new Core.ConstantTypes.Character { MoveSpeed = 6f };
		private static readonly Core.ConstantTypes.Character Glider = new Core.ConstantTypes.Character { MoveSpeed = 6f, CanGlide = true };

		/// <summary>
		/// The harness's world object; the beam test takes its CollisionManager from it.
		/// </summary>
		private readonly GameObject world;

		/// <summary>
		/// xUnit makes a new instance for each test, so every test resets the harness and gets a
		/// world of its own.
		/// </summary>
		public CollisionTests()
		{
			Harness.Reset();
			world = Harness.World();
		}

		/// <summary>
		/// Only Move is called here and no frames run in between, so the character's position is
		/// all the assertions check.
		/// </summary>
		private static void Push(Character character, Vector2 direction, int frames)
		{
			for (int i = 0; i < frames; i++)
				character.Move(direction);
		}

		// Touching the edge, give or take float rounding, and within the 1/96 that Character.Move snaps to.
		private static void AssertStoppedAt(float edge, float x)
		{
			// For an edge of 0.5, x from 0.48 up to 0.50001 passes, and any overshoot into the box
			// fails.
			Assert.InRange(x, edge - 0.02f, edge + 0.00001f);
		}

		[Fact]
		public void ACharacterSlidesAlongAWall()
		{
			Character character = Harness.Character(Vector2.zero, Walker);
			Harness.Box(1.5f, -5f, 1f, 10f, CollisionTags.Wall);

			// The diagonal gives about 0.0707 a step on each axis, so 20 steps carry y to about
			// 1.41; y above 1.3 shows that y went on rising after x was stopped.
			Push(character, new Vector2(1f, 1f).normalized, 20);

			AssertStoppedAt(0.5f, character.Position.x);
			Assert.True(character.Position.y > 1.3f, "slid down to " + character.Position.y);
		}

		[Fact]
		public void ACharacterGlidesRoundACornerWhereBothAllowIt()
		{
			Character glider = Harness.Character(Vector2.zero, Glider);
			// This box covers y 0.8 to 1.8 and so overlaps only the top 0.2 of a character
			// standing at y 0; the three rows sit 10 apart so they never meet.
			Harness.Box(2f, 0.8f, 1f, 1f, CollisionTags.Wall);
			Character stopped = Harness.Character(new Vector2(0f, 10f), Glider);
			// Turning off this box's own _canGlideAround field shows that the box can forbid the
			// glide even for a character that can glide.
			EngineHost.SetField(Harness.Box(2f, 10.8f, 1f, 1f, CollisionTags.Wall), "_canGlideAround", false);
			Character walker = Harness.Character(new Vector2(0f, 20f), Walker);
			Harness.Box(2f, 20.8f, 1f, 1f, CollisionTags.Wall);

			Push(glider, Vector2.right, 40);
			Push(stopped, Vector2.right, 40);
			Push(walker, Vector2.right, 40);

			Assert.True(glider.Position.x > 3f, "glider at " + glider.Position);
			// A y of -0.2 or less puts the glider's top at 0.8 or below, under the box, which is
			// how it got past x 3.
			Assert.True(glider.Position.y <= -0.2f, "glider at " + glider.Position);
			AssertStoppedAt(1f, stopped.Position.x);
			AssertStoppedAt(1f, walker.Position.x);
		}

		[Fact]
		public void ACharacterStopsAtAWallButPassesWhatItDoesNotCollideWith()
		{
			Character character = Harness.Character(Vector2.zero, Walker);
			Harness.Box(2f, 0f, 1f, 1f, CollisionTags.Spikes | CollisionTags.Enemy);
			// The box at 2 has no Wall tag and is walked through; the one at 5 stops the character
			// because Wall is among its tags; y staying 0 means it was not pushed aside.
			Harness.Box(5f, 0f, 1f, 1f, CollisionTags.Enemy | CollisionTags.Wall);

			Push(character, Vector2.right, 50);

			AssertStoppedAt(4f, character.Position.x);
			Assert.Equal(0f, character.Position.y);
		}

		[Fact]
		public void BothSidesGetTheCallbackEveryFrameTheyOverlapUntilTheyPart()
		{
			RectCollider player = Harness.Box(0f, 0f, 1f, 1f, CollisionTags.Player, CollisionTags.Enemy);
			RectCollider enemy = Harness.Box(0.5f, 0f, 1f, 1f, CollisionTags.Enemy, CollisionTags.Player);
			Harness.Box(0f, 0f, 2f, 1f, CollisionTags.Spikes);
			var log = new List<string>();
			player.CollisionCallback += (self, other) => log.Add(self.name + " hit " + other.name);
			enemy.CollisionCallback += (self, other) => log.Add(self.name + " hit " + other.name);

			// Three frames overlap and then two frames apart: three hits each way, six in all,
			// show that the spikes box both of them overlap adds nothing and that the callbacks
			// stop once the boxes part.
			Harness.Frames(3);
			enemy.Position = new Vector2(3f, 0f);
			Harness.Frames(2);

			Assert.Equal(6, log.Count);
			Assert.Equal(3, log.Count(s => s == "Player hit Enemy"));
			Assert.Equal(3, log.Count(s => s == "Enemy hit Player"));
		}

		[Fact]
		public void AnUnregisteredColliderIsIgnored()
		{
			Character character = Harness.Character(Vector2.zero, Walker);
			RectCollider wall = Harness.Box(2f, 0f, 1f, 1f, CollisionTags.Wall, CollisionTags.Character);
			int hits = 0;
			wall.CollisionCallback += (self, other) => hits++;
			wall.Unregister();

			Push(character, Vector2.right, 20);
			Harness.Frames();

			// Registered, the wall would have stopped the character at 1; the full 2.0 after 20
			// steps shows it was passed through, and the frame that runs shows no callback.
			Assert.Equal(2f, character.Position.x, 3);
			Assert.Equal(0, hits);
		}

		[Fact]
		public void ABeamEndsAtTheFirstColliderWithItsTags()
		{
			CollisionManager manager = world.GetComponent<CollisionManager>();
			Vector3 origin = Position2D.ToVector3(new Vector2(0.5f, 0.5f), 0f);
			RectCollider near = Harness.Box(4f, 0f, 1f, 1f, CollisionTags.Wall);
			Harness.Box(7f, 0f, 1f, 1f, CollisionTags.Wall);
			Harness.Box(2f, 0f, 1f, 1f, CollisionTags.Spikes);
			Harness.Box(0f, 3f, 1f, 1f, CollisionTags.Wall);
			Vector2 beamed = Vector2.zero;
			near.BeamedCallback += v => beamed = v;

			// The spikes at 2 and the wall at 7 don't count: the hit is the wall at 4, less the
			// origin's 0.5, giving 3.5, and only the hit box's BeamedCallback gets a vector.
			Assert.Equal(3.5f, manager.Beam(origin, new Vector2(10f, 0f), CollisionTags.Wall), 3);
			Assert.NotEqual(Vector2.zero, beamed);
			Assert.Equal(2.5f, manager.Beam(origin, new Vector2(0f, -10f), CollisionTags.Wall), 3);
			// Nothing with the tag lies this way, so the beam's full length of 10 comes back.
			Assert.Equal(10f, manager.Beam(origin, new Vector2(-10f, 0f), CollisionTags.Wall), 3);
		}
	}
}
