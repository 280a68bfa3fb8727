/*
 * Runs a self-contained shop scene. Initialize spawns a container prefab, takes its layers,
 * camera, fader and accept/decline roots from it, locks the player and HUD, and decides which of
 * three item slots are offered. Intro fades in; then each frame Tick moves the characters, pans
 * the camera with parallax, raises the item nearest the player, and opens the DecidingToBuyItem
 * coroutine on a click. Accepting charges coins, records the purchase, plays the launch animations
 * and calls Exit or ExitToOutro, which set the flag that Tick returns. Outro fades out, and
 * Cleanup destroys the container and either restores the world or loads the outro scene.
 */
using UnityEngine;
using System.Collections;

using Coroutines;
using Core.Utility;

public class ItansShoppe : World.Interfaces.IItansShoppe
{
	/// <summary>
	/// UpdateCamera maps the player's position fraction onto this x range: fraction 0 gives 0.2,
	/// 0.5 gives 0.5 and 1 gives 0.8.
	/// </summary>
	private const float maxX = 0.8f;
	private const float minX = 0.2f;
	
	/// <summary>
	/// Initialize replaces this with the component found on the spawned container, enables it there
	/// and disables it in Cleanup.
	/// </summary>
	[SerializeField] private ClickObjectOwner _clickHandler;

