/*
 * Keeps the HUD's parts in step with the player and the active profile each LateUpdate, and skips
 * the frame until all of them exist. Hearts and tool buttons are redrawn only when a cached value
 * changes (heartQuarters, toolsSignature); setting those caches to -1 forces the next redraw. The
 * coin counter shows while any of three things holds: the countdown after ShowCoin or CoinJump,
 * the pause view, or the keep flag. Fades, the coin's bounce and tool hints run as Unity
 * coroutines timed by Constants.Elapsed.
 */
using System.Collections;
using Core;
using Core.Utility;
using UnityEngine;

// The overlay over the world: Ittle's hearts, the coin counter, the paper pieces, the tool buttons,
// Tippsie and the map icon. Each part is shown or hidden on its own; HideAll/Show(state) put them all away and back.
public class HUD : MonoBehaviour
{
	/// <summary>
	/// A snapshot of which parts are shown; HideAll returns one and Show puts it back.
	/// </summary>
	public class HUDShowState
	{
		public bool Hearts;
		public bool Paper;
		public bool Tools;
		public bool Tippsie;
		public bool MapIcon;
		public bool Coin;
	}

	[SerializeField]
	private PackedSprite[] _hearts;
	[SerializeField]
	private GameObject _coin;
	[SerializeField]
	private TextMesh _coinText;
	[SerializeField]
	private GameObject _paper;
	[SerializeField]
	private GameObject[] _paperPieces;
	[SerializeField]
	private ToolButtons _toolButtons;
	[SerializeField]
	private GameObject _tippsie;
	[SerializeField]
	private GameObject _mapIcon;
	[SerializeField]
	private Map _map;
	[SerializeField]
	private GameObject[] _toolHints;

	/// <summary>
	/// The coin is left out here, because its visibility comes from coinCounter, coinPause and
	/// keepCoins.
	/// </summary>
	private readonly HUDShowState shown = new HUDShowState { Hearts = true, Paper = true, Tools = true, Tippsie = true, MapIcon = true };
	/// <summary>
	/// For each heart, the quarters last drawn: 0 to 4 when visible, -2 when hidden, and -1 to
	/// force a redraw.
	/// </summary>
	private int[] heartQuarters;
	/// <summary>
	/// Seconds of game time the coin stays shown; LateUpdate counts it down and may take it a
	/// little below zero.
	/// </summary>
	private float coinCounter;
	private bool coinPause;
	private bool keepCoins;
	/// <summary>
	/// What SetCoinVisible last applied, so the coin object is touched only on a change.
	/// </summary>
	private bool coinVisible = true;
	private float blinkCounter;
	private bool blinkTippsie;
	/// <summary>
	/// A computed signature is never negative, so -1 makes the next RefreshTools call Show or Hide.
	/// </summary>
	private int toolsSignature = -1;
	/// <summary>
	/// The coin's rest scale from Awake; Jumping scales from it and restores it.
	/// </summary>
	private Vector3 coinScale;
	private bool mapStarted;

	public Map Map { get { return _map; } }

	public bool BlinkTippsie
	{
		get { return blinkTippsie; }
		set
		{
			blinkTippsie = value;
			// Restarting the count starts the blink on its shown half.
			blinkCounter = 0;
		}
	}

	public int Paper
	{
		get { return Services.ProfileManager.ActiveProfile.PaperPieces; }
		set
		{
			Services.ProfileManager.ActiveProfile.PaperPieces = value;
			// Redraws at once instead of waiting for LateUpdate.
			RefreshPaper();
		}
	}

	public Vector2 CoinPosition { get { return CoinWorldPoint; } }
	public float CoinDepth { get { return CoinWorldPoint.z; } }

	private Vector3 CoinWorldPoint { get { return HUDToWorld(_coin.transform.position, Vector2.zero); } }

	private void Awake()
	{
		coinScale = _coin.transform.localScale;
		heartQuarters = new int[_hearts.Length];
		for (int i = 0; i < heartQuarters.Length; i++)
		{
			// No computed value is -1, so the first LateUpdate draws every heart.
			heartQuarters[i] = -1;
		}
		foreach (GameObject hint in _toolHints)
		{
			Misc.SetActiveRecursively(hint, false);
		}
	}

	private void LateUpdate()
	{
		if (Services.Player == null || Services.Player.Character.Data == null || Services.ProfileManager == null || Services.ProfileManager.ActiveProfile == null)
			return;

		// The map runs while the map pauses the game; it starts once Ittle is there, whom it marks.
		if (!mapStarted)
		{
			UpdateManager.Add(_map, UpdateLayer.One);
			mapStarted = true;
		}

		RefreshHearts();
		RefreshPaper();
		RefreshTools();

		if (coinCounter > 0)
		{
			coinCounter -= Constants.Elapsed;
		}
		// A countdown that has passed zero no longer counts, so the coin hides unless the pause
		// view or the keep flag holds it.
		SetCoinVisible(coinPause || keepCoins || coinCounter > 0);
		_coinText.text = Services.Player.Coins.ToString();

		blinkCounter += Constants.Elapsed;
		// While blinking, Tippsie is shown for BlinkTime and hidden for BlinkTime in turn; at
		// blinkCounter = 2.5 × BlinkTime the quotient is 2, which is even, so she is shown.
		bool tippsieOn = shown.Tippsie && (!blinkTippsie || (int)(blinkCounter / Constants.HUD.BlinkTime) % 2 == 0);
		foreach (Renderer renderer in _tippsie.GetComponentsInChildren<Renderer>())
		{
			renderer.enabled = tippsieOn;
		}
	}

