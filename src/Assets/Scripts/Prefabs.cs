using System.Collections.Generic;
using System.Globalization;
using Core.Collision;
using UnityEngine;
using World.Settings;

// The game's prefabs, built as Unity's importer builds them from the prefab files: the ones loaded by resource path
// are registered with the engine, the ones that scenes hold are handed to the fields that hold them.
public static class Prefabs
{
	// Each sprite of Resources/Sprites.txt as Resources/Sprites/<name>, and the effects the rooms load.
	public static void Register()
	{
		List<string[]> definition = null;
		foreach (string[] words in SpriteResource.DataLines)
		{
			if (words[0] == "sprite")
			{
				RegisterSprite(definition);
				definition = new List<string[]> { words };
			}
			else if (words[0] == "anim")
			{
				definition.Add(words);
			}
		}
		RegisterSprite(definition);

		UnityEngine.ParticleSystem sand = Build("Sand Particle", go => go.AddComponent<UnityEngine.ParticleSystem>()).GetComponent<UnityEngine.ParticleSystem>();
		EngineHost.RegisterPrefab("Rooms/FX/mainpath1_particle", Build("mainpath1_particle", go => Scenes.Set(go.AddComponent<WorldParticle>(), "_particlePrefab", sand)));
	}

	// The room-object prefabs of WorldFactorySettings, one for each ObjectType the world data uses.
	public static PrefabListItem[] RoomObjects()
	{
		WallShadow wallShadow = Build("Wall Shadow", go => go.AddComponent<WallShadow>()).GetComponent<WallShadow>();
		Renderer floor = Build("Floor", go => Drawn(go.AddComponent<MeshRenderer>())).GetComponent<Renderer>();
		AudioSource[] unlockSounds = { Sound("TriggerUnlock") };
		GameObject room = Build("Room", go =>
		{
			LightMap lightMap = Scenes.Add<LightMap>(go, "Light Map");
			Drawn(lightMap.gameObject.AddComponent<MeshRenderer>());
			WallShadowMap wallShadowMap = Scenes.Add<WallShadowMap>(go, "Wall Shadows");
			Scenes.Set(wallShadowMap, "_shadowPrefab", wallShadow);
			Scenes.Set(go.AddComponent<Room>(), new object[]
			{
				"_lightMap", lightMap,
				"_wallShadowMap", wallShadowMap,
				"_floorPrefab", floor,
				"_triggerUnlockSounds", unlockSounds,
			});
		});

		Player player = Build("Ittle", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			body.ChangeTags(CollisionTags.Player | CollisionTags.Character, CollisionTags.Wall | CollisionTags.Block);
			Scenes.Set(go.AddComponent<Character>(), "_bodyCollider", body);
			Scenes.Set(go.AddComponent<Player>(), new object[]
			{
				"_stick", Weapon<Stick>(go, "Stick"),
				"_fireSword", Weapon<FireSword>(go, "Fire Sword"),
				"_iceWand", Scenes.Add<IceWand>(go, "Ice Wand"),
				"_teleportWand", Scenes.Add<TeleportWand>(go, "Portal Wand"),
				"_teleportTarget", Scenes.Add<TeleportWandTarget>(go, "Portal Block"),
			});
		}).GetComponent<Player>();