	/// <summary>
	/// Must run before Intro, Tick, Outro and Cleanup, which all use the fields filled here.
	/// </summary>
	public void Initialize()
	{
		IsInItan = true;
		
		Services.WorldCamera.InfoScreen.TippsiesTips.IsLocked = true;
		Services.HUD.Map.IsLocked = true;

		Services.Player.enabled = false;

		// Tick returns exit, so it stays false until Exit or ExitToOutro is called.
		exit = false;
		exitToOutro = false;
		TeleportDestination = World.Interfaces.ETeleportDestinations.MainPath;

		// Uses the preloaded prefab when one is set, and otherwise loads it from Resources by
		// name.
		if (Core.Constants.ItansShoppe.ContainerPrefab == null)
		{
			var prefab = Resources.Load(Core.Constants.ItansShoppe.ContainerResource, typeof(GameObject)) as GameObject;
			container = UnityEngine.Object.Instantiate(prefab);
		}
		else
		{
			container = UnityEngine.Object.Instantiate(Core.Constants.ItansShoppe.ContainerPrefab);
		}
		
		_clickHandler = container.GetComponent<ClickObjectOwner>();

		Transform layerSet = container.transform.Find("LayersScaler").Find("Layers");
		{
			if (layerSet == null)
			{
				Debug.Break();
			}
		}
		// Seven parallax layers; UpdateCamera uses each index i to look up GetParalaxAmount(i).
		layers = new Transform[7];
		layers[0] = layerSet.transform.Find("Layer1");
		layers[1] = layerSet.transform.Find("Layer2");
		layers[2] = layerSet.transform.Find("Layer3");
		layers[3] = layerSet.transform.Find("Layer4");
		layers[4] = layerSet.transform.Find("Layer5");
		layers[5] = layerSet.transform.Find("Layer6");
		layers[6] = layerSet.transform.Find("Layer7");

		Ittle = container.transform.Find("ItanPlayer").GetComponent<ItanPlayer>();
		Spring = container.transform.Find("Spring").GetComponent<PackedSprite>();
		camera = container.transform.Find("ItanCamera").GetComponent<Camera>();
		fader = container.transform.Find("Fader").GetComponent<Renderer>().material;
		Itan = layerSet.transform.Find("Layer1-Itan").GetComponent<ItanItan>();
		acceptRootObj = container.transform.Find("AcceptRoot").gameObject;
		declineRootObj = container.transform.Find("DeclineRoot").gameObject;

		// Letterboxes to 16:9. For a 4:3 screen, invRatioSize = 1 - 1.333/1.778 = 0.25, so the
		// viewport starts at y 0.125 with height 0.75. A 16:9 screen gives 0 and the full
		// viewport.
		float minScreenRatio = 1920f / 1080f;
		float screenRatio = (float)Screen.width / Screen.height;
		float invRatioSize = 1f - (screenRatio / minScreenRatio);
		camera.rect = new Rect(0f, invRatioSize / 2f, 1f, 1f - invRatioSize);

		Transform newItem = layerSet.transform.Find("Layer2-Raft");
		itemLayers[0] = layerSet.transform.Find("Layer2-Ice");
		itemLayers[1] = layerSet.transform.Find("Layer2-Portal");
		itemLayers[2] = layerSet.transform.Find("Layer2-Sword");

		// A slot is shown only while its item has not been bought.
		itemLayers[0].gameObject.active = !Services.ProfileManager.ActiveProfile.IceWandBought.Value;
		itemLayers[1].gameObject.active = !Services.ProfileManager.ActiveProfile.PortalWandBought.Value;
		itemLayers[2].gameObject.active = !Services.ProfileManager.ActiveProfile.FireSwordBought.Value;

		// Each selector returns the slot's item through the out parameter and reads the profile on
		// every call, so a purchase made later is seen at once.
		itemSelectFuncs[0] =
			delegate (out EItemSelected itemResult)
			{
				itemResult = EItemSelected.Ice;
				return !Services.ProfileManager.ActiveProfile.IceWandBought.Value;
			};
		itemSelectFuncs[1] =
			delegate (out EItemSelected itemResult)
			{
				itemResult = EItemSelected.Portal;
				return !Services.ProfileManager.ActiveProfile.PortalWandBought.Value;
			};
		itemSelectFuncs[2] =
			delegate (out EItemSelected itemResult)
			{
				itemResult = EItemSelected.Fire;
				return !Services.ProfileManager.ActiveProfile.FireSwordBought.Value;
			};

		// The raft takes over the first hidden (already bought) slot: its position, its layer
		// entry and a selector that accepts every time. If only the portal wand is bought, slot 1
		// becomes the raft. If nothing is bought, the raft is hidden.
		int newItemIndex = -1;
		for (int i = 0; i < itemLayers.Length; i++)
		{
			Transform itemLayer = itemLayers[i];
			if (!itemLayer.gameObject.active)
			{
				newItem.position = itemLayer.position;
				newItemIndex = i;
				break;
			}
		}
		if (newItemIndex == -1)
		{
			newItem.gameObject.active = false;
		}
		else
		{
			itemLayers[newItemIndex] = newItem;
			itemSelectFuncs[newItemIndex] =
				delegate (out EItemSelected itemResult)
				{
					itemResult = EItemSelected.Raft;
					return true;
				};
		}

		FlyCutscene = container.transform.Find("FlyCutscene").GetComponent<ItanFlyCutscene>();
		FlyCutscene.Hide();

		// The buttons stay hidden until DecidingToBuyItem shows them.
		HideAcceptDecline();
		
		// Runs after every field is set, because both receive this instance.
		Ittle.Initialize(this);
		Itan.Initialize(this);

		// Both world cameras are turned off so that only the container's camera renders. Cleanup
		// turns only WorldCamera back on.
		Services.CameraEffects.PostProcessCamera.GetComponent<Camera>().enabled = false;
		Services.CameraEffects.WorldCamera.GetComponent<Camera>().enabled = false;

		DidBuy = false;

		// Bobbing runs for the whole visit, even while the buttons are hidden, and is stopped in
		// Cleanup.
		bobbingAcceptDeclineCoroutine = Services.CoroutineManager.StartCoroutine(BobbingAcceptDecline(), null);
		
		if (_clickHandler != null)
		{
			_clickHandler.Enable();
		}
	}

	private void HideAcceptDecline()
	{
		Core.Utility.Misc.SetActiveRecursively(acceptRootObj, false);
		Core.Utility.Misc.SetActiveRecursively(declineRootObj, false);
	}

