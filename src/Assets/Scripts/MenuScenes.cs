using UnityEngine;

// The game's start for its menus: the main menu scene "Start" with its layers and items, the title scene "Intro05"
// that the pause menu's quit goes to, and the pause menu and cards that the World scene holds.
public static class MenuScenes
{
	public static void Register()
	{
		EngineHost.RegisterScene("Start", Start);
		EngineHost.RegisterScene("Intro05", Intro);
	}

	private static void Start()
	{
		// Tagged as the start's: Restart, at the end of the game, clears it away before the start screen makes it anew.
		new GameObject("Profile Manager").AddComponent<ProfileManager>().tag = "Startup";
		new GameObject("Main Camera").AddComponent<Camera>().tag = "MainCamera";

		GameObject menu = new GameObject("Main Menu");
		Scenes.MenuSounds(menu);
		MainMenuController controller = menu.AddComponent<MainMenuController>();

		MainMenuLayer main = Scenes.Add<MainMenuLayer>(menu, "Main");
		Scenes.Set(main, "_firstSelectable", Item(main, "Start Game", 0, 0, "goto Save"));
		Item(main, "Options", 0, -1, "goto Options");
		Item(main, "Quit", 0, -2, "quit");
		Item(main, "Times", 1, 0, "goto Times", MainMenuSelectable.DisableMode.IfNoTimes);
		Item(main, "Cards", 1, -1, "cards", MainMenuSelectable.DisableMode.IfNoCards);
		Item(main, "Leaderboards", 1, -2, "leaderboards", MainMenuSelectable.DisableMode.IfNoLeaderboards);
		Item(main, "Achievements", 1, -3, "achievements", MainMenuSelectable.DisableMode.IfNoLeaderboards);
		// On Android, Google Play's sign-in and, in its place once signed in, the sign-out.
		if (Application.platform == RuntimePlatform.Android)
		{
			Item(main, "Sign In", 0, -3, "signin", MainMenuSelectable.DisableMode.IfAndroidSignedIn);
			Scenes.Set(Item(main, "Sign Out", 0, -3, "signout", MainMenuSelectable.DisableMode.IfAndroidSignedIn), "_reverseDisable", true);
		}

		SelectSaveLayer save = Scenes.Add<SelectSaveLayer>(menu, "Save");
		GameObject[] slots = new GameObject[3];
		for (int i = 0; i < 3; i++)
		{
			slots[i] = Item(save, "Slot " + (i + 1), 0, -i, "play " + (i + 1)).gameObject;
			Item(save, "Delete " + (i + 1), 1, -i, "delete " + (i + 1));
			foreach (string part in new[] { "Ittle", "Fire", "Ice", "Portal", "Heart1", "Heart2", "Heart3", "Heart4" })
			{
				Scenes.Drawn(slots[i], part);
			}
			Scenes.Add<TextMesh>(slots[i], "Time");
		}
		Scenes.Set(save, "saveFileDisplayers", slots);
		Back(save, -3);

		MainMenuTimesScreen times = Scenes.Add<MainMenuTimesScreen>(menu, "Times");
		Scenes.Set(times, new object[]
		{
			"_all", Scenes.Add<TextMesh>(times.gameObject, "All Tools"),
			"_firePortal", Scenes.Add<TextMesh>(times.gameObject, "Fire Sword and Portal Wand"),
			"_fireIce", Scenes.Add<TextMesh>(times.gameObject, "Fire Sword and Ice Wand"),
			"_portalIce", Scenes.Add<TextMesh>(times.gameObject, "Portal Wand and Ice Wand"),
		});
		Back(times, 0);

		MainMenuLayer options = Scenes.Add<MainMenuLayer>(menu, "Options");
		Slider(Item(options, "Music", 0, 0, "music"), PauseMenuSlider.Type.Music);
		Slider(Item(options, "Sound", 0, -1, "sound"), PauseMenuSlider.Type.Sound);
		Checkmark(Item(options, "Show Time", 0, -2, "time"), PauseMenuCheckmark.Type.DisplayText);
		Back(options, -3);

		MainMenuCardScreen cards = Scenes.Add<MainMenuCardScreen>(menu, "Card Screen");
		Scenes.Set(cards, new object[] { "_realCardScreen", CardScreen(cards.gameObject), "_holder", Cards(cards.gameObject) });
		Scenes.Set(controller, new object[] { "_layers", new MainMenuLayer[] { main, save, times, options }, "_cardScreen", cards });
		TouchScenes.Start();
	}

	// The last scene of the intro: a key press goes on to the main menu, whose scene makes the Profile Manager anew.
	private static void Intro()
	{
		Scenes.Set(new GameObject("Intro05").AddComponent<SkipToScene>(), new object[]
		{
			"sceneName", "Start",
			"namedObjectsToDestroy", new[] { "Profile Manager" },
		});
	}

