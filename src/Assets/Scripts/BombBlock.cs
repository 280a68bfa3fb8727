/// <summary>
/// A Block that bombs can blow, typed as BombBlock.
/// </summary>
public class BombBlock : Block
{
	public override bool IsBombable { get { return true; } }

	public override World.ObjectType Type { get { return World.ObjectType.BombBlock; } }
}