	public void Cleanup()
	{
		// Clearing the selection first lets the setter notify Itan before Itan is cleaned up.
		SelectedItem = EItemSelected.None;
		
		Coroutines.Extensions.Stop(bobbingAcceptDeclineCoroutine);
		bobbingAcceptDeclineCoroutine = null;

		Itan.Cleanup();
		Ittle.Cleanup();
		Spring.Delete();
		if (Spring != null)
		{
			UnityEngine.Object.Destroy(Spring.gameObject);
		}
		UnityEngine.Object.Destroy(fader);
		UnityEngine.Object.Destroy(container);

		Services.CameraEffects.WorldCamera.GetComponent<Camera>().enabled = true;

		IsInItan = false;

		if (_clickHandler != null)
		{
			_clickHandler.Disable();
		}

		// On the outro path, Services is killed and the Outro01 scene is loaded, and the locks set
		// in Initialize are not undone. Otherwise player control, the map and the tips are
		// restored.
		if (QuitToOutro)
		{
			Services.Instance.Kill();
			Application.LoadLevel("Outro01");
		}
		else
		{
			Services.Player.enabled = true;
			Services.HUD.Map.IsLocked = false;
			Services.WorldCamera.InfoScreen.TippsiesTips.IsLocked = false;
		}
	}

	/// <summary>
	/// counter accumulates elapsed time and wraps after 2π. The sine moves the accept root by up to
	/// 0.02 and the decline root by up to 0.015 around the local positions captured when the
	/// coroutine starts.
	/// </summary>
	public System.Collections.IEnumerator BobbingAcceptDecline()
	{
		var acceptPos = acceptRootObj.transform.localPosition;
		var declinePos = declineRootObj.transform.localPosition;
		var counter = 0f;
		while (true)
		{
			counter += Core.Constants.Elapsed;
			var sin = Mathf.Sin(counter);
			if (counter > 2f * Mathf.PI)
			{
				counter -= 2f * Mathf.PI;
			}

			acceptRootObj.transform.localPosition = acceptPos + (Vector3.up * 0.02f * sin);
			declineRootObj.transform.localPosition = declinePos + (Vector3.up * 0.015f * sin);

			yield return null;
		}
	}

    /// <summary>
    /// Sets the flag Tick returns and records the destination, then switches music and map texture.
    /// Only the three item zones also force the progression tracker's zone. MainPath and
    /// EntrancePathDead differ only in the point passed to ZoneChange.
    /// </summary>
    public void Exit(World.Interfaces.ETeleportDestinations teleportDestination)
    {
        exit = true;
        TeleportDestination = teleportDestination;

		HideAcceptDecline();

		switch (teleportDestination)
		{
			case World.Interfaces.ETeleportDestinations.FireSword:
				Services.AudioManager.MusicPlayer.ZoneChange("FIRE", 1, Core.Point.Zero);
				ProgressionTracker.ForceSetCurrentZone("FIRE");
				Services.HUD.Map.ChangeTexture("FIRE", 1);
				break;
			case World.Interfaces.ETeleportDestinations.PortalWand:
				Services.AudioManager.MusicPlayer.ZoneChange("PORTAL", 1, Core.Point.Zero);
				ProgressionTracker.ForceSetCurrentZone("PORTAL");
				Services.HUD.Map.ChangeTexture("PORTAL", 1);
				break;
			case World.Interfaces.ETeleportDestinations.IceWand:
				Services.AudioManager.MusicPlayer.ZoneChange("ICE", 1, Core.Point.Zero);
				ProgressionTracker.ForceSetCurrentZone("ICE");
				Services.HUD.Map.ChangeTexture("ICE", 0);
				break;
			case World.Interfaces.ETeleportDestinations.MainPath:
				Services.AudioManager.MusicPlayer.ZoneChange("MAINPATH", 1, new Core.Point(3, 2));
				Services.HUD.Map.ChangeTexture("MAINPATH", 0);
				break;
			case World.Interfaces.ETeleportDestinations.EntrancePathDead:
				Services.AudioManager.MusicPlayer.ZoneChange("MAINPATH", 1, new Core.Point(4, 2));
				Services.HUD.Map.ChangeTexture("MAINPATH", 0);
				break;
		}
    }