		GameObject playerSpawn = Build("Player Spawn", go => Scenes.Set(go.AddComponent<PlayerSpawn>(), "_playerPrefab", player));
		GameObject animatedTile = Build("Animated Tile", go => go.AddComponent<AnimatedTile>());
		GameObject block = Build("Block", go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			body.CollisionTags = CollisionTags.Block;
			Scenes.Set(go.AddComponent<Block>(), "_bodyCollider", body);
		});

		return new PrefabListItem[]
		{
			room.GetComponent<Room>(),
			playerSpawn.GetComponent<PlayerSpawn>(),
			animatedTile.GetComponent<AnimatedTile>(),
			block.GetComponent<Block>(),
			Door<NewDoor>("Door"),
			Door<ZoneDoor>("Zone Door"),
			Build("Stair", go => go.AddComponent<NewStair>()).GetComponent<NewStair>(),
			Warp(),
			PressurePad(),
		};
	}

	private static T Door<T>(string name) where T : NewDoor
	{
		return Build(name, go =>
		{
			RectCollider body = go.AddComponent<RectCollider>();
			body.CollisionTags = CollisionTags.Wall;
			Scenes.Set(go.AddComponent<T>(), "_bodyCollider", body);
		}).GetComponent<T>();
	}

	private static Warp Warp()
	{
		AudioSource[] sounds = { Sound("Warp") };
		return Build("Warp", go => Scenes.Set(go.AddComponent<Warp>(), "_warpSounds", sounds)).GetComponent<Warp>();
	}

	private static PressurePad PressurePad()
	{
		AudioSource[] onSounds = { Sound("PressurePadOn") };
		AudioSource[] offSounds = { Sound("PressurePadOff") };
		return Build("Pressure Pad", go =>
		{
			RectCollider trigger = go.AddComponent<RectCollider>();
			trigger.ChangeTags(CollisionTags.Plate, CollisionTags.Player | CollisionTags.Block);
			go.AddComponent<Animation>();
			Scenes.Set(go.AddComponent<PressurePad>(), new object[]
			{
				"_triggerCollider", trigger,
				"_glowParent", Scenes.Add<Transform>(go, "Glow"),
				"_stepOnSounds", onSounds,
				"_stepOffSounds", offSounds,
			});
		}).GetComponent<PressurePad>();
	}

	// The particle systems ParticleSystemManager makes by name.
	public static GameObject[] ParticleSystems(params string[] names)
	{
		GameObject[] systems = new GameObject[names.Length];
		for (int i = 0; i < names.Length; i++)
		{
			systems[i] = Build(names[i], go => go.AddComponent<UnityEngine.ParticleSystem>());
		}
		return systems;
	}

	public static Sparkle Sparkle()
	{
		AudioSource[] sounds = { Sound("Sparkle") };
		return Build("Sparkle", go => Scenes.Set(go.AddComponent<Sparkle>(), "_sparksSounds", sounds)).GetComponent<Sparkle>();
	}

	private static GameObject Build(string name, System.Action<GameObject> build)
	{
		return EngineHost.BuildPrefab(name, build);
	}

	// A sound prefab playing Resources/Sounds/<name>.
	private static AudioSource Sound(string name)
	{
		AudioClip clip = Resources.Load("Sounds/" + name, typeof(AudioClip)) as AudioClip;
		return Build(name, go => go.AddComponent<AudioSource>().clip = clip).GetComponent<AudioSource>();
	}

	// A renderer with its own blank material, as the prefab file gives it.
	private static void Drawn(Renderer renderer)
	{
		renderer.sharedMaterial = new Material();
		renderer.sharedMaterial.name = renderer.name;
	}

	private static T Weapon<T>(GameObject player, string name) where T : MeleeWeapon
	{
		T weapon = Scenes.Add<T>(player, name);
		Scenes.Set(weapon, "_hitBox", Scenes.Add<RectCollider>(weapon.gameObject, "Hit Box"));
		return weapon;
	}

	private static void RegisterSprite(List<string[]> definition)
	{
		if (definition == null)
			return;

		string name = definition[0][1];
		EngineHost.RegisterPrefab(SpriteResource.Folder + name, Build(name, go =>
		{
			PackedSprite sprite = go.AddComponent<PackedSprite>();
			Drawn(sprite.GetComponent<Renderer>());
			sprite.SetSize(Float(definition[0][2]), Float(definition[0][3]));

			UVAnimation[] animations = new UVAnimation[definition.Count - 1];
			for (int i = 0; i < animations.Length; i++)
			{
				string[] words = definition[i + 1];
				int last = words.Length - 1;
				int frameCount = int.Parse(words[last - 2], CultureInfo.InvariantCulture);
				Rect[] frames = new Rect[frameCount];
				for (int f = 0; f < frameCount; f++)
				{
					frames[f] = new Rect(f / (float)frameCount, 0f, 1f / frameCount, 1f);
				}
				animations[i] = new UVAnimation
				{
					name = string.Join(" ", words, 1, last - 3),
					index = i,
					frames = frames,
					framerate = Float(words[last - 1]),
					loopCycles = words[last] == "loop" ? -1 : 0
				};
			}
			sprite.animations = animations;
		}));
	}

	private static float Float(string s)
	{
		return float.Parse(s, CultureInfo.InvariantCulture);
	}
}
