using Core;
using UnityEngine;

// The magic ball that TheLichousTurnip fires in the direction it faces.
public class TheLichousMagicBall : Projectile
{
	public override void Fire(Direction direction, Vector2 position)
	{
		// The ball's flight and hits belong to the issue "Bosses: TheRuby, DeerJenny, TheLichousTurnip and MechaItan".
		throw new System.NotImplementedException();
	}
}