	/// <summary>
	/// Marks the game completed. QuitToOutro then becomes true, so Cleanup loads the outro scene.
	/// </summary>
	public void ExitToOutro()
	{
		exit = true;
        exitToOutro = true;

		HideAcceptDecline();
		
		Services.ProfileManager.CompletedGame();
	}

	/// <summary>
	/// IsAnimating stays true until Introing finishes.
	/// </summary>
	public void Intro()
	{
		Services.HUD.HideTools();
		introOutroCoroutine = Services.CoroutineManager.StartCoroutine(Introing());
	}

	/// <summary>
	/// Fades alpha from 1 down toward 0 over FadeTime (halfway gives 0.5), then sets it to exactly
	/// 0, since the last step can stop above zero. It keeps the camera following while the intro
	/// animation plays, then triggers cutscene 24 and shows the coin counter.
	/// </summary>
	private IEnumerator Introing()
	{
		Ittle.Intro();

		{
			float counter = Core.Constants.ItansShoppe.FadeTime;
			while (counter > 0f)
			{
				UpdateCamera();
				Color color = fader.color;
				color.a = counter / Core.Constants.ItansShoppe.FadeTime;
				fader.color = color;
				counter -= Core.Constants.Elapsed;
				yield return null;
			}
			{
				Color color = fader.color;
				color.a = 0f;
				fader.color = color;
			}
		}
		
		while (Ittle.IsAnimating)
		{
			UpdateCamera();
			yield return null;
		}

		Services.CutsceneManager.Trigger(24, null);
		Services.HUD.ShowCoin();
		
		introOutroCoroutine = null;
	}

	/// <summary>
	/// While the purchase dialog is open or after a buy, characters and selection are frozen. The
	/// return value tells the caller when to start Outro.
	/// </summary>
	public bool Tick()
	{
		Services.HUD.KeepCoinsVisible();
		
		if (!IsDecidingToBuy && !DidBuy)
		{
			Ittle.Tick();
			Itan.Tick();

			UpdateCamera();
	
			SelectItem();
			BuyItem();
		}

		return exit;
	}

	public void Outro()
	{
		introOutroCoroutine = Services.CoroutineManager.StartCoroutine(Outroing());
	}

	/// <summary>
	/// Mirror of Introing: alpha rises from 0 and is set to exactly 1 at the end. Tools reappear
	/// only when the game is not going to the outro.
	/// </summary>
	private IEnumerator Outroing()
	{
		{
			float counter = 0f;
			while(counter < Core.Constants.ItansShoppe.FadeTime)
			{
				var percent = counter / Core.Constants.ItansShoppe.FadeTime;
				Color color = fader.color;
				color.a = percent;
				fader.color = color;
				counter += Core.Constants.Elapsed;
				yield return null;
			}
			{
				Color color = fader.color;
				color.a = 1f;
				fader.color = color;
			}
		}
		
		introOutroCoroutine = null;
		
		if (!exitToOutro)
		{
			Services.HUD.ShowTools();
		}
	}

	/// <summary>
	/// The camera x is linear in the position fraction. Each layer shifts by -(fraction - 0.5) ×
	/// its parallax amount, so at fraction 0.75 a layer moves left by a quarter of its amount, and
	/// at 0.5 no layer moves.
	/// </summary>
	private void UpdateCamera()
	{
		var percent = Ittle.PositionFraction;
		var pos = camera.transform.position;
		pos.x = minX + (percent * (maxX - minX));
		camera.transform.position = pos;

		var ittleOffset = Ittle.PositionFraction - 0.5f;
		for (int i = 0; i < layers.Length; i++)
		{
			var newPos = layers[i].localPosition;
			newPos.x = -ittleOffset * Core.Constants.ItansShoppe.GetParalaxAmount(i);
			layers[i].localPosition = newPos;
		}
	}