	// The pause menu of the World scene: its start layer and options layer, the card screen and the control help.
	public static void PauseMenu()
	{
		GameObject menu = new GameObject("Pause Menu");
		PauseMenuController controller = menu.AddComponent<PauseMenuController>();

		PauseMenuLayer start = PauseLayer(menu, "Start", "resume");
		Scenes.Set(start, "currentSelectable", PauseItem(start, "Resume", 0, "resume"));
		PauseItem(start, "Options", -1, "goto Options");
		PauseItem(start, "Cards", -2, "showcards");
		PauseItem(start, "Control Help", -3, "controlhelp");
		PauseItem(start, "Reset Room", -4, "reset");
		PauseItem(start, "Quit", -5, "quit");
		TextMesh played = Scenes.Add<TextMesh>(start.gameObject, "Time Played");

		PauseMenuLayer options = PauseLayer(menu, "Options", "goto Start");
		PauseMenuSelectable music = PauseItem(options, "Music", 0, "music");
		Scenes.Set(options, "currentSelectable", music);
		Slider(music, PauseMenuSlider.Type.Music);
		Slider(PauseItem(options, "Sound", -1, "sound"), PauseMenuSlider.Type.Sound);
		Checkmark(PauseItem(options, "Show Time", -2, "time"), PauseMenuCheckmark.Type.DisplayText);
		// On a touch platform, the move controls: the pad's icons, or (checked) the screen; the pad's size while it is drawn.
		if (Platform.HasTouch)
		{
			Checkmark(PauseItem(options, "Move Controls", -3, "touchmove"), PauseMenuCheckmark.Type.MoveControls);
			PauseMenuSelectable dpadScale = PauseItem(options, "D-Pad Size", -4, "dpadscale");
			Scenes.Set(dpadScale, "_disableMode", MainMenuSelectable.DisableMode.IfTouchControl);
			Slider(dpadScale, PauseMenuSlider.Type.DPadScale);
		}
		PauseItem(options, "Back", Platform.HasTouch ? -5 : -3, "goto Start");

		ControlHelpScreen controlHelp = Scenes.Add<ControlHelpScreen>(menu, "Control Help Screen");
		Scenes.Add<TextMesh>(controlHelp.gameObject, "Controls").text = "Arrows: walk\nAttack: stick or fire sword\nIceWand: ice wand\n"
			+ "PortalWand: portal wand\nPortalBlock: portal block\nMap: map\nTippsie: ask Tippsie\nPause: pause";
		Scenes.Set(controller, new object[]
		{
			"layers", new PauseMenuLayer[] { start, options },
			"_cardScreen", CardScreen(menu),
			"_controlHelpScreen", controlHelp,
			"_textMesh", played,
		});
	}

	// The cards of the game, CardN and CardNText in Resources/Strings.txt.
	public static CardHolder Cards(GameObject parent)
	{
		CardHolder holder = Scenes.Add<CardHolder>(parent, "Card Holder");
		CardItem[] cards = new CardItem[GlobalProfile.NUM_CARDS];
		for (int i = 0; i < cards.Length; i++)
		{
			cards[i] = Scenes.Add<CardItem>(holder.gameObject, "Card" + (i + 1));
			Scenes.Set(cards[i], new object[] { "_title", "Card" + (i + 1), "_text", "Card" + (i + 1) + "Text" });
		}
		Scenes.Set(holder, "_cards", cards);
		return holder;
	}

	internal static CardInfoScreen CardScreen(GameObject parent)
	{
		CardInfoScreen screen = Scenes.Add<CardInfoScreen>(parent, "Card Info");
		Scenes.Set(screen, new object[]
		{
			"_title", Scenes.Add<ConfigText>(screen.gameObject, "Card Title"),
			"_text", Scenes.Add<ConfigText>(screen.gameObject, "Card Text"),
		});
		return screen;
	}

	// A main menu item: its text, its place on the layer's grid (y grows upwards) and its command.
	private static MainMenuSelectable Item(MainMenuLayer layer, string label, int x, int y, string command,
		MainMenuSelectable.DisableMode disable = MainMenuSelectable.DisableMode.None)
	{
		TextMesh text = Label(layer.gameObject, label, x, y);
		MainMenuSelectable item = text.gameObject.AddComponent<MainMenuSelectable>();
		Scenes.Set(item, new object[] { "_x", x, "_y", y, "_command", command, "_disableMode", disable, "_isBack", command == "back" });
		return item;
	}

	private static void Back(MainMenuLayer layer, int y)
	{
		Item(layer, "Back", 0, y, "back");
	}

	private static PauseMenuLayer PauseLayer(GameObject menu, string name, string escapeCommand)
	{
		PauseMenuLayer layer = Scenes.Add<PauseMenuLayer>(menu, name);
		Scenes.Set(layer, "_escapeCommand", escapeCommand);
		return layer;
	}

	// A pause menu item: its text, its row and its command, and the selector shown while it is selected.
	private static PauseMenuSelectable PauseItem(PauseMenuLayer layer, string label, int y, string command)
	{
		PauseMenuSelectable item = Label(layer.gameObject, label, 0, y).gameObject.AddComponent<PauseMenuSelectable>();
		Scenes.Set(item, "_y", y);
		item._command = command;
		Scenes.Drawn(item.gameObject, "Selector");
		return item;
	}

	private static TextMesh Label(GameObject layer, string label, int x, int y)
	{
		TextMesh text = Scenes.Add<TextMesh>(layer, label);
		text.text = label;
		text.transform.localPosition = new Vector3(4f * x, 0.6f * y, 0f);
		return text;
	}

	// The knob that shows a volume between the slider's ends.
	private static void Slider(Component item, PauseMenuSlider.Type type)
	{
		Scenes.Set(Scenes.Add<PauseMenuSlider>(item.gameObject, "Slider"), new object[] { "_type", type, "_right", new Vector3(2f, 0f, 0f) });
	}

	private static void Checkmark(Component item, PauseMenuCheckmark.Type type)
	{
		Scenes.Set(Scenes.Drawn(item.gameObject, "Checkmark").AddComponent<PauseMenuCheckmark>(), "_type", type);
	}
}
