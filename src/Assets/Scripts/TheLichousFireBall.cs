using UnityEngine;

// A fire ball of the ring that TheLichousTurnip casts.
public class TheLichousFireBall : Projectile
{
	public override void Fire(Vector2 direction, Vector2 position)
	{
		// The ball's flight and hits belong to the issue "Bosses: TheRuby, DeerJenny, TheLichousTurnip and MechaItan".
		throw new System.NotImplementedException();
	}
}