	public HUDShowState HideAll()
	{
		// Coin records only keepCoins; a running countdown is not carried over.
		HUDShowState state = new HUDShowState
		{
			Hearts = shown.Hearts,
			Paper = shown.Paper,
			Tools = shown.Tools,
			Tippsie = shown.Tippsie,
			MapIcon = shown.MapIcon,
			Coin = keepCoins,
		};
		// This only clears the flag and the caches; the hearts go at the next RefreshHearts.
		SetHearts(false);
		HidePaper();
		HideTools();
		HideTippsie();
		HideMapIcon();
		HideCoin();
		return state;
	}

	public void Show(HUDShowState state)
	{
		SetHearts(state.Hearts);
		if (state.Paper) ShowPaper(); else HidePaper();
		if (state.Tools) ShowTools(); else HideTools();
		if (state.Tippsie) ShowTippsie(); else HideTippsie();
		if (state.MapIcon) ShowMapIcon(); else HideMapIcon();
		// The coin follows this at the next LateUpdate.
		keepCoins = state.Coin;
	}

	public void ShowPaper()
	{
		shown.Paper = true;
		Misc.SetActiveRecursively(_paper, true);
		RefreshPaper();
	}

	public void HidePaper()
	{
		shown.Paper = false;
		Misc.SetActiveRecursively(_paper, false);
	}

	public void ShowTools()
	{
		shown.Tools = true;
		// Clearing the cache makes RefreshTools call Show even when the signature would match,
		// such as on a second ShowTools.
		toolsSignature = -1;
		RefreshTools();
	}

	public void HideTools()
	{
		shown.Tools = false;
		toolsSignature = -1;
		RefreshTools();
	}

	public void ShowTippsie()
	{
		shown.Tippsie = true;
	}

	public void HideTippsie()
	{
		shown.Tippsie = false;
	}

	public void ShowMapIcon()
	{
		shown.MapIcon = true;
		Misc.SetActiveRecursively(_mapIcon, true);
	}

	public void HideMapIcon()
	{
		shown.MapIcon = false;
		Misc.SetActiveRecursively(_mapIcon, false);
	}

	public void ShowCoin()
	{
		coinCounter = Constants.HUD.CoinShowTime;
		SetCoinVisible(true);
	}

	public void HideCoin()
	{
		coinCounter = 0;
		keepCoins = false;
		// The coin stays shown while the pause view holds it.
		SetCoinVisible(coinPause);
	}

	public void KeepCoinsVisible()
	{
		keepCoins = true;
		SetCoinVisible(true);
	}

	public void ShowCoinPause()
	{
		coinPause = true;
		SetCoinVisible(true);
	}

	public void HideCoinPause()
	{
		coinPause = false;
		SetCoinVisible(keepCoins || coinCounter > 0);
	}

	// A coin reached the counter: its worth is Ittle's.
	public void CoinJump()
	{
		Services.Player.Coins += Coin.CoinWorth;
		coinCounter = Constants.HUD.CoinShowTime;
		SetCoinVisible(true);
		StartCoroutine(Jumping());
	}

	public Vector3 PaperPosition(Vector2 viewportOffset)
	{
		return HUDToWorld(_paper.transform.position, viewportOffset);
	}

	public void MaybeShowToolHint(ETool tool)
	{
		Player player = Services.Player;
		// Any value other than FireSword and IceWand maps to TeleportWand.
		Tool item = tool == ETool.FireSword ? (Tool)player.FireSword : tool == ETool.IceWand ? (Tool)player.IceWand : player.TeleportWand;
		if (item.IsUnlocked && !Platform.HasTouch)
		{
			// The order of _toolHints has to follow ETool.
			StartCoroutine(ShowingToolHint(_toolHints[(int)tool]));
		}
	}

	public void FadeOut(float time)
	{
		StartCoroutine(Fading(1f, 0f, time));
	}

	public void FadeIn(float time)
	{
		StartCoroutine(Fading(0f, 1f, time));
	}

	private IEnumerator Fading(float from, float to, float time)
	{
		float counter = 0f;
		// The counter grows before the test, so for a time of 0 the loop never runs and the alpha
		// is set at once.
		while ((counter += Constants.Elapsed) < time)
		{
			SetAlpha(Mathf.Lerp(from, to, counter / time));
			yield return null;
		}
		// Sets the exact end value, which the last step of the loop falls short of.
		SetAlpha(to);
	}

