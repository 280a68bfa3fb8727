using UnityEngine;

// The game's start for Itan's shop: the container prefab that ItansShoppe loads from Constants.ItansShoppe.ContainerResource.
// The shop is a side view, Ittle walking from x -3.5 to 5 along its floor: the fire sword, portal wand and ice wand on
// their stands at x -0.5, 1.5 and 3.5 (the raft takes the stand of the first tool sold), Itan behind his counter, the
// spring that launches Ittle, its camera and fader, the signs to accept or decline a sale, and the fly cutscene.
public static class ShopPrefabs
{
	public static void Register()
	{
		GameObject container = EngineHost.BuildPrefab("ItansShoppe", go =>
		{
			Transform layers = Scenes.Add<Transform>(Scenes.Add<Transform>(go, "LayersScaler").gameObject, "Layers");
			for (int i = 1; i <= 7; i++)
				Scenes.Drawn(layers.gameObject, "Layer" + i);
			Item(layers, "Layer2-Sword", -0.5f);
			Item(layers, "Layer2-Portal", 1.5f);
			Item(layers, "Layer2-Ice", 3.5f);
			Item(layers, "Layer2-Raft", 0f);
			Itan(layers);

			ItanPlayer ittle = Scenes.Add<ItanPlayer>(go, "ItanPlayer");
			ittle.transform.localPosition = new Vector3(-3.5f, -1.5f, -1f);
			Scenes.Set(ittle, new object[]
			{
				"_packedSprite", Scenes.Sprite("ShopIttle", ittle.transform, "Ittle"),
				"_woodStepSounds", new[] { Prefabs.Sound("ItanWoodStep") },
				"_fireSword", Tool(ittle, "FireSword"),
				"_portalWand", Tool(ittle, "PortalWand"),
				"_iceWand", Tool(ittle, "IceWand"),
				"_launchSound", Prefabs.Sound("ItanLaunch"),
			});

			Scenes.Sprite("Spring", go.transform, "Spring");
			Camera camera = Scenes.Add<Camera>(go, "ItanCamera");
			camera.orthographic = true;
			camera.orthographicSize = 3f;
			camera.transform.localPosition = new Vector3(0.5f, 0f, -10f);
			Scenes.Drawn(go, "Fader");
			Scenes.Drawn(go, "AcceptRoot").transform.localPosition = new Vector3(0f, 1.5f, -2f);
			Scenes.Drawn(go, "DeclineRoot").transform.localPosition = new Vector3(2f, 1.5f, -2f);
			FlyCutscene(go);
			TouchScenes.Shop(go);
		});
		EngineHost.RegisterPrefab(Core.Constants.ItansShoppe.ContainerResource, container);
	}

	// A tool on its stand, as small as ItansShoppe lowers it.
	private static void Item(Transform layers, string name, float x)
	{
		GameObject item = Scenes.Drawn(layers.gameObject, name);
		item.transform.localPosition = new Vector3(x, -1.75f, 0f);
		item.transform.localScale = new Vector3(0.725f, 1.3f, 1f);
	}

	// Itan, with the speech bubble of his pitches.
	private static void Itan(Transform layers)
	{
		ItanItan itan = Scenes.Add<ItanItan>(layers.gameObject, "Layer1-Itan");
		itan.transform.localPosition = new Vector3(1.5f, 0.5f, 0f);
		SpeechBubble bubble = Scenes.Add<SpeechBubble>(itan.gameObject, "Speech Bubble");
		bubble.transform.localPosition = new Vector3(0f, 2f, -1f);
		Scenes.Set(bubble, new object[] { "_text", Scenes.Text(bubble.gameObject, "Itan Text"), "_tail", Scenes.Add<Transform>(bubble.gameObject, "Tail") });
		Scenes.Set(itan, new object[] { "_packedSprite", Scenes.Sprite("Itan", itan.transform, "Itan"), "_speechBubble", bubble });
	}

	// A tool Ittle drops when the spring launches her: hidden until it falls.
	private static PackedSprite Tool(ItanPlayer ittle, string tool)
	{
		PackedSprite sprite = Scenes.Sprite("ShopTool", ittle.transform, tool);
		sprite.GetComponent<Renderer>().enabled = false;
		return sprite;
	}

	// The flight over the island's map to the zone of the tool, with its own camera.
	private static void FlyCutscene(GameObject go)
	{
		ItanFlyCutscene fly = Scenes.Add<ItanFlyCutscene>(go, "FlyCutscene");
		Camera camera = Scenes.Add<Camera>(fly.gameObject, "Fly Camera");
		camera.orthographic = true;
		camera.orthographicSize = 3f;
		Scenes.Set(fly, new object[]
		{
			"_worldGraphic", Scenes.Drawn(fly.gameObject, "World Graphic").GetComponent<MeshRenderer>(),
			"_ittleDew", Scenes.Sprite("Flyer", fly.transform, "Ittle"),
			"_tippsie", Scenes.Sprite("Flyer", fly.transform, "Tippsie"),
			"_camera", camera,
			"_flyToForest", Prefabs.Sound("FlyToForest"),
			"_flyToTemple", Prefabs.Sound("FlyToTemple"),
			"_flyToVolcano", Prefabs.Sound("FlyToVolcano"),
		});
	}
}
