using System.Collections.Generic;
using UnityEngine;

// The game's start for the touch controls: the ClickObjectOwner of the HUD, the pause menu, the main menu and Itan's shop,
// and on a touch platform what is pressed on the screen: the HUD's pad, tool buttons and pause chord (two fingers on the
// top corners), the menus' items and volume bars, the control help, which a tap closes, and the shop's signs. The HUD
// camera shows 720 pixels to a unit around the middle of the screen; the main menu's camera 180.
public static class TouchScenes
{
	public static void World()
	{
		GameObject hud = GameObject.Find("HUD");
		GameObject pause = GameObject.Find("Pause Menu");
		Owner(hud, "HUD Camera", Input.Layer.HUD);
		Owner(pause, "HUD Camera", Input.Layer.PauseMenu).Enable();
		if (!Platform.HasTouch)
			return;

		// The pad, which D-Pad Size grows towards its largest frame: twice its size, 40 pixels off the corner as it is.
		GameObject pad = Drawn(hud, "Pad", 160, 160, 240);
		Transform frame = Scenes.Add<Transform>(hud, "Pad Frame");
		frame.localPosition = new Vector3(600f / 720f, 320f / 720f, 0f);
		frame.localScale = new Vector3(2f, 2f, 1f);
		Direction(pad, frame);
		// The whole picture, for the move controls TouchScreen: a finger walks Ittle the way it lies from the middle.
		GameObject moveScreen = Scenes.Add<Transform>(hud, "Move Screen").gameObject;
		// Vector3.forward gives depth 1, the same depth OnScreen gives the HUD parts.
		moveScreen.transform.localPosition = Vector3.forward;
		// 1280/720 by 1 covers the whole 1280×720 picture at 720 pixels to a unit.
		Box(moveScreen, Vector3.zero, new Vector3(1280f / 720f, 1f, 1f));
		Direction(moveScreen, null);

		Transform tools = hud.transform.Find("Tool Buttons");
		Button(OnScreen(tools.Find("Weapon").gameObject, 1180, 100, 120), hud, "Attack");
		Button(OnScreen(tools.Find("Ice Wand").gameObject, 1050, 100, 120), hud, "IceWand");
		Button(OnScreen(tools.Find("Portal Wand").gameObject, 1050, 230, 120), hud, "PortalWand");
		Button(OnScreen(tools.Find("Portal Block").gameObject, 1180, 230, 120), hud, "PortalBlock");
		ClickMultiButton left = Button(Drawn(hud, "Pause Left", 60, 660, 100), pause, "OuyaOnPause");
		// This replaces the empty list that Button gave the left corner, so it must come after
		// that call.
		Scenes.Set(left, "_otherBtns", new List<ClickMultiButton> { Button(Drawn(hud, "Pause Right", 1220, 660, 100), pause, "OuyaOnPause") });
		MoveControls controls = hud.AddComponent<MoveControls>();
		controls.Pad = pad;
		controls.MoveScreen = moveScreen;
		// This is gathered after every button above has been added: the four tool buttons and both
		// pause corners. The pad and move screen carry no ClickMultiButton.
		controls.Buttons = hud.GetComponentsInChildren<ClickMultiButton>();

		// The pause menu at a sixth of its size, its first item at 560, 540 and a row every 72 pixels below.
		pause.transform.localPosition = new Vector3(-1f / 9f, 0.25f, 1f);
		pause.transform.localScale = Vector3.one / 6f;
		foreach (PauseMenuSelectable item in pause.GetComponentsInChildren<PauseMenuSelectable>())
			Clickable(item);
		GameObject help = pause.transform.Find("Control Help Screen").gameObject;
		// At scale 1/6 this box is 16/9 by 1 unit, the whole 1280×720 screen. Its centre (2/3,
		// -1.5)/6 = (1/9, -0.25) cancels the menu's offset, so it sits on the screen's middle.
		Box(help, new Vector3(2f / 3f, -1.5f, 0f), new Vector3(32f / 3f, 6f, 1f));
		help.AddComponent<ClickableObject>();
		// A tap anywhere on the help screen closes it.
		Scenes.Set(help.AddComponent<ClickMessage>(), "_function", "Close");
	}

	// The main menu, seen by its camera from 2, -0.9: its first item at 280, 522, a row every 108 pixels below and the
	// second column at 1000.
	public static void Start()
	{
		GameObject menu = GameObject.Find("Main Menu");
		Owner(menu, "Main Camera", Input.Layer.Menu);
		if (!Platform.HasTouch)
			return;

		Camera camera = GameObject.Find("Main Camera").GetComponent<Camera>();
		camera.orthographic = true;
		// A half height of 2 units over a 720-pixel-high screen gives 180 pixels to a unit.
		camera.orthographicSize = 2f;
		camera.transform.position = new Vector3(2f, -0.9f, -10f);
		foreach (MainMenuSelectable item in menu.GetComponentsInChildren<MainMenuSelectable>())
			Clickable(item);
	}

