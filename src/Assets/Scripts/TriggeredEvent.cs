/*
 * Runs a stored command once its trigger group is fully activated. The completion handler is
 * hooked in CreateVisuals and unhooked in DestroyVisuals. Between entering and leaving a room, the
 * object's GameObject sits in the group's portal object list. Unlock passes Command and the
 * completing group to EventManager.RunCommand.
 */
using UnityEngine;
using World.Interfaces;
using World.Settings;

public class TriggeredEvent : PrefabListItem, World.Interfaces.ITriggeredEvent
{
	public override World.ObjectType Type { get { return World.ObjectType.TriggeredEvent; } }
	public ITriggerGroup TriggerGroup { get; set; }
	public Transform Transform { get { return transform; } }
	public string Command { get; set; }

	// IRoomObject interface
	public void CreateVisuals(Core.Point tilePosition, IRoom owningRoom)
	{
		Position2D.Set2DPositionAutoDepth(transform, tilePosition);

		// Hooked at creation rather than on room entry, so it stays hooked until DestroyVisuals
		// runs.
		TriggerGroup.AllTriggersActivated += Unlock;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		TriggerGroup.AllTriggersActivated -= Unlock;
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
		// Added on entry and removed again in PreExitBegin.
		TriggerGroup.PortalObjects.Add(gameObject);
	}

	public void PreExitBegin()
	{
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
		EventManager.RunCommand(Command, triggerGroup);
	}
}