	private bool CanSelectItem(int index)
	{
		EItemSelected itemResult;
		return itemSelectFuncs[index](out itemResult);
	}

	/// <summary>
	/// If the slot's selector accepts, records its item, then raises that slot and lowers every
	/// other one by one step. It is called each frame, so the animation advances over frames.
	/// </summary>
	private bool TrySelectItem(int index)
	{
		EItemSelected itemResult;
		if (!itemSelectFuncs[index](out itemResult))
		{
			return false;
		}
		SelectedItem = itemResult;

		for (int i = 0; i < itemLayers.Length; i++)
		{
			if (i == index)
			{
				RaiseItem(itemLayers[i].transform);
			}
			else
			{
				FallItem(itemLayers[i].transform);
			}
		}

		return true;
	}

	/// <summary>
	/// The first active slot within itemSelectionWidth of the player's x wins. With width 0.55, a
	/// slot at 3.0 and the player at 3.4 (distance 0.4) is chosen. If none qualifies, the selection
	/// clears and all slots sink.
	/// </summary>
	private void SelectItem()
	{
		bool selected = false;
		for (int i = 0; i < itemLayers.Length; i++)
		{
			if (itemLayers[i].gameObject.active)
			{
				float distance = itemLayers[i].position.x - Ittle.transform.position.x;
				if (Mathf.Abs(distance) < itemSelectionWidth)
				{
					if (TrySelectItem(i))
					{
						selected = true;
						break;
					}
				}
			}
		}
		if (!selected)
		{
			SelectedItem = EItemSelected.None;
			for (int i = 0; i < 3; i++)
			{
				FallItem(itemLayers[i].transform);
			}
		}
	}

	/// <summary>
	/// Rises 2 units/s up to y -1, so the 0.75-unit climb from -1.75 takes about 0.375 s. Scale
	/// grows by 1.33 × the start scale per second, capped at 1.5 × the start scale, taking about
	/// 0.38 s.
	/// </summary>
	private void RaiseItem(Transform transform)
	{
		{
			Vector3 localPos = transform.localPosition;
			localPos.y += Core.Constants.Elapsed * 2f;
			if (localPos.y > itemEndPosition)
			{
				localPos.y = itemEndPosition;
			}
			transform.localPosition = localPos;
		}
		
		{
			var scale = (Vector2)transform.localScale;
			scale += new Vector2(Core.Constants.Elapsed * itemStartScale.x, Core.Constants.Elapsed * itemStartScale.y) * 1.33f;
			if (scale.x > itemEndScale.x)
			{
				scale.x = itemEndScale.x;
			}
			if (scale.y > itemEndScale.y)
			{
				scale.y = itemEndScale.y;
			}
			transform.localScale = scale;
		}
	}

	/// <summary>
	/// Sinks at twice the rise rate (4 units/s and 2.67 × the start scale per second), clamped back
	/// to the start position and scale.
	/// </summary>
	private void FallItem(Transform transform)
	{
		{
			Vector3 localPos = transform.localPosition;
			localPos.y -= Core.Constants.Elapsed * 4f;
			if (localPos.y < itemStartPosition)
			{
				localPos.y = itemStartPosition;
			}
			transform.localPosition = localPos;
		}
		
		{
			var scale = (Vector2)transform.localScale;
			scale -= new Vector2(Core.Constants.Elapsed * itemStartScale.x, Core.Constants.Elapsed * itemStartScale.y) * 2.67f;
			if (scale.x < itemStartScale.x)
			{
				scale.x = itemStartScale.x;
			}
			if (scale.y < itemStartScale.y)
			{
				scale.y = itemStartScale.y;
			}
			transform.localScale = scale;
		}
	}