	// Itan's shop, seen by its ItanCamera: on a touch platform its signs to accept (over Itan's counter) and decline (to the
	// right of it) a sale, which tell Ittle of the shop as her GUI_ buttons.
	public static void Shop(GameObject container)
	{
		Owner(container, "ItanCamera", Input.Layer.HUD);
		if (!Platform.HasTouch)
			return;

		GameObject ittle = container.transform.Find("ItanPlayer").gameObject;
		foreach (string sign in new[] { "Accept", "Decline" })
		{
			GameObject root = container.transform.Find(sign + "Root").gameObject;
			Box(root, Vector3.zero, new Vector3(1.5f, 1f, 1f));
			root.AddComponent<ClickableObject>();
			Scenes.Set(root.AddComponent<ClickMessage>(), new object[] { "_target", ittle, "_function", "GUI_Buy" + sign });
		}
	}

	private static ClickObjectOwner Owner(GameObject parent, string camera, Input.Layer layer)
	{
		ClickObjectOwner owner = parent.AddComponent<ClickObjectOwner>();
		// Fields are set by name, so these strings must match the component's field names.
		Scenes.Set(owner, new object[] { "_cameraName", camera, "_layer", layer });
		return owner;
	}

	// A menu item: a volume's bar (from its knob's left end, 2 long) sets the percent where it is pressed, any other
	// item runs its command and bounces.
	private static void Clickable(Component item)
	{
		if (item.GetComponentInChildren<PauseMenuSlider>() != null)
		{
			Box(item.gameObject, new Vector3(1f, 0f, 0f), new Vector3(2f, 0.5f, 1f));
			item.gameObject.AddComponent<ClickMenuPercentObject>();
			return;
		}
		// At the pause menu's scale of 1/6, this box is 3/6×720=360 by 60 pixels.
		Box(item.gameObject, Vector3.zero, new Vector3(3f, 0.5f, 1f));
		item.gameObject.AddComponent<ClickMenuObject>();
		item.gameObject.AddComponent<ClickBounceObject>();
	}

	private static void Direction(GameObject part, Transform alternateParent)
	{
		Scenes.Set(part.AddComponent<ClickDirectionObject>(), new object[]
		{
			"_layer", Input.Layer.HUD,
			"_prio", 1,
			"_hudCamera", GameObject.Find("HUD Camera").GetComponent<Camera>(),
			"_zeroCol", part.GetComponent<Collider>(),
			"_alternateParent", alternateParent,
		});
	}

	// The move controls of the global profile's TouchControlMode: the pad (TouchIcons) or the whole picture
	// (TouchScreen), switched as the mode changes; a finger held on a button or a pause corner walks Ittle with neither.
	private sealed class MoveControls : MonoBehaviour
	{
		public GameObject Pad;
		public GameObject MoveScreen;
		public ClickMultiButton[] Buttons;

		private void Start()
		{
			// Only drags and cancels are answered; other modes return false and go on to other
			// bindings.
			Input.Manager.BindMouse(OnButton, Input.Layer.HUD, 2);
		}

		private void Update()
		{
			// This is checked every frame, so a change of mode in the profile takes effect without
			// rebuilding the HUD.
			bool icons = GlobalProfile.Instance.TouchControlMode == GlobalProfile.TouchMode.TouchIcons;
			Pad.SetActive(icons);
			MoveScreen.SetActive(!icons);
		}

		private bool OnButton(Input.MouseMode mode, Vector2 point)
		{
			// A drag or cancel over a button returns true, which keeps it from walking Ittle.
			if (mode != Input.MouseMode.Drag && mode != Input.MouseMode.Cancel)
				return false;
			Ray ray = GetComponent<ClickObjectOwner>().GetScreenRay(point);
			foreach (ClickMultiButton button in Buttons)
			{
				RaycastHit hit;
				if (button.GetComponent<Collider>().Raycast(ray, out hit, 10000))
					return true;
			}
			return false;
		}
	}

	private static ClickMultiButton Button(GameObject button, GameObject target, string message)
	{
		ClickMultiButton multi = button.AddComponent<ClickMultiButton>();
		// Each button gets its own empty _otherBtns list, so buttons never share one list.
		Scenes.Set(multi, new object[] { "_otherBtns", new List<ClickMultiButton>(), "_target", target, "_message", message });
		return multi;
	}

	private static GameObject Drawn(GameObject hud, string name, float x, float y, float size)
	{
		return OnScreen(Scenes.Drawn(hud, name), x, y, size);
	}

	// A square of the HUD at that screen point (its middle), that many pixels wide.
	private static GameObject OnScreen(GameObject part, float x, float y, float size)
	{
		// Screen y counts up from the bottom. For example, the Weapon at 1180, 100, 120 sits at
		// ((1180-640)/720, (100-360)/720) = (0.75, -0.36) and is 1/6 of a unit wide.
		part.transform.localPosition = new Vector3((x - 640f) / 720f, (y - 360f) / 720f, 1f);
		Box(part, Vector3.zero, new Vector3(size / 720f, size / 720f, 1f));
		return part;
	}

	private static void Box(GameObject part, Vector3 center, Vector3 size)
	{
		BoxCollider box = part.AddComponent<BoxCollider>();
		box.center = center;
		box.size = size;
	}
}
