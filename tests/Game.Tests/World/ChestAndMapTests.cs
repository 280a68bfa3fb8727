using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The chests of Resources/World.txt, a row of rooms on MAINPATH floor 0 joined by gaps on rows 70-72: room 2,4 with
	// the fire sword chest at 62,69, room 1,4 with the map chest at 45,69, room 0,4 with the paper chest at 25,69. The
	// map shows them, the zone door and locked door of room 3,2 and the stairs of room 3,1.
	public class ChestAndMapTests
	{
		public ChestAndMapTests()
		{
			Harness.Reset();
		}

		private static Profile Profile { get { return Services.ProfileManager.ActiveProfile; } }

		// Walks Ittle up from where she is into what is above; the text the info screen then shows.
		private static string Open()
		{
			// The Chest input layer shows that the chest took her; the info text comes some frames
			// later.
			Until(() => Input.Manager.CurrentLayer == Input.Layer.Chest, 60, "UpArrow");
			Until(() => Shown("Info Text") != null, 150);
			return Shown("Info Text");
		}

		private static void Close()
		{
			// Attack closes the info screen; the two frames after it let the layer go back to
			// World.
			Hold(5, "Attack");
			Frames(2);
		}

		// From the west end of row 71 of her room through the gap into the room west of it.
		private static void GoWest()
		{
			// For example, in room 2,4 the x is 3 × 17 + 1.5 = 52.5.
			Services.Player.Character.SetFeetPosition(new Vector2((Services.World.ActiveRoomID.Data.Index.X + 1) * 17 + 1.5f, 71.5f));
			Until(() => Services.World.TransitionActive, 60, "LeftArrow");
			Until(() => !Services.World.TransitionActive, 120);
		}

		// The map's explored rooms and its markers (each with the room it is drawn on), read off the map as it is drawn.
		private static string[] Map()
		{
			Transform quad = Services.HUD.Map.transform.Find("Map Quad");
			List<string> seen = new List<string>();
			// A disabled renderer under Hide Objects marks an explored room. Parts 1 and 2 of its
			// name are the room's x and y, and 6 - y turns that y into the room row, so 2 gives 4.
			foreach (Renderer hidden in quad.Find("Hide Objects").GetComponentsInChildren<Renderer>().Where(r => !r.enabled))
			{
				string[] index = hidden.name.Split('-');
				seen.Add("explored " + index[1] + "," + (6 - int.Parse(index[2])));
			}
			// Markers are placed on a 7 by 7 grid, with rows counted down from the quad's top. For
			// example, at.y = height / 2 gives row floor(3.5) = 3.
			float height = quad.GetComponent<MeshFilter>().mesh.vertices[2].y;
			foreach (PackedSprite marker in quad.GetComponentsInChildren<PackedSprite>())
			{
				Vector3 at = marker.transform.localPosition;
				seen.Add(marker.animations[marker.CurAnimIndex].name + " " + Mathf.FloorToInt(at.x * 7) + "," + Mathf.FloorToInt((1 - at.y / height) * 7));
			}
			// The ordinal sort makes the result independent of drawing order and puts capitals
			// first, e.g. "Ittle" before "explored".
			seen.Sort(System.StringComparer.Ordinal);
			return seen.ToArray();
		}

		private static Camera ZoomCamera { get { return Services.HUD.Map.GetComponentInChildren<Camera>(); } }

		[Fact]
		public void ChestsGiveTheFireSwordTheMapAndAPaperPieceAndTheInfoScreenSaysWhat()
		{
			// Ittle starts four tiles below the fire sword chest at 62,69.
			WorldHarness.StartAt(2, 4, 62, 73);

			Assert.Equal(Says("InfoScreenFireSword"), Open());
			Assert.True(Profile.FireSwordUnlocked.Value);
			Assert.Same(Services.Player.FireSword, Services.Player.CurrentWeapon);
			Close();
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Null(Shown("Info Text"));

			GoWest();
			Services.Player.Character.SetFeetPosition(new Vector2(45.5f, 71.5f));
			Assert.Equal(Says("InfoScreenMap1"), Open());
			Assert.Equal(1, Profile.NumMaps);
			Close();

			GoWest();
			Services.Player.Character.SetFeetPosition(new Vector2(25.5f, 71.5f));
			Assert.Equal(Says("InfoScreenPaper0"), Open());
			Close();
			// The paper piece is counted only once its sequence after the screen has run, here
			// within 160 frames.
			Assert.Equal(0, Profile.PaperPieces);
			Frames(160);
			Assert.Equal(1, Profile.PaperPieces);

			// Chests are listed in the order they were opened.
			Assert.Equal(new[] { "MAINPATH 0 2,4", "MAINPATH 0 1,4", "MAINPATH 0 0,4" }, Profile.Chests.Select(c => c.ZoneID + " " + c.FloorIndex + " " + c.RoomX + "," + c.RoomY));
			Assert.Empty(Exceptions);
		}

		// Back (Escape) ends the info screen as Attack does; the Attack after it ends nothing more: one paper piece.
		[Fact]
		public void BackOnTheInfoScreenEndsItOnce()
		{
			WorldHarness.StartAt(0, 4, 25, 73);
			Open();
			Hold(3, "Escape");
			Assert.Null(Shown("Info Text"));
			// This Attack comes after the screen is closed and must not give a second piece.
			Close();
			Frames(160);

			Assert.Equal(1, Profile.PaperPieces);
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Empty(Exceptions);
		}

		// Walked into from the side it stays shut; opened, it stays open and gives nothing more.
		[Fact]
		public void AChestOpensOnlyFromBelowAndOnlyOnce()
		{
			WorldHarness.StartAt(2, 4, 64, 69);
			// Starting at 64,69, she walks left into the chest's side.
			Hold(30, "LeftArrow");
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.False(Profile.AnyChestOpen);

			Services.Player.Character.SetFeetPosition(new Vector2(62.5f, 71.5f));
			Open();
			Close();
			// The reloaded room shows the chest open from the profile, and walking up to it adds
			// no second entry.
			Services.World.RestartRoom();
			Frames(120);
			Services.Player.Character.SetFeetPosition(new Vector2(62.5f, 71.5f));
			Hold(40, "UpArrow");

			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Equal("Open", Playing(All<Chest>().Single()));
			Assert.Single(Profile.Chests);
			Assert.Empty(Exceptions);
		}

		// The money chest of CASTLE room 6,4 (127,70) sends its 100 coins to the HUD, 5 a coin, and opens the room's warp
		// (123,73), which leads back to the main path above Itan's shop; cutscene 13 (the profile's index 12) follows.
		[Fact]
		public void AMoneyChestSendsItsCoinsAndOpensTheWarpOfItsRoom()
		{
			WorldHarness.Start();
			WorldHarness.Enter("CASTLE", 0, 6, 4, 127, 72);
			Hold(20, "UpArrow");
			Warp warp = All<Warp>().Single();
			Assert.True(warp.IsOpen && Profile.IsWarpActive(warp.WarpID));
			Until(() => Services.Player.Coins > 0, 120);
			// The coins arrive 5 at a time, so 100 takes 20 coins.
			Assert.Equal(5, Services.Player.Coins);
			Until(() => Services.Player.Coins == 100, 120);

			Services.Player.Character.SetFeetPosition(warp.PlayerPosition);
			Until(() => Input.Manager.CurrentLayer == Input.Layer.Cutscene, 200);
			Assert.True(Profile.IsCutsceneWatched(12));
			Assert.Equal("MAINPATH 3,2 79,44", Services.World.ActiveZone.Name + " " + Services.World.ActiveRoomID.Data.Index + " " + Core.Utility.Position.ToTilePosition(Services.Player.Character.FeetPosition));
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheMapShowsTheExploredRoomsAndTheirChestsZoomsInPansAndCloses()
		{
			WorldHarness.StartAt(2, 4, 62, 73);
			Hold(1, "Map");
			Frames(2);

			Assert.Equal(Input.Layer.Map, Input.Manager.CurrentLayer);
			Assert.Equal(new[] { "Chest 2,4", "Ittle 2,4", "explored 2,4" }, Map());
			Assert.Equal("Main Path", Shown("Map Title"));
			Assert.False(ZoomCamera.enabled);

			Hold(1, "MapMode");
			Assert.True(ZoomCamera.enabled);
			float x = ZoomCamera.transform.localPosition.x;
			Hold(10, "RightArrow");
			Assert.True(ZoomCamera.transform.localPosition.x > x);
			Hold(60, "RightArrow");
			// Panning stops at the right edge, 0.64.
			Assert.Equal(0.64f, ZoomCamera.transform.localPosition.x, 3);

			Hold(1, "Map");
			Frames(2);
			Assert.True(Services.HUD.Map.IsHidden);
			Assert.False(ZoomCamera.enabled);
			Assert.Equal(Input.Layer.World, Input.Manager.CurrentLayer);
			Assert.Empty(Exceptions);
		}

		// Without a map the map marks only what lies in explored rooms; one map adds the chests of the floor, a second
		// one its stairs and zone doors too. Locked doors show in explored rooms only.
		[Fact]
		public void EachMapShowsMoreMarkers()
		{
			WorldHarness.StartAt(3, 2, 76, 48);
			string[][] seen = new string[3][];
			for (int maps = 0; maps < 3; maps++)
			{
				// Each count is set while the map is closed, and the map is opened afresh for it.
				Profile.NumMaps = maps;
				Hold(1, "Map");
				Frames(2);
				seen[maps] = Map();
				Hold(1, "Map");
				Frames(2);
			}

			string[] explored = { "Ittle 3,2", "LockLocked 3,2", "Stairs 3,2", "explored 3,2" };
			string[] chests = { "Chest 0,4", "Chest 1,4", "Chest 2,4" };
			// With no map, only what is in explored room 3,2 is marked.
			Assert.Equal(explored, seen[0]);
			Assert.Equal(chests.Concat(explored).OrderBy(s => s, System.StringComparer.Ordinal), seen[1]);
			Assert.Equal(chests.Concat(explored).Concat(new[] { "Stairs 3,1" }).OrderBy(s => s, System.StringComparer.Ordinal), seen[2]);
			Assert.Empty(Exceptions);
		}

		// A new game's walk into the tutorial: its map has its title in words and its texture.
		[Fact]
		public void TheTutorialsMapHasItsTitleAndTexture()
		{
			WorldHarness.Start();
			// 61 frames left, then up until the TUTORIAL zone is active.
			Hold(61, "LeftArrow");
			Until(() => Services.World.ActiveZone.Name == "TUTORIAL" && !Services.World.TransitionActive, 200, "UpArrow");
			Hold(1, "Map");
			Frames(2);

			Assert.Equal("Tutorial", Shown("Map Title"));
			Assert.Equal("tutorial1", Services.HUD.Map.transform.Find("Map Quad").GetComponent<Renderer>().material.mainTexture.name);
			Assert.Empty(Exceptions);
		}
	}
}
