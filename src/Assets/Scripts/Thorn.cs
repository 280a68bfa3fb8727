using UnityEngine;

// The thorn that a Cactus or a PetalSlug shoots.
public class Thorn : Projectile
{
	public override void Fire(Vector2 direction, Vector2 position)
	{
		// The thorn's flight and hit (with its constants) belong to the issue "Enemies: each regular enemy fights in its room".
		throw new System.NotImplementedException();
	}
}
