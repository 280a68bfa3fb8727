using Core;
using Core.Utility;
using UnityEngine;
using World;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// Ittle's travel in the world of Resources/World.txt: from room 3,3 (a save starts her there) north through the edge
	// into 3,2, whose door north is locked by the pressure pad's group 1 and whose zone door leads to the CAVE.
	public class TravelTests
	{
		public TravelTests()
		{
			Harness.Reset();
			// Every test starts from a save in room 3,3 at 76,58.
			WorldHarness.StartAt(3, 3, 76, 58);
		}

		// Holds the key until a transition starts, then settles it.
		private static float Enter(string key)
		{
			Until(() => Services.World.TransitionActive, 200, key);
			return Settle();
		}

		// Runs frames until the transition has ended; the largest width the curtains had meanwhile.
		private static float Settle()
		{
			float curtains = 0;
			for (int i = 0; i < 120 && Services.World.TransitionActive; i++)
			{
				Frames();
				// The left curtain's x scale is its width; it stays 0 when a transition doesn't
				// use curtains.
				curtains = Mathf.Max(curtains, Services.WorldCamera.Curtains.Left.localScale.x);
			}
			return curtains;
		}

		// Into room 3,2, then on that tile, as a save placed there starts her.
		private static void GoNorthAndStandAt(float x, float y)
		{
			Enter("UpArrow");
			Services.Player.Character.SetFeetPosition(new Vector2(x, y));
		}

		private static void AssertIn(string zone, int floor, int roomX, int roomY, int tileX, int tileY)
		{
			Assert.Empty(Exceptions);
			Assert.False(Services.World.TransitionActive);
			Assert.Equal(zone + " " + floor + " " + new Point(roomX, roomY), Services.World.ActiveZone.Name + " " + Services.World.ActiveFloor.Index + " " + Services.World.ActiveRoomID.Data.Index);
			Assert.Equal(Services.World.ActiveRoomID, Services.World.ActiveRoom.RoomID);
			Assert.Equal(new Point(tileX, tileY), Services.Player.Character.FeetPosition.ToTilePosition());
		}

		[Fact]
		public void WalkingOffTheTopEdgeScrollsTheCameraIntoTheRoomNorth()
		{
			// Edge scrolling doesn't close the curtains.
			Assert.Equal(0, Enter("UpArrow"));

			AssertIn("MAINPATH", 0, 3, 2, 76, 50);
			Assert.Equal(TransportationObjectType.EdgeScroll, Services.World.LastUsedEntryObject.TransportationType);
			Assert.Equal(52 - Services.WorldCamera.HeightInTiles / 2, Services.WorldCamera.Position.y, 2);
			Assert.True(Services.ProfileManager.ActiveProfile.IsRoomExplored("MAINPATH", 0, 3, 2));
		}

		[Fact]
		public void TheLockedDoorStaysShutUntilThePressurePadCompletesItsGroupThenLeadsNorth()
		{
			GoNorthAndStandAt(81.5f, 43.5f);

			Hold(50, "UpArrow");
			// The shut door at 81,40 stops her a tile below it.
			AssertIn("MAINPATH", 0, 3, 2, 81, 41);

			// Walking down puts her on the pad at 81,46, which completes group 1 and records it in
			// the profile.
			Hold(60, "DownArrow");
			Assert.True(Services.ProfileManager.ActiveProfile.IsTriggerUnlocked(1, "MAINPATH", 0, 3, 2));
			Enter("UpArrow");

			AssertIn("MAINPATH", 0, 3, 1, 81, 36);
			Assert.Equal(TransportationObjectType.Door, Services.World.LastUsedEntryObject.TransportationType);
		}

		// As a player comes to a one-tile door: up from the entry, left along the room until she is in the zone door's
		// column, off its middle, then up: her body glides into the gap.
		[Fact]
		public void IttleWalksIntoAOneTileDoorFromTheSide()
		{
			Enter("UpArrow");
			Hold(36, "UpArrow");
			Hold(64, "LeftArrow");
			// This is in the zone door's column 71 but off its middle at 71.5.
			Assert.InRange(Services.Player.Character.FeetPosition.x, 71.1f, 71.4f);

			Enter("UpArrow");
			AssertIn("CAVE", 0, 0, 0, 25, 24);
		}

		[Fact]
		public void TheZoneDoorClosesTheCurtainsAndOpensThemOnTheCaveWithItsTilesetAndMap()
		{
			GoNorthAndStandAt(71.5f, 43.5f);

			Assert.True(Enter("UpArrow") > 10, "the curtains closed");

			AssertIn("CAVE", 0, 0, 0, 25, 24);
			// The curtains are fully open again once the transition has ended.
			Assert.Equal(0, Services.WorldCamera.Curtains.Left.localScale.x);
			Assert.Equal(1, Services.World.ActiveTilesetIndex);
			Assert.Equal("cave1", Services.HUD.Map.transform.Find("Map Quad").GetComponent<Renderer>().material.mainTexture.name);
		}

		[Fact]
		public void TheStairsLeadToFloorOneWhoseWarpOpensWithTheProfilesActiveWarp()
		{
			GoNorthAndStandAt(81.5f, 46.5f);
			Enter("UpArrow");
			Enter("UpArrow");
			AssertIn("MAINPATH", 1, 3, 1, 81, 32);

			Hold(40, "DownArrow");
			// While the warp is closed, walking down leaves her on floor 1.
			AssertIn("MAINPATH", 1, 3, 1, 81, 35);

			Services.ProfileManager.ActiveProfile.ActivateWarp(1);
			// The warp is read only when the room is built, so the room is restarted after
			// activating it.
			Services.World.RestartRoom();
			Settle();
			Enter("DownArrow");

			AssertIn("MAINPATH", 0, 3, 2, 71, 44);
		}

		[Fact]
		public void RestartRoomPutsIttleBackAtTheRoomsEntry()
		{
			Enter("UpArrow");
			Hold(30, "RightArrow");

			Services.World.RestartRoom();
			// RestartRoom starts the transition at once instead of waiting a frame.
			Assert.True(Services.World.TransitionActive);
			Settle();

			// She is back at 76,50, where she entered 3,2, not where she walked to.
			AssertIn("MAINPATH", 0, 3, 2, 76, 50);
		}
	}
}
