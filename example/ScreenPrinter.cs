// Prints the screen of this project on `show`: frame, scene, room (its walls, objects and the sprites shown), Ittle,
// music, the open screen and every active text.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

internal static class ScreenPrinter
{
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
			foreach (Core.Collision.RectCollider wall in Services.World.ActiveRoom.Transform.GetComponentsInChildren<Core.Collision.RectCollider>())
			{
				walls.Add(wall.CollisionTags.ToString());
			}
			List<string> objects = new List<string>();
			foreach (World.Interfaces.IStaticRoomObject staticObject in Services.World.ActiveRoomID.Data.StaticObjects)
			{
				World.Implementations.StaticRoomObject created = staticObject as World.Implementations.StaticRoomObject;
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
					meshes.Add(filter.name + " " + mesh.vertices.Length + " vertices " + mesh.triangles.Length / 3 + " triangles");
				}
			}
			Console.WriteLine("meshes: " + (meshes.Count == 0 ? "none" : string.Join(", ", meshes)));
		}
		List<string> sprites = new List<string>();
		foreach (PackedSprite sprite in UnityEngine.Object.FindObjectsOfType(typeof(PackedSprite)))
		{
			SpriteResource resource = sprite.myResource as SpriteResource;
			if (sprite.gameObject.activeInHierarchy && resource != null)
			{
				sprites.Add(resource.SpriteName);
			}
		}
		if (sprites.Count > 0)
		{
			Console.WriteLine("sprites: " + Counted(sprites));
		}
		Player player = Services.Player;
		if (player != null && player.Character.Data != null)
		{
			Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "ittle: tile {0} health {1} coins {2}",
				Core.Utility.Position.ToTilePosition(player.Character.FeetPosition), player.Health, player.Coins));
			PrintIttleAndHUD(player);
		}
		if (Services.World != null && Services.World.ActiveRoom is Room)
		{
			PrintEnemies((Room)Services.World.ActiveRoom);
		}
		if (Services.AudioManager != null && Services.AudioManager.MusicPlayer != null)
		{
			List<string> playing = new List<string>();
			foreach (KeyValuePair<string, Tracks.Base> track in Services.AudioManager.MusicPlayer.Tracks)
			{
				if (track.Value.IsOngoing)
				{
					playing.Add(track.Key);
				}
			}
			Console.WriteLine("music: " + (playing.Count == 0 ? "none" : string.Join(", ", playing)));
		}
		if (Input.Manager.IsValid)
		{
			Console.WriteLine("screen: " + Input.Manager.CurrentLayer + (PauseMenuController.IsShowing ? " (pause menu)" : ""));
		}
		foreach (TextMesh text in UnityEngine.Object.FindObjectsOfType(typeof(TextMesh)))
		{
			if (text.gameObject.activeInHierarchy && !string.IsNullOrEmpty(text.text))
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

		List<string> hud = new List<string>();
		foreach (Renderer renderer in Services.HUD.GetComponentsInChildren<Renderer>())
		{
			if (!renderer.enabled || !renderer.gameObject.activeInHierarchy)
				continue;
			PackedSprite sprite = renderer.GetComponent<PackedSprite>();
			hud.Add(sprite != null ? renderer.name + " " + sprite.animations[sprite.CurAnimIndex].name : renderer.transform.parent.name + ": " + renderer.name);
		}
		Console.WriteLine("hud: " + (hud.Count == 0 ? "none" : string.Join(", ", hud)));
	}

	// Each enemy of the room (its tile, health, what it does and its sprite's animation), the hearts on the floor, the
	// magma balls in flight, the push blocks, the bombs, whether the room's monster doors are open and the particle
	// effects shown.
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
			if (sprite != null && sprite.gameObject.activeInHierarchy && sprite.CurAnimIndex >= 0)
				state.Add("playing " + sprite.animations[sprite.CurAnimIndex].name);
			Console.WriteLine("enemy: " + enemy.GetType().Name + " at " + Core.Utility.Position.ToTilePosition(enemy.Character.Collider.Center) + ", " + string.Join(", ", state));
		}
		foreach (MonoBehaviour thing in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			// Heart and MagmaBall are internal to the game.
			string name = thing.GetType().Name == "MagmaBall" ? "magma ball" : thing.GetType().Name == "Heart" ? "heart" : null;
			if (name != null)
				Console.WriteLine(name + " at " + Core.Utility.Position.ToTilePosition(Position2D.FromVector3(thing.transform.position)));
		}
		foreach (PushBlock block in UnityEngine.Object.FindObjectsOfType(typeof(PushBlock)))
		{
			Console.WriteLine("push block at " + Core.Utility.Position.ToTilePosition(Position2D.FromVector3(block.transform.position)));
		}
		foreach (Bomb bomb in UnityEngine.Object.FindObjectsOfType(typeof(Bomb)))
		{
			Console.WriteLine("bomb at " + Core.Utility.Position.ToTilePosition(Position2D.FromVector3(bomb.transform.position)) + (bomb.IsDestroying ? ", gone" : bomb.IsLit ? ", lit" : ""));
		}
		if (room.Enemies.Count > 0)
		{
			Console.WriteLine("monster doors: " + (room.MonsterTriggerGroup.IsAllTriggersOn ? "open" : "shut"));
		}
		foreach (NewDoor door in UnityEngine.Object.FindObjectsOfType(typeof(NewDoor)))
		{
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

	// "A x2, B" for the names A, B, A, in name order.
	private static string Counted(List<string> names)
	{
		SortedDictionary<string, int> counts = new SortedDictionary<string, int>(StringComparer.Ordinal);
		foreach (string name in names)
		{
			int count;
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