    /// <summary>
    /// Counts as a click when the Attack axis is held, or, on touch platforms, when a new press
    /// lands within one world unit left or right of the player in screen x.
    /// </summary>
    private bool BuyClicked()
	{
		if (UnityEngine.Input.GetAxis("Attack") > 0f)
        {
            return true;
        }
        if (Platform.HasTouch && UnityEngine.Input.GetMouseButtonDown(0))
        {
            var leftPoint = camera.WorldToScreenPoint(Ittle.transform.position - (Vector3.right * 1f));
            var rightPoint = camera.WorldToScreenPoint(Ittle.transform.position + (Vector3.right * 1f));
            var mousePos = UnityEngine.Input.mousePosition;
            if (mousePos.x > leftPoint.x && mousePos.x < rightPoint.x)
            {
                return true;
            }
        }
        return false;
	}

	/// <summary>
	/// True once Attack is back to zero and, on touch platforms, mouse button 0 is no longer held.
	/// </summary>
	private bool BuyReleased()
	{
		if (UnityEngine.Input.GetAxis("Attack") > 0f)
		{
			return false;
		}
		if (Platform.HasTouch)
        {
            return !UnityEngine.Input.GetMouseButton(0);
        }
        return true;
	}
	
	/// <summary>
	/// Itan decides whether the purchase can start. The dialog coroutine makes IsDecidingToBuy
	/// true, which pauses Tick's updates.
	/// </summary>
	private void BuyItem()
	{
        if (BuyClicked() && Itan.TryToBuySelectedItem())
		{
			decidingCoroutine = Services.CoroutineManager.StartCoroutine(DecidingToBuyItem());
			Ittle.ForceIdle();
		}
	}

	private void ShowAcceptDecline()
	{
		Core.Utility.Misc.SetActiveRecursively(acceptRootObj, true);
		Core.Utility.Misc.SetActiveRecursively(declineRootObj, true);
	}

	/// <summary>
	/// DecidingToBuyItem reads these and resets both to false after acting. This class never sets
	/// them true itself.
	/// </summary>
	public bool ClickedAccept
	{
		get; set;
	}
	
	public bool ClickedDecline
	{
		get; set;
	}

