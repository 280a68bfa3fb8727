using Core;
using Core.Collision;
using UnityEngine;

// The sword Ittle gets in the fire temple or from Itan: it burns, so it melts ice and lights fire basins.
public class FireSword : MeleeWeapon
{
	protected override PlayerAnimation UseAnimation { get { return PlayerAnimation.SwordUse; } }
	protected override float CooldownTime { get { return Constants.FireSword.Cooldown; } }
	protected override float CancelTime { get { return Constants.FireSword.CancelTime; } }
	protected override string UseSoundName { get { return "Fire Sword Use"; } }
	protected override DamageType DamageType { get { return DamageType.Sword; } }
	protected override float KnockBackForce { get { return Constants.FireSword.KnockBackForce; } }
	protected override float Reach { get { return Constants.FireSword.Reach; } }
	protected override CollisionTags HitTags
	{
		get { return CollisionTags.Weapon | CollisionTags.PlayerWeapon | CollisionTags.Sword | CollisionTags.BladedWeapon | CollisionTags.SwordSpin; }
	}

	public override int Damage { get { return Constants.FireSword.Damage; } }
	public override bool IsBurning { get { return true; } }
}
