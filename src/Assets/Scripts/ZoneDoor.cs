/*
 * Behaves as NewDoor but reports its object type as ZoneDoor.
 */
using World.Interfaces;

public class ZoneDoor : NewDoor
{
	public override World.ObjectType Type { get { return World.ObjectType.ZoneDoor; } }
}
