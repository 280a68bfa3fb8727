/// <summary>
/// The kinds of damage a hit carries when passed to TakeDamage.
/// </summary>
public enum DamageType
{
	Misc,
	Bump,
	Sword,
	Fire,
	Axe,
	Explosion,
	Electricity,
}
