/*
 * Drives Ittle each frame. Awake registers her and her Character on the player update layer.
 * Initialize builds her sprite, sets her health, hooks Character callbacks, prepares the tools and
 * binds input, and only after it does isInitialized open CanAct. Input handlers just store
 * movement or call UseTool, and Tick turns the stored movement into a move, a facing change and
 * pushing. Death aborts the tools, fades out, restarts the room and fades back in. The
 * IWorldObject methods place her feet during room and zone transitions.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;

// Ittle: walks with the movement input, pushes what she walks into, uses her weapon and the tools she has,
// takes damage through her Character and restarts the room when she dies.
[RequireComponent(typeof(Position2D))]
[RequireComponent(typeof(Character))]
public class Player : MonoBehaviour, IUpdatable, IWorldObject
{
	[SerializeField]
	private Stick _stick;
	[SerializeField]
	private FireSword _fireSword;
	[SerializeField]
	private IceWand _iceWand;
	[SerializeField]
	private TeleportWand _teleportWand;
	[SerializeField]
	private TeleportWandTarget _teleportTarget;
	[SerializeField]
	private SpeechBubble _speechBubblePrefab;

	/// <summary>
	/// The latest movement binding's direction times its strength. It is kept until the next
	/// movement callback.
	/// </summary>
	private Vector2 moveInput;
	/// <summary>
	/// Set by SendMoveInput. It overrides moveInput for a single Tick and is then cleared.
	/// </summary>
	private Vector2 touchMoveInput;
	/// <summary>
	/// Seconds of unbroken pushing. It drops to zero whenever she stops, walks diagonally, faces no
	/// pushable, cannot act or uses a tool.
	/// </summary>
	private float pushCounter;
	private bool isInitialized;
	private Vector2 transitionStart;
	private Vector2 transitionEnd;
	private Vector2 restartPosition;
	private bool restarting;
	private SpeechBubble speechBubble;
	private IRemarkable remark;
	/// <summary>
	/// Reused by PushableInFront and cleared before each probe.
	/// </summary>
	private readonly List<RectCollider> inFront = new List<RectCollider>();

	public int UpdateOrder { get { return Constants.UpdateOrder.Player; } }
	public int StartOrder { get { return Constants.StartupOrder.Player; } }

	public Character Character { get; private set; }
	public PlayerAnimator Animator { get; private set; }
	public Vector2 Position { get { return Character.Position; } }
	public Direction Facing { get { return Animator.LookDirection; } }

	public int Health { get { return Character.Health; } }
	// A heart more for every four paper pieces.
	public int MaxHealth { get { return Character.StartingHealth * (1 + Services.ProfileManager.ActiveProfile.PaperPieces / 4); } }
	public bool IsDying { get; private set; }
	public bool IgnoreRestartRoom { get; set; }
	public bool BossDied { get; set; }
	public bool HasOpenedMoneyChestRecently { get; set; }

	public int Coins
	{
		get { return Services.ProfileManager.ActiveProfile.Gold; }
		// Spending more than she owns leaves the profile's gold at 0, not negative.
		set { Services.ProfileManager.ActiveProfile.Gold = Mathf.Max(0, value); }
	}

	public Stick Stick { get { return _stick; } }
	public FireSword FireSword { get { return _fireSword; } }
	public IceWand IceWand { get { return _iceWand; } }
	public TeleportWand TeleportWand { get { return _teleportWand; } }
	public TeleportWandTarget TeleportTarget { get { return _teleportTarget; } }
	/// <summary>
	/// Once the fire sword is unlocked, the attack button uses it instead of the stick.
	/// </summary>
	public MeleeWeapon CurrentWeapon { get { return _fireSword.IsUnlocked ? (MeleeWeapon)_fireSword : _stick; } }
	public TeleportTarget ActiveTeleportTarget { get; private set; }

	public float Alpha
	{
		set
		{
			Animator.Sprite.Alpha = value;
			Character.ShadowSprite.Alpha = value * Character.ShadowDefaultAlpha;
		}
	}

	/// <summary>
	/// A new array on each call, in a fixed order. The loops below rely on it covering all five
	/// tools.
	/// </summary>
	private Tool[] Tools { get { return new Tool[] { _stick, _fireSword, _iceWand, _teleportWand, _teleportTarget }; } }

	// In a boss's room the fight starts once the boss has come in (its body is in the room): Ittle waits until then.
	private bool CanAct
	{
		get
		{
			Enemy boss = Enemy.CurrentBoss as Enemy;
			// If the current boss is not an Enemy, boss is null and she does not wait.
			return isInitialized && enabled && !IsDying && Character.IsAlive && !Character.IsKnocked &&
				!UpdateManager.GetPause(UpdateLayer.Player) && !Services.World.TransitionActive &&
				(boss == null || boss.Character.Collider.Participates);
		}
	}

	private void Awake()
	{
		Character = GetComponent<Character>();
		Animator = new PlayerAnimator();

		// An Input.Manager is added to Ittle's object only when no valid one exists yet.
		if (!Input.Manager.IsValid)
		{
			gameObject.AddComponent<Input.Manager>();
		}

		// Ittle is set going in the frame she is spawned in, as the objects of the room she is spawned in are: she is
		// initialized before any of them ticks.
		UpdateManager.Add(this, UpdateLayer.Player);
		UpdateManager.Add(Character, UpdateLayer.Player);
	}

	private void OnEnable()
	{
		// Before Initialize the tools are not set up, so a refresh is left to Initialize.
		if (isInitialized)
		{
			RefreshTools();
		}
	}

	private void OnDestroy()
	{
		// Nothing was bound or added before Initialize, so there is nothing to undo.
		if (!isInitialized)
			return;

		Input.Manager.Unbind("Attack", OnAttack);
		Input.Manager.Unbind("IceWand", OnIceWand);
		Input.Manager.Unbind("PortalWand", OnTeleportWand);
		Input.Manager.Unbind("PortalBlock", OnTeleportTarget);
		Input.Manager.UnbindMovement(OnMovement);
		Input.Manager.Unbind("Map", OnMap);
		Input.Manager.Unbind("Tippsie", OnTippsie);
		UpdateManager.Remove(this, UpdateLayer.Player);
		UpdateManager.Remove(Character, UpdateLayer.Player);
		if (Services.World != null)
		{
			Services.World.RemoveObject(this);
		}
	}

	public void Initialize()
	{
		Animator.Create("Ittle", transform);
		Character.Set(Constants.Player.Character, Animator.GameObject, this);
		Character.ShadowSprite.Visible = true;
		Character.Collider.Register();

		int health = Services.ProfileManager.ActiveProfile.CurrentHealth;
		// A stored health of 0 or less starts her at full health. Otherwise SetHealth clamps it to
		// MaxHealth.
		SetHealth(health > 0 ? health : MaxHealth);

		Character.DeathCallback += OnDeath;
		Character.KnockbackStartCallback += OnKnockbackStart;
		Character.KnockbackEndCallback += OnKnockbackEnd;
		Character.Collider.CollisionCallback += OnBodyCollision;

		// Every tool is initialized first, and RefreshTools then unlocks only those the profile
		// allows.
		foreach (Tool tool in Tools)
		{
			tool.Initialize();
		}
		RefreshTools();

		Input.Manager.Bind("Attack", OnAttack, Input.Layer.World);
		Input.Manager.Bind("IceWand", OnIceWand, Input.Layer.World);
		Input.Manager.Bind("PortalWand", OnTeleportWand, Input.Layer.World);
		Input.Manager.Bind("PortalBlock", OnTeleportTarget, Input.Layer.World);
		Input.Manager.BindMovement(OnMovement, Input.Layer.World);
		Input.Manager.Bind("Map", OnMap, Input.Layer.World);
		Input.Manager.Bind("Tippsie", OnTippsie, Input.Layer.World);

		Services.World.AddObject(this);
		// Set last, so CanAct and OnDestroy treat her as started only once everything is bound.
		isInitialized = true;
	}

	public void Cleanup()
	{
		Character.DeathCallback -= OnDeath;
		Character.KnockbackStartCallback -= OnKnockbackStart;
		Character.KnockbackEndCallback -= OnKnockbackEnd;
		Character.Collider.CollisionCallback -= OnBodyCollision;
	}

	public void Tick()
	{
		Vector2 move = touchMoveInput != Vector2.zero ? touchMoveInput : moveInput;
		touchMoveInput = Vector2.zero;

		// While she cannot act or a tool is busy she does not move, and any push progress is lost.
		if (!CanAct || ToolInUse())
		{
			pushCounter = 0;
			return;
		}

		if (move == Vector2.zero)
		{
			pushCounter = 0;
			if (Animator.State == PlayerAnimation.Walking || Animator.State == PlayerAnimation.Pushing)
			{
				Animator.State = PlayerAnimation.Standing;
			}
			return;
		}

		// Only input at 90° or more from her facing turns her. Facing Right, input (0.7, 0.7)
		// gives a dot of 0.7 and keeps her facing Right, while (0, 1) gives 0 and turns her.
		if (Vector2.Dot(Facing.GetVectorFromDirection(), move) <= 0)
		{
			Animator.LookDirection = Core.Utility.Position.GeneralDirectionFromVector(move);
		}

		// Speed scales with input strength, capped at 1. A half-tilted stick of magnitude 0.5
		// moves her at half MoveSpeed.
		Character.Move(move.normalized, Character.MoveSpeed * Mathf.Min(1f, move.magnitude));
		// CanAct is checked again after the move, so pushing starts only if she can still act.
		if (!CanAct)
			return;

		// Only straight input pushes. A diagonal input walks even against a pushable.
		Pushable pushable = (move.x == 0 || move.y == 0) ? PushableInFront() : null;
		if (pushable != null)
		{
			Animator.State = PlayerAnimation.Pushing;
			pushCounter += Constants.Elapsed;
			// The push fires after PushDelay seconds of unbroken pushing, and the counter restarts
			// for the next push.
			if (pushCounter >= Constants.Player.PushDelay)
			{
				pushCounter = 0;
				pushable.Push(Facing);
			}
		}
		else
		{
			pushCounter = 0;
			Animator.State = PlayerAnimation.Walking;
		}
	}

	public void LateTick()
	{
	}

	public void SendMoveInput(Vector2 direction)
	{
		touchMoveInput = direction;
	}

	public void StopFingMoving()
	{
		moveInput = Vector2.zero;
		touchMoveInput = Vector2.zero;
		pushCounter = 0;
		if (Animator.State == PlayerAnimation.Walking || Animator.State == PlayerAnimation.Pushing)
		{
			Animator.State = PlayerAnimation.Standing;
		}
	}

	public void SetHealth(int health)
	{
		Character.Health = Mathf.Clamp(health, 0, MaxHealth);
	}

	public void SetActiveTeleportTarget(TeleportTarget target)
	{
		// The property is cleared before Resolve so the old target is no longer active while it
		// resolves. It is resolved only when a different, non-null target replaces it.
		TeleportTarget previous = ActiveTeleportTarget;
		ActiveTeleportTarget = null;
		if (previous != null && target != null && previous != target)
		{
			previous.Resolve();
		}
		ActiveTeleportTarget = target;
	}

	// tool: "FIRE", "PORTAL" or "ICE".
	public void LostTools(string tool, bool lost)
	{
		// Any other string changes no flag but still refreshes the tools.
		Profile profile = Services.ProfileManager.ActiveProfile;
		switch (tool)
		{
			case "FIRE":
				profile.LostFireSword = lost;
				break;
			case "PORTAL":
				profile.LostPortalWand = lost;
				break;
			case "ICE":
				profile.LostIceWand = lost;
				break;
		}
		RefreshTools();
	}

	// What a chest gave her: the game holds until the info screen ends it (EndGainItemAnimation).
	public void GainItem()
	{
		StopFingMoving();
		Pauser.Chest();
	}

	public void EndGainItemAnimation()
	{
		Animator.State = PlayerAnimation.Standing;
		Pauser.Game();
	}

	public void ShowRemark(IRemarkable remarkable)
	{
		if (speechBubble == null)
		{
			// Created once, on the first remark, and reused afterwards.
			speechBubble = Instantiate(_speechBubblePrefab);
			speechBubble.transform.parent = transform;
		}
		remark = remarkable;
		speechBubble.Activate(remarkable.MessageID, transform.position + Constants.Player.SpeechBubbleOffset, transform);
	}

	public void HideRemark(IRemarkable remarkable)
	{
		// Hides the bubble only if this remarkable is still the one shown, so an older one leaving
		// does not hide a newer remark.
		if (remark == remarkable && speechBubble != null)
		{
			speechBubble.Deactivate(false, false);
			remark = null;
		}
	}

	public IEnumerator AfterRestartRoomFadeBack()
	{
		// Waits out the transition that RestartRoom started before restoring her.
		while (Services.World.TransitionActive)
		{
			yield return null;
		}

		SetHealth(MaxHealth);
		IsDying = false;
		BossDied = false;
		Alpha = 1f;
		Animator.State = PlayerAnimation.Standing;
		Services.PlayerCamera.GetComponent<Camera>().enabled = false;
		Services.HUD.FadeIn(Constants.Player.DeathFadeTime);
		Input.Manager.CurrentLayer = Input.Layer.World;
		// Input returns to the world layer with its state reset, so keys held while dying do not
		// carry over.
		Input.Manager.Reset();

		yield return Services.PostProcessCamera.Fade(Constants.Player.DeathFadeTime, true);
	}

	public void RefreshTools()
	{
		Profile profile = Services.ProfileManager.ActiveProfile;
		SetUnlocked(_stick, true);
		// A lost tool stays locked even when the profile has unlocked it. The portal wand and
		// portal block share one pair of flags.
		SetUnlocked(_fireSword, profile.FireSwordUnlocked.Value && !profile.LostFireSword);
		SetUnlocked(_iceWand, profile.IceWandUnlocked.Value && !profile.LostIceWand);
		SetUnlocked(_teleportWand, profile.PortalWandUnlocked.Value && !profile.LostPortalWand);
		SetUnlocked(_teleportTarget, profile.PortalWandUnlocked.Value && !profile.LostPortalWand);
	}

	private static void SetUnlocked(Tool tool, bool unlocked)
	{
		if (unlocked)
		{
			tool.Unlock();
		}
		else if (tool.Unlocked)
		{
			tool.Abort();
			tool.Initialize();
		}
	}

	private bool ToolInUse()
	{
		foreach (Tool tool in Tools)
		{
			if (tool.InUse)
				return true;
		}
		return false;
	}

	private void UseTool(Tool tool)
	{
		if (!CanAct || !tool.IsUnlocked || !tool.IsReady)
			return;

		// Nothing starts while any busy tool is not yet ready. A busy tool that is ready is
		// aborted to make way for the new one.
		foreach (Tool other in Tools)
		{
			if (other.InUse && !other.IsReady)
				return;
		}
		foreach (Tool other in Tools)
		{
			if (other != tool && other.InUse)
				other.Abort();
		}

		pushCounter = 0;
		tool.Use(Facing);
	}

	private void OnAttack(Input.InputAction action)
	{
		if (action == Input.InputAction.Pressed)
			UseTool(CurrentWeapon);
	}

	private void OnIceWand(Input.InputAction action)
	{
		if (action == Input.InputAction.Pressed)
			UseTool(_iceWand);
	}

	private void OnTeleportWand(Input.InputAction action)
	{
		if (action == Input.InputAction.Pressed)
			UseTool(_teleportWand);
	}

	private void OnTeleportTarget(Input.InputAction action)
	{
		if (action == Input.InputAction.Pressed)
			UseTool(_teleportTarget);
	}

	private void OnMap(Input.InputAction action)
	{
		if (action == Input.InputAction.Pressed && CanAct && !Services.HUD.Map.IsLocked)
			Services.HUD.Map.Show();
	}

	private void OnTippsie(Input.InputAction action)
	{
		TippsiesTips tips = Services.WorldCamera.InfoScreen.TippsiesTips;
		if (action == Input.InputAction.Pressed && CanAct && !tips.IsLocked)
			tips.Begin();
	}

	private void OnMovement(Vector2 direction, float strength)
	{
		moveInput = direction * strength;
	}

	private Pushable PushableInFront()
	{
		inFront.Clear();
		// The probe point lies PushProbe ahead of her collider, in the direction she faces.
		Vector2 probe = Character.Collider.Position + Facing.GetVectorFromDirection() * Constants.Player.PushProbe;
		// If her collider would fit at the probe, nothing blocks her. Otherwise the first blocking
		// collider tagged as a Pushable is returned.
		if (CollisionManager.CanColliderBeHere(Character.Collider, probe, false, inFront))
			return null;

		foreach (RectCollider other in inFront)
		{
			Pushable pushable = other.Tag as Pushable;
			if (pushable != null)
				return pushable;
		}
		return null;
	}

	// Spikes hurt Ittle when she walks into them, and so does a magma ball's blast (tagged as spikes) bursting on her
	// with the Turdinacart's damage; both throw her back.
	private void OnBodyCollision(RectCollider self, RectCollider other)
	{
		// The magma-ball check comes first. Both cases knock her back opposite to the way she
		// faces.
		if (other.Tag is MagmaBall)
			Character.TakeDamage(Constants.Volcano.Damage, -Facing.GetVectorFromDirection() * Constants.Volcano.KnockBackForce, DamageType.Explosion);
		else if ((other.CollisionTags & CollisionTags.Spikes) != 0)
			Character.TakeDamage(Constants.Player.SpikeDamage, -Facing.GetVectorFromDirection() * Constants.Player.SpikeKnockBack, DamageType.Misc);
	}

	private void OnKnockbackStart()
	{
		if (!IsDying)
			Animator.State = PlayerAnimation.Knocked;
	}

	private void OnKnockbackEnd()
	{
		if (!IsDying)
			Animator.State = PlayerAnimation.Standing;
	}

	private void OnDeath()
	{
		// Once she is dying, further death callbacks are ignored.
		if (IsDying)
			return;

		// After a boss has died she cannot die: her health is put back to 1.
		if (BossDied)
		{
			Character.Health = 1;
			return;
		}

		IsDying = true;
		StopFingMoving();
		foreach (Tool tool in Tools)
		{
			tool.Abort();
		}
		Animator.State = PlayerAnimation.Dying;
		Services.CoroutineManager.StartCoroutine(Dying());
	}

	/// <summary>
	/// Waits DeathTime, fades out, restarts the room, then runs AfterRestartRoomFadeBack to restore
	/// and fade her back in.
	/// </summary>
	private IEnumerator Dying()
	{
		yield return Core.Utility.Coroutines.WaitForTime(Constants.Player.DeathTime);
		yield return Services.PostProcessCamera.Fade(Constants.Player.DeathFadeTime, false);

		Services.World.RestartRoom(true);
		Services.CoroutineManager.StartCoroutine(AfterRestartRoomFadeBack());
	}

	#region IWorldObject

	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		StopFingMoving();
		restarting = restartingRoom;
		// On a restart, PreRoomTransitionEnd puts her feet on the triggering object's
		// PlayerPosition.
		if (restartingRoom)
		{
			restartPosition = triggeredObject.PlayerPosition;
		}
	}

	public void PreRoomTransitionTick(float f)
	{
	}

	public void PreRoomTransitionEnd()
	{
		if (restarting)
		{
			Character.SetFeetPosition(restartPosition);
		}
	}

	public void RoomTransitionBegin(ITransportationObject triggeredObject)
	{
		BossDied = false;
		transitionStart = Character.FeetPosition;
		transitionEnd = triggeredObject.Target.PlayerPosition;
	}

	public void RoomTransitionTick(float f)
	{
		// SmoothStep eases in and out. At f = 0.25 she has covered 0.25² × (3 − 0.5) = 0.15625 of
		// the way, and at f = 0.5 exactly half.
		Character.SetFeetPosition(Vector2.Lerp(transitionStart, transitionEnd, Mathf.SmoothStep(0, 1, f)));
	}

	public void RoomTransitionEnd()
	{
		// Snaps her to the end so she finishes exactly on the target position.
		Character.SetFeetPosition(transitionEnd);
	}

	public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
	{
		StopFingMoving();
		BossDied = false;
		restarting = restartingRoom;
		// A restart uses the triggering object's own position, while a zone change uses its
		// target's.
		transitionEnd = restartingRoom ? triggeredObject.PlayerPosition : triggeredObject.Target.PlayerPosition;
	}

	public void ZoneTransitionFadeOutTick(float f)
	{
	}

	public void ZoneTransitionFadeOutEnd()
	{
		Character.SetFeetPosition(transitionEnd);
	}

	public void ZoneTransitionFadeInBegin()
	{
	}

	public void ZoneTransitionFadeInTick(float f)
	{
	}

	public void ZoneTransitionEnd()
	{
	}

	#endregion
}
