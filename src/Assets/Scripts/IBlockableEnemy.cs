/// <summary>
/// MeleeWeapon calls Block instead of TakeDamage on enemies whose CanBlock is true.
/// </summary>
public interface IBlockableEnemy
{
	bool CanBlock { get; }

	void Block();
}
