using System.Collections.Generic;
using Core;
using Core.Utility;
using UnityEngine;
using World;
using Xunit;

namespace Game.Tests
{
	// Ittle's travel in the world of Resources/World.txt: from the default room 3,3 north through the edge into 3,2,
	// whose door north is locked by the pressure pad's group 1 and whose zone door leads to the CAVE.
	public class TravelTests
	{
		private readonly List<string> exceptions = new List<string>();

		public TravelTests()
		{
			Harness.Reset();
			Application.RegisterLogCallback((text, stackTrace, type) =>
			{
				// The music's own faults (a track faded out twice on a zone change) are issue 13's.
				if (type == LogType.Exception && !stackTrace.Contains("at Tracks."))
					exceptions.Add(text + "\n" + stackTrace);
			});
			WorldHarness.Start();
		}

		// Holds the key for that many frames, then runs frames until a transition it started has ended.
		private static void Walk(string key, int frames)
		{
			EngineHost.SetHeld(new[] { key });
			Harness.Frames(frames);
			EngineHost.SetHeld(new string[0]);
			for (int i = 0; i < 120 && Services.World.TransitionActive; i++)
				Harness.Frames();
		}

		private static void GoNorthAndStandAt(float x, float y)
		{
			Walk("UpArrow", 90);
			Services.Player.Character.SetFeetPosition(new Vector2(x, y));
		}

		private void AssertIn(string zone, int floor, int roomX, int roomY, int tileX, int tileY)
		{
			Assert.True(exceptions.Count == 0, string.Join("\n", exceptions));
			Assert.False(Services.World.TransitionActive);
			Assert.Equal(zone + " " + floor + " " + new Point(roomX, roomY), Services.World.ActiveZone.Name + " " + Services.World.ActiveFloor.Index + " " + Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(Services.World.ActiveRoomID, Services.World.ActiveRoom.RoomID);
			Assert.Equal(new Point(tileX, tileY), Services.Player.Character.FeetPosition.ToTilePosition());
		}

		[Fact]
		public void WalkingOffTheTopEdgeScrollsTheCameraIntoTheRoomNorth()
		{
			Walk("UpArrow", 90);

			AssertIn("MAINPATH", 0, 3, 2, 59, 37);
			Assert.Equal(TransportationObjectType.EdgeScroll, Services.World.LastUsedEntryObject.TransportationType);
			Assert.Equal(39 - Services.WorldCamera.HeightInTiles / 2, Services.WorldCamera.Position.y, 2);
			Assert.True(Services.ProfileManager.ActiveProfile.IsRoomExplored("MAINPATH", 0, 3, 2));
		}

		[Fact]
		public void TheLockedDoorStaysShutUntilThePressurePadCompletesItsGroupThenLeadsNorth()
		{
			GoNorthAndStandAt(64.5f, 30.5f);

			Walk("UpArrow", 50);
			AssertIn("MAINPATH", 0, 3, 2, 64, 28);

			Walk("DownArrow", 60);
			Assert.True(Services.ProfileManager.ActiveProfile.IsTriggerUnlocked(1, "MAINPATH", 0, 3, 2));
			Walk("UpArrow", 70);

			AssertIn("MAINPATH", 0, 3, 1, 64, 23);
			Assert.Equal(TransportationObjectType.Door, Services.World.LastUsedEntryObject.TransportationType);
		}

		[Fact]
		public void TheZoneDoorClosesTheCurtainsAndOpensThemOnTheCaveWithItsTileset()
		{
			GoNorthAndStandAt(54.5f, 30.5f);
			EngineHost.SetHeld(new[] { "UpArrow" });
			for (int i = 0; i < 50 && !Services.World.TransitionActive; i++)
				Harness.Frames();
			EngineHost.SetHeld(new string[0]);
			float widest = 0;
			for (int i = 0; i < 120 && Services.World.TransitionActive; i++)
			{
				Harness.Frames();
				widest = Mathf.Max(widest, Services.WorldCamera.Curtains.Left.localScale.x);
			}

			AssertIn("CAVE", 0, 0, 0, 8, 11);
			Assert.True(widest > 10, "the curtains closed");
			Assert.Equal(0, Services.WorldCamera.Curtains.Left.localScale.x);
			Assert.Equal(1, Services.World.ActiveTilesetIndex);
		}

		[Fact]
		public void RestartRoomPutsIttleBackAtTheRoomsEntry()
		{
			Walk("UpArrow", 90);
			Walk("RightArrow", 30);

			Services.World.RestartRoom();
			Assert.True(Services.World.TransitionActive);
			Walk("RightArrow", 0);

			AssertIn("MAINPATH", 0, 3, 2, 59, 37);
		}
	}
}