	private void SetAlpha(float alpha)
	{
		// GetComponentsInChildren skips inactive objects, so parts that are hidden then, such as
		// the coin or the paper, keep their old alpha.
		foreach (Renderer renderer in GetComponentsInChildren<Renderer>())
		{
			Color color = renderer.material.color;
			color.a = alpha;
			renderer.material.color = color;
		}
	}

	private IEnumerator ShowingToolHint(GameObject hint)
	{
		Misc.SetActiveRecursively(hint, true);
		yield return Core.Utility.Coroutines.WaitForTime(Constants.HUD.ToolHintTime);
		Misc.SetActiveRecursively(hint, false);
	}

	private IEnumerator Jumping()
	{
		float counter = 0f;
		while ((counter += Constants.Elapsed) < Constants.HUD.CoinJumpTime)
		{
			// A half sine: at half of CoinJumpTime, sin(π/2) = 1, so the scale is coinScale × (1 +
			// CoinJumpScale); it is back to 1 at the end.
			float jump = Mathf.Sin(counter / Constants.HUD.CoinJumpTime * Mathf.PI) * Constants.HUD.CoinJumpScale;
			_coin.transform.localScale = coinScale * (1f + jump);
			yield return null;
		}
		_coin.transform.localScale = coinScale;
	}

	private void SetCoinVisible(bool visible)
	{
		if (visible != coinVisible)
		{
			coinVisible = visible;
			Misc.SetActiveRecursively(_coin, visible);
		}
	}

	private void SetHearts(bool visible)
	{
		shown.Hearts = visible;
		for (int i = 0; i < heartQuarters.Length; i++)
		{
			heartQuarters[i] = -1;
		}
	}

	private void RefreshHearts()
	{
		int health = Services.Player.Health;
		int maxHealth = Services.Player.MaxHealth;
		for (int i = 0; i < _hearts.Length; i++)
		{
			// Each heart holds four quarters of health. With maxHealth 10 and health 7, heart 0
			// shows 4, heart 1 shows 3, heart 2 shows 0, and heart 3 (12 ≥ 10) is hidden as -2.
			bool visible = shown.Hearts && i * 4 < maxHealth;
			int quarters = visible ? Mathf.Clamp(health - i * 4, 0, 4) : -2;
			if (quarters == heartQuarters[i])
				continue;

			heartQuarters[i] = quarters;
			_hearts[i].gameObject.active = visible;
			if (visible)
			{
				_hearts[i].PlayAnim(quarters);
			}
		}
	}

	private void RefreshPaper()
	{
		if (Services.ProfileManager == null || Services.ProfileManager.ActiveProfile == null)
			return;

		int pieces = Services.ProfileManager.ActiveProfile.PaperPieces;
		for (int i = 0; i < _paperPieces.Length; i++)
		{
			// With 2 pieces, only indexes 0 and 1 are active.
			_paperPieces[i].active = shown.Paper && i < pieces;
		}
	}

	private void RefreshTools()
	{
		Player player = Services.Player;
		if (player == null)
			return;

		int signature = shown.Tools ? 1 : 0;
		foreach (Tool tool in new Tool[] { player.FireSword, player.IceWand, player.TeleportWand, player.TeleportTarget })
		{
			// One base-4 digit per tool (1 unlocked, 2 blocked) after the shown bit; if the tools
			// are shown and only the sword is unlocked, the signature goes 1, 5, 20, 80, 320.
			signature = signature * 4 + (tool.Unlocked ? 1 : 0) + (tool.TemporaryBlock ? 2 : 0);
		}
		if (signature == toolsSignature)
			return;

		toolsSignature = signature;
		if (shown.Tools)
			_toolButtons.Show();
		else
			_toolButtons.Hide();
	}

	// The messages of the touch tool buttons (ClickMultiButton): each presses the button of its tool.
	private void Attack()
	{
		Input.Manager.Press("Attack");
	}

	private void IceWand()
	{
		Input.Manager.Press("IceWand");
	}

	private void PortalWand()
	{
		Input.Manager.Press("PortalWand");
	}

	private void PortalBlock()
	{
		Input.Manager.Press("PortalBlock");
	}

	// A point of the HUD (seen by the HUD camera), moved by a viewport offset, as a point of the world camera's space.
	private static Vector3 HUDToWorld(Vector3 hudPoint, Vector2 viewportOffset)
	{
		// The viewport z is the point's distance in front of the HUD camera, so the result lies
		// that far in front of the world camera.
		Vector3 viewport = Services.HUDCamera.GetComponent<Camera>().WorldToViewportPoint(hudPoint);
		// The offset is in fractions of the screen; x = 0.1 moves the point a tenth of the screen
		// width to the right.
		viewport += new Vector3(viewportOffset.x, viewportOffset.y, 0f);
		return Services.WorldCamera.Camera.ViewportToWorldPoint(viewport);
	}
}
