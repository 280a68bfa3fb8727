// Prints the screen of this project on `show`: frame, scene, room (its walls, objects, light and the sprites shown),
// Ittle, the cameras, music and sounds, the open screen and every active text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

internal static class ScreenPrinter
{
	/// <summary>
	/// Prints one snapshot to the console. Each section runs only when the services it reads are
	/// present. A section with nothing to list either prints "none" or is left out, as each line
	/// below decides.
	/// </summary>
	public static void Print()
	{
		Console.WriteLine("== frame " + EngineHost.FrameCount + ", scene " + Application.loadedLevelName);
		if (Services.World != null && Services.World.ActiveFloor != null)
		{
			Core.Point room = Services.World.ActiveRoomID.Data.Index;
			Console.WriteLine("room: " + Services.World.ActiveZone.Name + " floor " + Services.World.ActiveFloor.Index + " room " + room);
		}
		if (Services.World != null && Services.World.ActiveRoom != null)
		{
			List<string> walls = new List<string>();
			// Walls are the RectColliders under the room, listed by their collision tags. Counted
			// collapses equal tags, so "Block x12" stands for twelve block colliders.
			foreach (Core.Collision.RectCollider wall in Services.World.ActiveRoom.Transform.GetComponentsInChildren<Core.Collision.RectCollider>())
			{
				walls.Add(wall.CollisionTags.ToString());
			}
			List<string> objects = new List<string>();
			foreach (World.Interfaces.IStaticRoomObject staticObject in Services.World.ActiveRoomID.Data.StaticObjects)
			{
				World.Implementations.StaticRoomObject created = staticObject as World.Implementations.StaticRoomObject;
				// Static objects that have not been created yet have no instance and are skipped.
				if (created != null && created.Instance != null)
				{
					objects.Add(staticObject.Type + " " + created.Tile);
				}
			}
			Console.WriteLine("walls: " + Counted(walls));
			Console.WriteLine("objects: " + (objects.Count == 0 ? "none" : string.Join(", ", objects)));
			List<string> meshes = new List<string>();
			foreach (MeshFilter filter in Services.World.ActiveRoom.Transform.GetComponentsInChildren<MeshFilter>())
			{
				Mesh mesh = filter.sharedMesh;
				if (mesh != null)
				{
					// The triangle array holds three vertex indices per triangle, so 36 indices
					// print as 12 triangles.
					meshes.Add(filter.name + " " + mesh.vertices.Length + " vertices " + mesh.triangles.Length / 3 + " triangles");
				}
			}
			Console.WriteLine("meshes: " + (meshes.Count == 0 ? "none" : string.Join(", ", meshes)));
			PrintPuzzle();
		}
		List<string> sprites = new List<string>();
		// Only sprites loaded through a SpriteResource have a name to print. Others are skipped,
		// as are sprites on inactive objects.
		foreach (PackedSprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(PackedSprite)))
		{
			SpriteResource resource = sprite.myResource as SpriteResource;
			if (sprite.gameObject.activeInHierarchy && resource != null)
			{
				sprites.Add(resource.SpriteName);
			}
		}
		// When no sprite is found the whole line is left out, unlike walls, which print "none".
		if (sprites.Count > 0)
		{
			Console.WriteLine("sprites: " + Counted(sprites));
		}
		Player player = Services.Player;
		// Health and coins are read only once the character has its data.
		if (player != null && player.Character.Data != null)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ittle: tile {0} health {1} coins {2}",
				Core.Utility.Position.ToTilePosition(player.Character.FeetPosition), player.Health, player.Coins));
			PrintIttleAndHUD(player);
		}
		PrintProfileAndMap();
		if (Services.World != null && Services.WorldCamera != null && Services.World.ActiveFloor != null)
		{
			Curtains curtains = Services.WorldCamera.Curtains;
			// The curtains' width is the x scale of the left curtain alone.
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "view: camera {0:0.##},{1:0.##}, curtains {2:0.##} wide, tileset {3}{4}",
				Services.WorldCamera.Position.x, Services.WorldCamera.Position.y, curtains.Left.localScale.x,
				Services.World.ActiveTilesetIndex, Services.World.TransitionActive ? ", in transition" : ""));
		}
		// PrintCameras needs the HUD camera and PrintLight the post-process camera, so both are
		// required.
		if (Services.HUDCamera != null && Services.PostProcessCamera != null)
		{
			PrintCameras();
			PrintLight();
		}
		// PrintEnemies needs the concrete Room for its enemy list. PrintBoss reads the active room
		// too, so it runs under the same check.
		if (Services.World != null && Services.World.ActiveRoom is Room)
		{
			PrintEnemies((Room)Services.World.ActiveRoom);
			PrintBoss();
		}
		if (Services.AudioManager != null && Services.AudioManager.MusicPlayer != null)
		{
			PrintAudio();
		}
		if (Input.Manager.IsValid)
		{
			Console.WriteLine("screen: " + Input.Manager.CurrentLayer + (PauseMenuController.IsShowing ? " (pause menu)" : ""));
		}
		PrintMenus();
		PrintShopAndCutscene();
		// A text is printed when its object is active, its text is not empty, and its renderer is
		// enabled or absent. Newlines become " / " so each text stays on one console line.
		foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
		{
			Renderer drawn = text.GetComponent<Renderer>();
			if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text) && (drawn == null || drawn.enabled))
			{
				Console.WriteLine("text " + text.name + ": " + text.text.Replace("\n", " / "));
			}
		}
	}

	// What Ittle does (her animation, facing, invincible, knocked back, dying, her portal block's tile) and the HUD: every
	// part it shows (a heart with its quarters, a tool button's picture).
	private static void PrintIttleAndHUD(Player player)
	{
		List<string> state = new List<string> { player.Animator.State + " " + player.Facing };
		if (player.Character.IsInvincible)
			state.Add("invincible");
		if (player.Character.IsKnocked)
			state.Add("knocked back");
		if (player.IsDying)
			state.Add("dying");
		if (player.ActiveTeleportTarget != null)
			state.Add("portal block at " + Core.Utility.Position.ToTilePosition(player.ActiveTeleportTarget.Position));
		Console.WriteLine("ittle does: " + string.Join(", ", state));
		foreach (Projectile shot in UnityEngine.Object.FindObjectsOfType(typeof(Projectile)))
		{
			// A shot in flight has its shadow; a removed one may linger for its particles.
			if (shot.GetComponentInChildren<PackedSprite>() != null)
				Console.WriteLine("shot: " + shot.name + " at " + Core.Utility.Position.ToTilePosition(shot.Collider.Center));
		}
		foreach (IceMirror mirror in UnityEngine.Object.FindObjectsOfType(typeof(IceMirror)))
		{
			if (mirror.IsFrozen)
				Console.WriteLine("ice mirror at " + Core.Utility.Position.ToTilePosition(mirror.Position));
		}

		// A renderer with a PackedSprite prints its current animation. Any other renderer is named
		// after its parent as "parent: name".
		List<string> hud = new List<string>();
		foreach (Renderer renderer in Services.HUD.GetComponentsInChildren<Renderer>())
		{
			if (!renderer.enabled || !renderer.gameObject.activeInHierarchy)
				continue;
			PackedSprite sprite = renderer.GetComponent<PackedSprite>();
			hud.Add(sprite != null ? renderer.name + " " + Playing(sprite) : renderer.transform.parent.name + ": " + renderer.name);
		}
		Console.WriteLine("hud: " + (hud.Count == 0 ? "none" : string.Join(", ", hud)));
	}

	// The open menu layer: its items, the selected one in brackets, each with what it shows (a save slot's parts, a
	// slider's value, a checkmark).
	private static void PrintMenus()
	{
		// Every active main menu layer is listed. Its selected item is the one the layer reports
		// as Selected.
		foreach (MainMenuLayer layer in UnityEngine.Object.FindObjectsOfType(typeof(MainMenuLayer)))
		{
			if (!layer.gameObject.activeInHierarchy)
				continue;
			List<string> items = new List<string>();
			foreach (MainMenuSelectable item in layer.GetComponentsInChildren<MainMenuSelectable>())
				items.Add(MenuItem(item, item == layer.Selected));
			Console.WriteLine("menu: " + layer.name + ": " + string.Join(", ", items));
		}
		PauseMenuController pause = (PauseMenuController)UnityEngine.Object.FindObjectOfType(typeof(PauseMenuController));
		// _NUM as the pause layer means no pause layer is open. The selected item is the one at
		// the layer's X and Y cursor.
		if (pause != null && pause.Layer != PauseMenuLayer.Layer._NUM && pause.ActualLayer.gameObject.activeInHierarchy)
		{
			List<string> items = new List<string>();
			foreach (PauseMenuSelectable item in pause.ActualLayer.GetComponentsInChildren<PauseMenuSelectable>())
				items.Add(MenuItem(item, item.X == pause.ActualLayer.X && item.Y == pause.ActualLayer.Y));
			Console.WriteLine("menu: pause " + pause.Layer + ": " + string.Join(", ", items));
		}
	}

	// Itan's shop while Ittle is in it: where she stands, the tools (and raft) on their stands, the one she stands at (raised),
	// whether the signs to accept or decline a sale are up, and the fly cutscene. A cutscene: its four portraits (left: Ittle's
	// side, then who she meets) and who speaks.
	private static void PrintShopAndCutscene()
	{
		ItansShoppe shop = Services.World == null ? null : Services.World.ItansShoppe as ItansShoppe;
		if (shop != null && shop.IsInItan)
		{
			Transform container = shop.Ittle.transform.parent;
			List<string> items = new List<string>();
			// Substring(7) drops the seven characters of "Layer2-", so "Layer2-X" prints as "X".
			// Each item is shown with its x position.
			foreach (Transform layer in container.Find("LayersScaler/Layers"))
				if (layer.name.StartsWith("Layer2-") && layer.gameObject.activeInHierarchy)
					items.Add(string.Format(CultureInfo.InvariantCulture, "{0} at {1:0.##}", layer.name.Substring(7), layer.position.x));
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "shop: ittle at {0:0.##}, on display: {1}; selected {2}{3}{4}",
				shop.Ittle.transform.position.x, string.Join(", ", items), shop.SelectedItem,
				container.Find("AcceptRoot").gameObject.activeInHierarchy ? "; accept or decline" : "",
				container.Find("FlyCutscene/Ittle").gameObject.activeInHierarchy ? "; flying" : ""));
		}
		// A null result means the cutscene camera is not active in the scene.
		GameObject cutscene = GameObject.Find("Cutscene Camera");
		if (cutscene != null)
		{
			List<string> portraits = new List<string>();
			foreach (string side in new[] { "Left", "Left Back", "Right", "Right Back" })
			{
				PackedSprite portrait = cutscene.transform.Find(side).GetComponent<PackedSprite>();
				// A CurAnimIndex below 0 means the portrait plays nothing. It prints "-", which
				// also keeps Playing from indexing with -1.
				portraits.Add(portrait.CurAnimIndex >= 0 ? Playing(portrait) : "-");
			}
			Renderer pointer = cutscene.transform.Find("Pointer").GetComponent<Renderer>();
			float x = pointer.transform.localPosition.x;
			// An alpha of 0 means the pointer is hidden and nobody speaks. The sign of x picks the
			// side, and a distance beyond 60 picks the back portrait. For example, x = -80 gives
			// "left back".
			string speaks = pointer.material.color.a == 0f ? "nobody" : (x < 0 ? "left" : "right") + (Mathf.Abs(x) > 60f ? " back" : "");
			// Portraits come in the order of the side array: the two left ones before the bar, the
			// two right ones after it.
			Console.WriteLine("cutscene: " + portraits[0] + ", " + portraits[1] + " | " + portraits[2] + ", " + portraits[3] + "; " + speaks + " speaks");
		}
	}

	/// <summary>
	/// One menu item as "name (parts)", in brackets when selected. "Selector" children are skipped
	/// so the highlight is not listed as a part. A child is shown as the first of text, slider
	/// value or checkmark it has, else by its name.
	/// </summary>
	private static string MenuItem(Component item, bool selected)
	{
		List<string> parts = new List<string>();
		foreach (Transform child in item.transform)
		{
			if (!child.gameObject.activeInHierarchy || child.name == "Selector")
				continue;
			TextMesh text = child.GetComponent<TextMesh>();
			PauseMenuSlider slider = child.GetComponent<PauseMenuSlider>();
			PauseMenuCheckmark checkmark = child.GetComponent<PauseMenuCheckmark>();
			if (text != null)
				parts.Add(child.name + " " + text.text);
			else if (slider != null)
				parts.Add(slider.value.ToString("0.0", CultureInfo.InvariantCulture));
			else if (checkmark != null)
				parts.Add(checkmark.GetComponent<Renderer>().enabled ? "on" : "off");
			else
				parts.Add(child.name);
		}
		string shown = item.name + (parts.Count > 0 ? " (" + string.Join(", ", parts) + ")" : "");
		return selected ? "[" + shown + "]" : shown;
	}

	// The music: each track that sounds and how; the reverb on the world camera;
	// every sound source with its volume, and whether it plays (the music's are bg_<clip>).
	private static void PrintAudio()
	{
		List<string> music = new List<string>();
		// Waiting tracks do not sound and are skipped. Fading tracks are marked.
		foreach (KeyValuePair<string, Tracks.Base> track in Services.AudioManager.MusicPlayer.Tracks)
		{
			Tracks.Base.State state = track.Value.CurrentState;
			if (state != Tracks.Base.State.Waiting)
				music.Add(track.Key + (state == Tracks.Base.State.FadeIn ? " fading in" : state == Tracks.Base.State.FadeOut ? " fading out" : ""));
		}
		AudioReverbZone reverb = Services.WorldCamera == null ? null : Services.WorldCamera.GetComponentInChildren<AudioReverbZone>();
		Console.WriteLine("music: " + (music.Count == 0 ? "none" : string.Join(", ", music)) + (reverb == null ? "" : "; reverb " + reverb.name.Replace("(Clone)", "")));
		List<string> sources = new List<string>();
		foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType(typeof(AudioSource)))
		{
			sources.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##}{2}", source.name, source.volume, source.isPlaying ? "" : " (stopped)"));
		}
		// Ordinal sorting keeps the list order independent of the order objects are found in and
		// of the culture.
		sources.Sort(StringComparer.Ordinal);
		Console.WriteLine("audio: " + (sources.Count == 0 ? "none" : string.Join(", ", sources)));
	}

	// The room's trigger groups (on or off) and its puzzle objects: triggers, doors, push blocks (where they are now),
	// bombs and bomb blocks (standing while Ittle could not stand on their tile).
	private static void PrintPuzzle()
	{
		World.RoomSetupData data = Services.World.ActiveRoomID.Data;
		List<string> parts = new List<string>();
		foreach (World.Interfaces.ITriggerGroup group in data.TriggerGroups)
		{
			// The monster trigger group is left out. Its state shows through the monster doors in
			// PrintEnemies.
			if (group != data.MonsterTriggerGroup)
				parts.Add("group " + group.GroupID + (group.IsAllTriggersOn ? " on" : " off"));
		}
		foreach (World.Interfaces.IStaticRoomObject staticObject in data.StaticObjects)
		{
			World.Implementations.StaticRoomObject created = staticObject as World.Implementations.StaticRoomObject;
			object instance = created == null ? null : created.Instance;
			string name = staticObject.Type + " " + (created == null ? null : created.Tile.ToString());
			World.Interfaces.ITriggerObject trigger = instance as World.Interfaces.ITriggerObject;
			if (trigger != null)
				parts.Add(name + (trigger.Trigger.IsActivated ? " on" : " off"));
			else if (instance is NewDoor door && door.DoorType != World.DoorType.Open)
				parts.Add(name + " " + door.DoorType + (door.IsOpen ? " open" : " closed"));
			else if (instance is PushBlock block)
				parts.Add("PushBlock at " + Core.Utility.Position.ToTilePosition(block.Position2D.Position) + (block.GetComponent<Pushable>().IsFrozen ? " ice" : ""));
			else if (instance is Bomb bomb)
				parts.Add(name + " " + (bomb.IsDestroying ? "gone" : Playing(bomb.Sprite.PackedSprite)));
			else if (instance is BombBlock)
				parts.Add(name + (Core.Collision.CollisionManager.CanColliderBeHere(Services.Player.Character.Collider, created.Tile) ? " gone" : " standing"));
		}
		if (parts.Count > 0)
		{
			Console.WriteLine("puzzle: " + string.Join(", ", parts));
		}
	}

	// What Ittle has gained (paper pieces, maps, tools, the rooms whose chest is open) and, while it is shown, the map:
	// its floor, whether it zooms in, the explored rooms of the 7 x 7 it shows and the room each marker is drawn on.
	private static void PrintProfileAndMap()
	{
		Profile profile = Services.ProfileManager == null ? null : Services.ProfileManager.ActiveProfile;
		if (profile == null || Services.World == null)
			return;
		List<string> gained = new List<string> { "paper pieces " + profile.PaperPieces, "maps " + profile.NumMaps };
		if (profile.FireSwordUnlocked.Value)
			gained.Add("fire sword");
		if (profile.IceWandUnlocked.Value)
			gained.Add("ice wand");
		if (profile.PortalWandUnlocked.Value)
			gained.Add("portal wand");
		if (profile.FireSwordBought.Value)
			gained.Add("fire sword bought");
		if (profile.PortalWandBought.Value)
			gained.Add("portal wand bought");
		if (profile.IceWandBought.Value)
			gained.Add("ice wand bought");
		if (profile.GotArtifact.Value)
			gained.Add("artifact");
		// Cutscenes print numbered from 1 while IsCutsceneWatched takes a 0-based index: cutscene
		// 1 is index 0, and indices 0 to 39 are checked.
		for (int i = 1; i <= 40; i++)
			if (profile.IsCutsceneWatched(i - 1))
				gained.Add("cutscene " + i + " seen");
		foreach (RoomVariable<bool> chest in profile.Chests)
			gained.Add("chest open in " + chest.ZoneID + " " + chest.FloorIndex + " " + chest.RoomX + "," + chest.RoomY);
		Console.WriteLine("profile: " + string.Join(", ", gained));

		Map map = Services.HUD.Map;
		Transform quad = map.transform.Find("Map Quad");
		if (quad == null || map.IsHidden)
			return;
		List<string> explored = new List<string>();
		foreach (Renderer hidden in quad.Find("Hide Objects").GetComponentsInChildren<Renderer>())
		{
			string[] index = hidden.name.Split('-');
			// A hide object's second and third dash-separated parts are its column and row, and
			// the third must parse as an integer. Rows are flipped on a 7-row map, so parts 2 and
			// 0 print as "2,6". Only disabled hide objects, whose room shows, count as explored.
			if (!hidden.enabled)
				explored.Add(index[1] + "," + (6 - int.Parse(index[2])));
		}
		// The y of the quad's third vertex is taken as the map's height. Marker y positions are
		// divided by it.
		float height = quad.GetComponent<MeshFilter>().mesh.vertices[2].y;
		List<string> markers = new List<string>();
		foreach (PackedSprite marker in quad.GetComponentsInChildren<PackedSprite>())
		{
			Vector3 at = marker.transform.localPosition;
			// Marker x spans 0 to 1 over 7 columns, and y is flipped against the height. x = 0.5
			// gives column 3, and y = height/4 gives row floor(0.75 * 7) = 5.
			markers.Add(Playing(marker) + " in room " + Mathf.FloorToInt(at.x * 7) + "," + Mathf.FloorToInt((1 - at.y / height) * 7));
		}
		Camera zoom = map.GetComponentInChildren<Camera>();
		Texture texture = quad.GetComponent<Renderer>().material.mainTexture;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "map: {0} floor {1}, texture {5}, {2}; explored rooms {3}; markers: {4}",
			Services.World.ActiveZone.Name, Services.World.ActiveFloor.Index,
			zoom.enabled ? string.Format(CultureInfo.InvariantCulture, "zoomed in at {0:0.##},{1:0.##}", zoom.transform.localPosition.x, zoom.transform.localPosition.y) : "whole floor",
			string.Join(" ", explored), string.Join(", ", markers), texture == null ? "none" : texture.name));
	}

	// The cameras as the screen size sets them: the HUD camera's view (its orthographic size and width), the picture it
	// shows (the render texture and the plane it is drawn on) and where the time display is anchored.
	private static void PrintCameras()
	{
		HUDCamera hud = Services.HUDCamera;
		Camera camera = hud.GetComponent<Camera>();
		// The scale is multiplied by 10 and read on x and z, taking the render plane as a mesh 10
		// units a side lying in its local XZ.
		Vector3 plane = hud.transform.Find("Render Plane").localScale * 10f;
		Vector3 time = hud.transform.Find("Time").position;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
			"cameras: screen {0}x{1}, hud view {2:0.##} x {3:0.##}, picture {4}x{5} ({6}) on a plane {7:0.##} x {8:0.##}, time display {9} at {10:0.##},{11:0.##}",
			Screen.width, Screen.height, camera.orthographicSize * 2f * camera.aspect, camera.orthographicSize * 2f, hud.RenderTexture.width,
			hud.RenderTexture.height, hud.AspectRatio, plane.x, plane.z, hud.TimeDisplayer ? "on" : "off", time.x, time.y));
	}

	// The post-process overlay: the light camera's texture it draws, the room's lighting index and the mix the overlay
	// took from it, its fade (1: fully shown) and flash. Then for each light source of the room (a fire basin's) whether it is on, its intensity
	// and the light map around it: the red of each tile's colour x100, a row of tiles a line ("-": outside the room).
	private static void PrintLight()
	{
		Core.Animation.Overlay overlay = Services.PostProcessCamera.Overlay;
		bool inRoom = Services.World != null && Services.World.ActiveRoom != null;
		// The active room must be a Room here; the cast throws otherwise.
		LightMap lightMap = inRoom ? ((Room)Services.World.ActiveRoom).LightMap : null;
		Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "light: texture {0}, room lighting {1}, overlay mix {2}, fade {3:0.##}, flash {4:0.##}",
			overlay.Texture == null ? "none" : overlay.Texture.width + "x" + overlay.Texture.height, inRoom ? lightMap.LightingIndex.ToString(CultureInfo.InvariantCulture) : "none",
			overlay.Lighting == null ? "none" : overlay.Lighting.Mix.ToString(CultureInfo.InvariantCulture), overlay.Multiplier, overlay.FlashStrength));
		if (!inRoom)
			return;

		World.RoomSetupData data = Services.World.ActiveRoomID.Data;
		// Light sources hold room-local tiles. Adding the room's corner tile prints them as world
		// tiles.
		Core.Point roomCorner = Core.Utility.Position.ToTilePositionFromRoom(data.Index);
		foreach (World.Interfaces.IStaticRoomObject staticObject in data.StaticObjects)
		{
			Component instance = (staticObject as World.Implementations.StaticRoomObject)?.Instance as Component;
			LightSource source = instance == null ? null : instance.GetComponent<LightSource>();
			if (source == null || !source.IsCreated)
				continue;
			// The grid reaches one tile past the radius, so radius 2 prints a 7 x 7 block of
			// tiles.
			int reach = source.Radius + 1;
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "light {0} {1},{2} {3}, intensity {4:0.##}; red x100 of tiles {5}..{6}, {7}..{8}:",
				staticObject.Type, roomCorner.X + source.X, roomCorner.Y + source.Y, source.IsActive ? "on" : "off", source.Intensity,
				roomCorner.X + source.X - reach, roomCorner.X + source.X + reach, roomCorner.Y + source.Y - reach, roomCorner.Y + source.Y + reach));
			for (int y = source.Y - reach; y <= source.Y + reach; y++)
			{
				List<string> row = new List<string>();
				for (int x = source.X - reach; x <= source.X + reach; x++)
				{
					// Bounds are room-local. Tiles outside the room print as "  -", the same
					// three-character width as a padded value.
					bool inside = x >= 0 && y >= 0 && x < data.Width && y < data.Height;
					// A red of 0.456 rounds to 46 and pads to " 46".
					row.Add(inside ? Math.Round(lightMap.GetColorAt(new Core.Point(x, y)).r * 100).ToString(CultureInfo.InvariantCulture).PadLeft(3) : "  -");
				}
				Console.WriteLine("  " + string.Join(" ", row));
			}
		}
	}

	// Each enemy of the room (its tile, health, what it does and its sprite's animation), the hearts on the floor, the
	// magma balls in flight, whether the room's monster doors are open and the particle effects shown.
	private static void PrintEnemies(Room room)
	{
		foreach (Enemy enemy in room.Enemies)
		{
			List<string> state = new List<string>();
			if (enemy.Character.Data != null)
				state.Add("health " + enemy.Character.Health);
			state.Add(enemy.IsAlive ? "alive" : "dead");
			if (enemy.IsFrozen)
				state.Add("frozen");
			if (enemy.Character.IsKnocked)
				state.Add("knocked back");
			PackedSprite sprite = enemy.GetComponentInChildren<PackedSprite>();
			// Playing indexes the animations with CurAnimIndex, so the index must be 0 or more.
			if (sprite != null && sprite.gameObject.activeInHierarchy && sprite.CurAnimIndex >= 0)
				state.Add("playing " + Playing(sprite));
			Console.WriteLine("enemy: " + enemy.GetType().Name + " at " + Core.Utility.Position.ToTilePosition(enemy.Character.Collider.Center) + ", " + string.Join(", ", state));
		}
		foreach (MonoBehaviour thing in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			// Heart and MagmaBall are internal to the game.
			string name = thing.GetType().Name == "MagmaBall" ? "magma ball" : thing.GetType().Name == "Heart" ? "heart" : null;
			if (name != null)
				Console.WriteLine(name + " at " + Core.Utility.Position.ToTilePosition(Position2D.FromVector3(thing.transform.position)));
		}
		foreach (NewDoor door in UnityEngine.Object.FindObjectsOfType(typeof(NewDoor)))
		{
			// Only monster doors are listed. Other doors appear in the puzzle line.
			if (door.DoorType == World.DoorType.Monster)
				Console.WriteLine("monster door at " + Core.Utility.Position.ToTilePosition(door.WorldPosition) + ": " + (door.IsOpen ? "open" : "shut"));
		}
		List<string> effects = new List<string>();
		foreach (UnityEngine.ParticleSystem effect in UnityEngine.Object.FindObjectsOfType(typeof(UnityEngine.ParticleSystem)))
		{
			effects.Add(effect.name);
		}
		if (effects.Count > 0)
		{
			Console.WriteLine("effects: " + Counted(effects));
		}
	}

	// The boss of the room: whether its intro runs, MechaItan's phase, the orbs that burn round TheLichousTurnip; the enemies
	// it brought into the room and its bombs.
	private static void PrintBoss()
	{
		// The current boss may not be an Enemy. The cast then gives null and only the boss's
		// enemies and bombs are listed.
		Enemy boss = Enemy.CurrentBoss as Enemy;
		if (boss != null)
		{
			List<string> state = new List<string> { Enemy.CurrentBoss.IntroCutsceneDone ? "intro done" : "intro" };
			if (boss is MechaItan)
				state.Add("phase " + ((MechaItan)boss).CurrentPhase);
			if (boss is TheLichousTurnip)
				state.Add("orbs burning " + Array.FindAll(boss.GetComponentsInChildren<UnityEngine.ParticleSystem>(), p => p.name.StartsWith("Orb") && p.isPlaying).Length);
			Console.WriteLine("boss: " + boss.GetType().Name + ", " + string.Join(", ", state));
		}
		foreach (Enemy enemy in UnityEngine.Object.FindObjectsOfType(typeof(Enemy)))
		{
			if (enemy.SpawnedByBoss)
				Console.WriteLine("boss's enemy: " + enemy.GetType().Name + " at " + Core.Utility.Position.ToTilePosition(enemy.Character.Collider.Center) + (enemy.IsAlive ? ", alive" : ", dead"));
		}
		foreach (Bomb bomb in UnityEngine.Object.FindObjectsOfType(typeof(Bomb)))
		{
			// A bomb that is not one of the room's static objects counts as the boss's. With no
			// static objects, TrueForAll is true and every live bomb is listed.
			if (bomb.Sprite != null && !bomb.IsDestroying && Services.World.ActiveRoom.RoomID.Data.StaticObjects.TrueForAll(o => (o as World.Implementations.StaticRoomObject).Instance != (object)bomb))
				Console.WriteLine("boss's bomb at " + Core.Utility.Position.ToTilePosition(Position2D.FromVector3(bomb.transform.position)) + ", " + Playing(bomb.Sprite.PackedSprite));
		}
	}

	/// <summary>
	/// The sprite must be playing an animation. A CurAnimIndex of -1 throws here.
	/// </summary>
	private static string Playing(PackedSprite sprite)
	{
		return sprite.animations[sprite.CurAnimIndex].name;
	}

	// "A x2, B" for the names A, B, A, in name order.
	private static string Counted(List<string> names)
	{
		// Ordinal order keeps the output the same across cultures.
		SortedDictionary<string, int> counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
		foreach (string name in names)
		{
			int count;
			// A missing name leaves count at 0, so its first occurrence stores 1.
			counts.TryGetValue(name, out count);
			counts[name] = count + 1;
		}
		List<string> parts = new List<string>();
		foreach (KeyValuePair<string, int> pair in counts)
		{
			parts.Add(pair.Value == 1 ? pair.Key : pair.Key + " x" + pair.Value);
		}
		return parts.Count == 0 ? "none" : string.Join(", ", parts);
	}
}
