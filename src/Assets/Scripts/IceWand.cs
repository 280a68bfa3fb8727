using System.Collections;
using Core;
using UnityEngine;

// Shoots an ice bullet where Ittle looks: it freezes enemies, and the wall it hits turns into an ice mirror.
public class IceWand : Tool
{
	[SerializeField]
	private IceBullet _bulletPrefab;

	protected override PlayerAnimation UseAnimation { get { return PlayerAnimation.IceWandUse; } }
	protected override float CooldownTime { get { return Constants.IceWand.Cooldown; } }
	protected override float CancelTime { get { return Constants.IceWand.CancelTime; } }
	protected override string UseSoundName { get { return "Ice Wand Use"; } }

	protected override void BeginUsing(Direction toolDirection)
	{
		base.BeginUsing(toolDirection);

		IceBullet bullet = Instantiate(_bulletPrefab);
		bullet.Fire(toolDirection, Services.Player.Character.Center);
	}

	protected override IEnumerator GetUsingCoroutine(Direction toolDirection)
	{
		return Core.Utility.Coroutines.WaitForTime(Animator.GetCurrentAnimationSettings().Length, UpdateLayer.Player);
	}
}
