/*
 * A door tile that, while open, sends the player to the linked room when their feet enter its
 * one-unit square. On room entry it opens if it is an Open door or its trigger group has every
 * trigger on; otherwise its body collider blocks the way until AllTriggersActivated calls Unlock.
 * EnterTransitionEnd registers the collider, the handler and the update, and PreExitBegin undoes
 * whichever of these are still in place.
 */
using Core;
using Core.Collision;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class NewDoor : PrefabListItem, IDoor, IUpdatable
{
	[SerializeField] private RectCollider _bodyCollider = null;

	private SpriteAnimation sprite;
	private bool isUpdating;

	public override ObjectType Type { get { return ObjectType.NewDoor; } }
	public ITransportationObject Me { get; set; }
	public ITransportationObject LinkedDoor { get; set; }
	public ITriggerGroup TriggerGroup { get; set; }
	public DoorType DoorType { get; set; }

	public Transform Transform { get { return transform; } }
	public Vector2 WorldPosition { get; private set; }
	public bool IsOpen { get; private set; }

	public int UpdateOrder { get { return Constants.UpdateOrder.Stair; } }
	public int StartOrder { get { return Constants.StartupOrder.Stair; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		WorldPosition = Core.Utility.Position.ToWorldPosition(tilePosition);
		Position2D.Set2DPosition(transform, WorldPosition, Constants.DepthOrder.BelowShadow);

		// Monster doors take the room's monster trigger group; other types keep the TriggerGroup
		// they were given.
		if (DoorType == DoorType.Monster)
			TriggerGroup = ((Room)owningRoom).MonsterTriggerGroup;

		sprite = Services.AnimationManager.CreateAnimation("Door", transform);
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		sprite.Destroy();
	}

	public void EnterTransitionBegin()
	{
		// Any door not of the Open type needs a TriggerGroup here.
		IsOpen = DoorType == DoorType.Open || TriggerGroup.IsAllTriggersOn;
		sprite.Play(IsOpen ? "Open" : "Closed");
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		if (!IsOpen)
		{
			_bodyCollider.Register();
			TriggerGroup.AllTriggersActivated += Unlock;
		}

		// Removed from the group's portal objects again in PreExitBegin.
		if (TriggerGroup != null)
			TriggerGroup.PortalObjects.Add(gameObject);

		UpdateManager.Add(this);
		isUpdating = true;
	}

	public void PreExitBegin()
	{
		if (isUpdating)
		{
			UpdateManager.Remove(this);
			isUpdating = false;
		}

		// IsOpen is checked again: if Unlock has already run, it removed the collider and the
		// handler itself, so they are skipped here.
		if (!IsOpen)
		{
			_bodyCollider.Unregister();
			TriggerGroup.AllTriggersActivated -= Unlock;
		}

		if (TriggerGroup != null)
			TriggerGroup.PortalObjects.Remove(gameObject);
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}

	private void Unlock(ITriggerGroup triggerGroup)
	{
		// Unsubscribes first so the door unlocks only once.
		TriggerGroup.AllTriggersActivated -= Unlock;
		_bodyCollider.Unregister();
		IsOpen = true;
		sprite.Play("Open");
	}

	public void Initialize()
	{
	}

	public void Cleanup()
	{
	}

	public void Tick()
	{
		if (!IsOpen)
			return;

		Vector2 feet = Services.Player.Character.FeetPosition;
		// Feet must lie in [x, x+1) and [y, y+1); a door at (4,2) takes feet at (4.5,2.9) but not
		// at (5,2).
		if (feet.x >= WorldPosition.x && feet.x < WorldPosition.x + 1 && feet.y >= WorldPosition.y && feet.y < WorldPosition.y + 1)
			Services.World.ChangeRoom(Me);
	}

	public void LateTick()
	{
	}
}
