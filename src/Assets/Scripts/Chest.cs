using Core;
using Core.Collision;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

// A chest of the room: Ittle opens it by walking into it from below. It marks the room's chest open (on the map too) and
// opens the room's warps; a money chest sends its money to the HUD as coins, any other gives its item to the profile and
// shows the info screen, which holds the game until Ittle has seen it.
public class Chest : PrefabListItem, IRoomObject
{
	[SerializeField] private RectCollider _bodyCollider = null;

	private bool opened;

	public override ObjectType Type { get { return ObjectType.Chest; } }
	public Transform Transform { get { return transform; } }
	public RectCollider Collider { get { return _bodyCollider; } }
	public SpriteAnimation Sprite { get; private set; }
	public IRoom Room { get; private set; }
	public int CardIndex { get; set; }
	public InfoScreen.Screen Item { get; set; }
	public int Money { get; set; }
	// MechaItan's money chest: hidden until he drops it (MechaItan.Chest); once opened, the stairs follow.
	public bool BossDrop { get; set; }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Room = owningRoom;
		Position2D.Set2DPositionAutoDepth(transform, tilePosition);
		opened = Services.ProfileManager.ActiveProfile.IsChestOpen(owningRoom);
		Sprite = Services.AnimationManager.CreateAnimation("Chest", transform);
		Sprite.Play(opened ? "Open" : "Closed");
		_bodyCollider.CollisionCallback += OnCollision;
		if (BossDrop)
		{
			Sprite.Visible = false;
			MechaItan.Chest = this;
		}
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		_bodyCollider.CollisionCallback -= OnCollision;
		_bodyCollider.Unregister();
		Sprite.Destroy();
	}

	public void Activate()
	{
		Sprite.Visible = true;
		_bodyCollider.Register();
		// MechaItan's chest lands once he is beaten: he stays beaten.
		Profile profile = Services.ProfileManager.ActiveProfile;
		if (BossDrop && !profile.DefeatedCastleBoss.Value)
			profile.DefeatedCastleBoss = new Profile.Progress(true);
	}

	private void OnCollision(RectCollider self, RectCollider other)
	{
		if (!opened && Services.Player.Facing == Direction.Up)
			Open();
	}

	private void Open()
	{
		opened = true;
		Sprite.Play("Open");

		Profile profile = Services.ProfileManager.ActiveProfile;
		profile.OpenChestInCurrentRoom();
		((global::Room)Room).ActivateWarps();
		Services.HUD.Map.OpenChest(this);
		if (Money > 0)
		{
			// A coin for each CoinWorth, flying one after another; each adds its worth as it reaches the HUD.
			Services.Player.HasOpenedMoneyChestRecently = true;
			for (int i = 0; i < Money / Coin.CoinWorth; i++)
				new GameObject("Coin").AddComponent<Coin>().Initialize(transform.position, 1f + i * 0.05f);
			return;
		}

		switch (Item)
		{
			case InfoScreen.Screen.FireSword:
				profile.FireSwordUnlocked = new Profile.Progress(true);
				break;
			case InfoScreen.Screen.IceWand:
				profile.IceWandUnlocked = new Profile.Progress(true);
				break;
			case InfoScreen.Screen.PortalWand:
				profile.PortalWandUnlocked = new Profile.Progress(true);
				break;
			case InfoScreen.Screen.Map:
				profile.NumMaps++;
				break;
			case InfoScreen.Screen.Card:
				profile.UnlockCard(CardIndex);
				break;
			case InfoScreen.Screen.Artifact:
				profile.GotArtifact = new Profile.Progress(true);
				break;
		}
		Services.Player.RefreshTools();

		// The paper piece itself goes to the profile when it reaches the HUD (InfoScreen).
		Services.Player.GainItem();
		Services.WorldCamera.InfoScreen.Begin(Item, this);
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		if (!BossDrop || Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value)
			Activate();
	}

	public void PreExitBegin()
	{
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
		_bodyCollider.Unregister();
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}
}
