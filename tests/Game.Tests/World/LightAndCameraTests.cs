/*
 * Checks lighting and cameras through the World scene: the dark room's light map and a basin put
 * out, the HUD camera's fit before and after the screen changes, the world camera's shake from a
 * bomb, the overlay's fade through a zone door, and tileset animations that follow the zone's
 * tileset. The last tests set up a LightMap alone through Map, register a light and walls on it
 * and tick it once. Both Red overloads round to three decimals, so the asserts can compare exact
 * literals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Core;
using Core.Animation;
using UnityEngine;
using Xunit;
using static Game.Tests.Harness;

namespace Game.Tests
{
	// The dark room 4,1 of Resources/World.txt (lighting 2, so the mix widens each light by a tile: fire basins of radius
	// 4 at 89,32 and 97,32, on either side of a wall over tiles 92..93), the HUD camera on the screen's size, the bomb's
	// shake and the zone change's fade through the World scene; then the light map's rules on a map of its own.
	public class LightAndCameraTests
	{
		public LightAndCameraTests()
		{
			Harness.Reset();
		}

		// The red of the colour at a tile of the active room (absolute tiles) or of a map of its own.
		private static float Red(int x, int y)
		{
			// The room's origin in absolute tiles; subtracting it turns the asked tile into one of
			// the room's own light map.
			Point room = Core.Utility.Position.ToTilePositionFromRoom(Services.World.ActiveRoomID.Data.Index);
			return Red(((Room)Services.World.ActiveRoom).LightMap, x - room.X, y - room.Y);
		}

		private static float Red(LightMap map, int x, int y)
		{
			return (float)Math.Round(map.GetColorAt(new Point(x, y)).r, 3);
		}

		[Fact]
		public void TheDarkRoomsFireBasinsLightTheirSideOfTheWallAndAFirePutOutFades()
		{
			WorldHarness.Start();
			WorldHarness.UnlockTools();
			WorldHarness.Enter(4, 1, 90, 32);

			Assert.Same(Constants.Lightings.GetLighting(2), Services.PostProcessCamera.Overlay.Lighting);
			// The five samples run from the west basin across the wall to the east basin, and the
			// two sides read alike.
			Assert.Equal(new[] { 1f, 0.4f, 0.2f, 0.4f, 1f }, new[] { Red(89, 32), Red(92, 32), Red(93, 32), Red(94, 32), Red(97, 32) });

			// Facing left for two frames and then attacking puts out the basin at 89 beside her.
			Hold(2, "LeftArrow");
			Hold(1, "Attack");
			Frames(10);
			// Ten frames in, the light is only part way down, so it fades rather than going out at
			// once.
			Assert.InRange(Red(89, 32), 0.1f, 0.9f);

			Frames(60);
			// Seventy frames in, the west side is dark up to the wall while the wall's far half
			// and the east side keep their light.
			Assert.Equal(new[] { 0f, 0f, 0.2f, 0.4f, 1f }, new[] { Red(89, 32), Red(92, 32), Red(93, 32), Red(94, 32), Red(97, 32) });
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void TheHUDCameraFitsTheScreenWithItsTimeDisplayAndRefitsWhenTheScreenChanges()
		{
			// Set before Start so the HUD camera makes its first fit on 1024 x 768.
			Screen.SetResolution(1024, 768, true);
			WorldHarness.Start();
			Camera hud = Services.HUDCamera.GetComponent<Camera>();
			Transform time = Services.HUDCamera.transform.Find("Time");
			Assert.False(Services.HUDCamera.TimeDisplayer);

			Services.HUDCamera.TimeDisplayer = true;
			Frames(70);
			Assert.Equal(2 / 3f, hud.orthographicSize, 3);
			// At 4:3 with size 2/3 the view's half width is 4/3 x 2/3 = 0.889, so the time sits on
			// the top left corner.
			Assert.Equal(new[] { -0.889f, 0.667f }, new[] { (float)Math.Round(time.position.x, 3), (float)Math.Round(time.position.y, 3) });
			Assert.Equal("00:00:01", time.GetComponentInChildren<TextMesh>().text);

			// Kept so the test can show that the new screen size brings a new texture.
			RenderTexture lightTexture = Services.LightCamera.Texture;
			Screen.SetResolution(1280, 800, true);
			Frames(2);
			Assert.Equal(5 / 9f, hud.orthographicSize, 3);
			Assert.Equal(5 / 9f, time.position.y, 3);
			Assert.Equal(AspectRatios._16_9, Services.HUDCamera.AspectRatio);
			Assert.NotSame(lightTexture, Services.LightCamera.Texture);
			Assert.Equal(new[] { 1280, 720 }, new[] { Services.LightCamera.Texture.width, Services.LightCamera.Texture.height });
			// The overlay draws the replaced texture itself, not the old one.
			Assert.Same(Services.LightCamera.Texture, Services.PostProcessCamera.Overlay.Texture);
			Assert.Empty(Exceptions);
		}

		[Fact]
		public void ABombsExplosionShakesTheWorldCameraUntilTheShakeDiesDown()
		{
			WorldHarness.Start();
			WorldHarness.Enter(2, 1, 59, 35);
			Frames(10);
			// Read after ten frames, once the camera has settled on the room.
			Vector2 rest = Services.WorldCamera.Position;
			Bomb bomb = All<Bomb>().Single();
			bool exploded = false;
			// The largest offset counts only from the explosion on, so any movement before it
			// plays no part.
			bomb.OnExplode += b => exploded = true;

			bomb.Light();
			float most = 0;
			for (int i = 0; i < 240; i++)
			{
				Frames();
				if (exploded)
					most = Mathf.Max(most, (Services.WorldCamera.Position - rest).magnitude);
			}

			Assert.True(most > 0.1f, "the camera shook by " + most);
			// Exact equality: after 240 frames no shake offset is left on the camera.
			Assert.Equal(rest, Services.WorldCamera.Position);
		}

		[Fact]
		public void AZoneDoorFadesThePostProcessOverlayOutAndInAndARestartLeavesTheFadeAlone()
		{
			WorldHarness.Start();
			WorldHarness.Enter(3, 2, 71, 43);
			Frames(2);
			Overlay overlay = Services.PostProcessCamera.Overlay;
			float least = overlay.Multiplier;
			// Up stays held through the loop, which runs until the zone is CAVE with no
			// transition, or 300 frames, keeping the lowest multiplier seen.
			EngineHost.SetHeld(new[] { "UpArrow" });
			for (int i = 0; i < 300 && (Services.World.ActiveZone.Name != "CAVE" || Services.World.TransitionActive); i++)
			{
				Frames();
				least = Mathf.Min(least, overlay.Multiplier);
			}
			Hold(2);
			Assert.Equal("CAVE", Services.World.ActiveZone.Name);
			Assert.True(least < 0.1f, "the overlay faded to " + least);
			Assert.Equal(1f, overlay.Multiplier);

			// Set to 0 by hand so the test can show that the restart does not reset it to 1.
			overlay.Multiplier = 0f;
			Services.World.RestartRoom(true);
			Frames(60);
			Assert.Equal(0f, overlay.Multiplier);
		}

		// Two tileset animations of one sprite (Grass in tileset 0, Decoration in 1): in a zone of tileset 1 both make Decoration.
		[Fact]
		public void TilesetAnimationsThatShareASpriteBothFollowTheTileset()
		{
			WorldHarness.Start();
			// The private fields are read by name through reflection; if one is renamed, GetField
			// gives null and the test fails there.
			AnimationMap map = (AnimationMap)typeof(AnimationManager).GetField("_animationMap", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Services.AnimationManager);
			List<AnimationMap.TableEntry> table = (List<AnimationMap.TableEntry>)typeof(AnimationMap).GetField("table", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(map);
			string[] names = { "Bush", "Flower" };
			foreach (string name in names)
			{
				// Each name gets one entry per tileset: Grass for tileset 0, Decoration for
				// tileset 1.
				table.Add(new AnimationMap.TableEntry { _name = name, _spriteRes = "Grass", _isTileset = true, _tileset = 0 });
				table.Add(new AnimationMap.TableEntry { _name = name, _spriteRes = "Decoration", _isTileset = true, _tileset = 1 });
			}
			Transform container = new GameObject("Container").transform;
			// Creates the animation under a throwaway container and gives back the sprite name of
			// its resource.
			Func<string, string> make = name => ((SpriteResource)Services.AnimationManager.CreateAnimation(name, container).PackedSprite.myResource).SpriteName;
			Assert.Equal(new[] { "Grass", "Grass" }, names.Select(make).ToArray());

			WorldHarness.Enter("CAVE", 0, 0, 0, 25, 20);
			Assert.Equal(new[] { "Decoration", "Decoration" }, names.Select(make).ToArray());
		}

		// A 9 x 9 light map of an unlit room, with a white light of that radius at that tile.
		private static LightMap Map(int x, int y, int radius)
		{
			// Setup gives a 9 x 9 map; Tick after Register works out the colours the asserts read.
			LightMap map = Harness.Make<MeshRenderer>("Light Map").gameObject.AddComponent<LightMap>();
			Prefabs.Drawn(map.GetComponent<Renderer>());
			map.Setup(9, 9, 0);
			LightSource source = Harness.Make<LightSource>();
			source.X = x;
			source.Y = y;
			source.Radius = radius;
			source.Color = Color.white;
			map.Register(source);
			map.Tick();
			return map;
		}

		[Fact]
		public void OneLightFallsOffWithDistanceToItsRadiusAndTheTextureHoldsTheMap()
		{
			LightMap map = Map(4, 4, 4);

			// Light falls off as 1 - distance / radius: one tile 0.75, two tiles 0.5, the diagonal
			// 1 - 1.414 / 4 = 0.646, and four tiles 0.
			Assert.Equal(new[] { 1f, 0.75f, 0.5f, 0.646f, 0f }, new[] { Red(map, 4, 4), Red(map, 5, 4), Red(map, 4, 6), Red(map, 5, 5), Red(map, 8, 4) });
			// Mirrored left to right, as the plane it is drawn on takes it.
			Assert.Equal(map.GetColorAt(new Point(5, 4)), ((Texture2D)map.GetComponent<Renderer>().material.mainTexture).AppliedPixels[4 * 9 + 3]);
		}

		[Fact]
		public void AWallTwoTilesThickIsLitOnItsFaceAndShadesWhatIsBehindIt()
		{
			LightMap map = Map(3, 4, 6);
			// Eighteen walls fill columns 5 and 6 over nine rows, with row r placed at y = -r.
			for (int y = 0; y < 18; y++)
			{
				Transform wall = new GameObject("Wall").transform;
				wall.localPosition = new Vector3(5 + y % 2, -(y / 2), 0f);
				map.Register(wall);
			}
			map.Tick();

			// The light sits at 3,4 with radius 6: 4,4 gets 1 - 1/6 = 0.833, the wall face at 5,4
			// gets 1 - 2/6 = 0.667, and the tiles from 6,4 on get none.
			Assert.Equal(new[] { 0.833f, 0.667f, 0f, 0f }, new[] { Red(map, 4, 4), Red(map, 5, 4), Red(map, 6, 4), Red(map, 7, 4) });
		}
	}
}