	/// <summary>
	/// Waits for Itan's text, shows the buttons, then waits until the click that opened the dialog
	/// is released, so that click is not read as acceptance. Then it polls each frame for accept or
	/// decline.
	/// </summary>
	private IEnumerator DecidingToBuyItem()
	{
		Ittle.PlayerControl = false;
		
		while (Itan.IsTextSequenceSequencing)
		{
			yield return null;
		}

		ShowAcceptDecline();
		foreach (var button in container.GetComponentsInChildren<SwitchInput>())
		{
			button.Refresh();
		}
		
		while (!BuyReleased())
		{
			yield return null;
		}
		
		while (true)
		{
			if (UnityEngine.Input.GetAxis("Attack") > 0f || ClickedAccept)
			{
				ClickedDecline = ClickedAccept = false;
				
				// DoFlyCutscene releases this lock.
				PauseMenuController.LockPausing("fly");

				Itan.Silence();
				// DidBuy stays true, so Tick no longer updates the characters or selection.
				DidBuy = true;

				// For items, the buttons stay visible through the 1 s wait; SpringAnimation hides
				// them.
				if (SelectedItem != EItemSelected.Raft)
				{
					yield return Core.Utility.Coroutines.WaitForTime(1.0f);
				}
				else
				{
					HideAcceptDecline();
					yield return Core.Utility.Coroutines.WaitForTime(0.25f);
				}
				
				switch (SelectedItem)
				{
					case EItemSelected.Fire:
						Services.Player.LostTools("FIRE", false);
						// Prices: fire sword 200, portal wand 300, ice wand 400.
						Services.Player.Coins -= 200;
						Services.ProfileManager.ActiveProfile.FireSwordBought = new Profile.Progress(true);
						yield return SpringAnimation(World.Interfaces.ETeleportDestinations.FireSword);
						Exit(World.Interfaces.ETeleportDestinations.FireSword);
						break;
					case EItemSelected.Portal:
						Services.Player.LostTools("PORTAL", false);
						Services.Player.Coins -= 300;
						Services.ProfileManager.ActiveProfile.PortalWandBought = new Profile.Progress(true);
						yield return SpringAnimation(World.Interfaces.ETeleportDestinations.PortalWand);
						Exit(World.Interfaces.ETeleportDestinations.PortalWand);
						break;
					case EItemSelected.Ice:
						Services.Player.LostTools("ICE", false);
						Services.Player.Coins -= 400;
						Services.ProfileManager.ActiveProfile.IceWandBought = new Profile.Progress(true);
						yield return SpringAnimation(World.Interfaces.ETeleportDestinations.IceWand);
						Exit(World.Interfaces.ETeleportDestinations.IceWand);
						break;
					case EItemSelected.Raft:
						yield return GetRaftAnimation();
						ExitToOutro();
						break;
					default:
						throw new System.Exception("Should not be able to get this far without a selected item. This doesn't bode well.");
				}
				break;
			}
			else if (UnityEngine.Input.GetAxis("IceWand") > 0f || ClickedDecline)
			{
				ClickedDecline = ClickedAccept = false;

				HideAcceptDecline();
				Itan.Silence();
				break;
			}

			yield return null;
		}
		
		// Runs after either accept or decline, and clears the handle so IsDecidingToBuy becomes
		// false.
		Ittle.PlayerControl = true;
		decidingCoroutine = null;
	}
	
	public EItemSelected SelectedItem
	{
		get
		{
			return _selectedItem;
		}
		// Only a changed value is passed to Itan, so SelectItem's per-frame calls with the same
		// item notify once.
		set
		{
			if (_selectedItem != value)
			{
				_selectedItem = value;
				Itan.SelectItem(value);
			}
		}
	}

	/// <summary>
	/// Hides the buttons, plays the player's got-item sequence, fires the spring, stops music,
	/// waits two frames, launches the player, waits 1.75 s and runs the fly cutscene.
	/// </summary>
	private IEnumerator SpringAnimation(World.Interfaces.ETeleportDestinations destination)
	{
		HideAcceptDecline();

		yield return Ittle.GotItem(true);

		// Places the spring 1.75 above the player, then lowers it by 1 in local space.
		Spring.transform.position = Ittle.transform.position + (Vector3.up * 1.75f);
		Spring.transform.localPosition += new Vector3(0f, -1f, 0f);
		Spring.PlayAnim("Activate");

		Services.AudioManager.MusicPlayer.StopAllMusic(true);

		yield return null;
		yield return null;

		yield return LaunchIttle();

		yield return Core.Utility.Coroutines.WaitForTime(1.75f);

		yield return DoFlyCutscene(destination);
	}

	/// <summary>
	/// Sets exitToOutro before ExitToOutro runs, so Outroing, which checks the flag, already sees
	/// it set.
	/// </summary>
	private IEnumerator GetRaftAnimation()
	{
		Services.WorldCamera.IsDetached = true;

		exitToOutro = true;

		HideAcceptDecline();

		yield return Ittle.GotItem(false);

		Services.AudioManager.MusicPlayer.StopAllMusic(true);

		yield return null;
		yield return null;
	}

