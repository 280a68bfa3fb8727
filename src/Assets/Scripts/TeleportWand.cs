/*
 * On use, spawns a TeleportBolt at Ittle's centre and fires it the way the tool points. The use
 * lasts as long as the current animation, on the player's update layer.
 */
using System.Collections;
using Core;
using UnityEngine;

// The portal wand: shoots a bolt, and what the bolt hits is teleported onto Ittle's active portal block.
public class TeleportWand : Tool
{
	[SerializeField]
	private TeleportBolt _boltPrefab;

	protected override PlayerAnimation UseAnimation { get { return PlayerAnimation.TeleportWandUse; } }
	protected override float CooldownTime { get { return Constants.TeleportWand.Cooldown; } }
	protected override float CancelTime { get { return Constants.TeleportWand.CancelTime; } }
	protected override string UseSoundName { get { return "Teleport Wand Use"; } }

	protected override void BeginUsing(Direction toolDirection)
	{
		base.BeginUsing(toolDirection);

		// A fresh bolt is made for each use, and the bolt removes itself when it hits something.
		TeleportBolt bolt = Instantiate(_boltPrefab);
		bolt.Fire(toolDirection, Services.Player.Character.Center);
	}

	protected override IEnumerator GetUsingCoroutine(Direction toolDirection)
	{
		return Core.Utility.Coroutines.WaitForTime(Animator.GetCurrentAnimationSettings().Length, UpdateLayer.Player);
	}
}