	/// <summary>
	/// Moves the player up 7.5 units over a 0.2 s timer. The first pass skips the yield so the move
	/// starts on the same frame. Then it shakes the camera for 8 frames at radius 0.4 × (1 - i/7),
	/// which falls to 0 on the last frame, restores the camera and spawns dust at the player.
	/// </summary>
	private IEnumerator LaunchIttle()
	{
		Ittle.DropTools();
		
		var startP = Ittle.transform.position;
		var endP = startP;
		endP.y += 7.5f;

		var first = true;
		var timer = new Core.Timer(0.2f);
		while (!timer.Done)
		{
			if (!first)
			{
				yield return null;
			}
			first = false;

			Ittle.transform.position = startP + ((endP - startP) * timer.Percent);
		}

		var cameraTransform = camera.transform;
		var cameraPosition = cameraTransform.localPosition;
		for (int i = 0; i < 8; i++)
		{
			var strength = 1f - (i / 7f);
			var shake = UnityEngine.Random.insideUnitCircle.normalized * 0.4f * strength;
			cameraTransform.localPosition = cameraPosition + new Vector3(shake.x, shake.y, 0f);
			yield return null;
		}
		
		cameraTransform.localPosition = cameraPosition;

		Transform ps = Services.ParticleSystemManager.CreateParticleSystem("ItanCeilingDust");
		ps.position = Ittle.transform.position;
	}

	/// <summary>
	/// Blocks until the cutscene reports Done, then releases the pause lock taken on accept.
	/// </summary>
	private IEnumerator DoFlyCutscene(World.Interfaces.ETeleportDestinations destination)
	{
		FlyCutscene.DoCutscene(destination);

		while (!FlyCutscene.Done)
		{
			yield return null;
		}

		PauseMenuController.UnlockPausing("fly");
	}
	

	public World.Interfaces.ETeleportDestinations TeleportDestination { get; private set; }
	
	public Camera Camera
	{
		get { return camera; }
	}

	public bool CameFromTeleportRoom { get; set; }
	
	/// <summary>
	/// True while the purchase dialog coroutine is running.
	/// </summary>
	public bool IsDecidingToBuy
	{
		get { return decidingCoroutine != null; }
	}
	
	public bool DidBuy { get; private set; }
	
	
	public bool QuitToOutro
	{
		get { return exitToOutro; }
	}
	
	public enum EItemSelected
	{
		None,
		Fire,
		Portal,
		Ice,
		Raft
	}

	public ItanPlayer Ittle { get; private set; }
	public ItanItan Itan { get; private set; }
	public ItanFlyCutscene FlyCutscene  { get; private set; }
	public PackedSprite Spring { get; private set; }

	/// <summary>
	/// True while Introing or Outroing is running.
	/// </summary>
	public bool IsAnimating
	{
		get { return introOutroCoroutine != null; }
	}

	public bool IsInItan { get; private set; }

	private GameObject container;
	private Transform[] layers;
	private Camera camera;
	private Material fader;
	private GameObject acceptRootObj;
	private GameObject declineRootObj;

	private bool exit;
	private bool exitToOutro;

	private ICoroutineID introOutroCoroutine;
	private ICoroutineID decidingCoroutine;
	private ICoroutineID bobbingAcceptDeclineCoroutine;
	
	/// <summary>
	/// Sinking stops at y -1.75 and raising stops at -1. Raising caps scale at 1.5 × the start
	/// scale.
	/// </summary>
	private static readonly float itemStartPosition = -1.75f;
	private static readonly float itemEndPosition = -1f;
	private static readonly Vector2 itemStartScale = new Vector2(0.725f, 1.3f);
	private static readonly Vector2 itemEndScale = new Vector2(0.725f, 1.3f) * 1.5f;
	/// <summary>
	/// Half-width, in world x units, within which the player selects a slot.
	/// </summary>
	[SerializeField] private float itemSelectionWidth = 0.55f;

	private EItemSelected _selectedItem;
	/// <summary>
	/// itemLayers and itemSelectFuncs are parallel arrays indexed by slot.
	/// </summary>
	private Transform[] itemLayers = new Transform[3];

	public delegate bool TrySelectItemFunc(out EItemSelected item);
	private TrySelectItemFunc[] itemSelectFuncs = new TrySelectItemFunc[3];
}
