using UnityEngine;

// The orb that DeerJenny summons; it lasts until she takes it away with Destroy.
public class MagicOrb : MonoBehaviour
{
	private void Start()
	{
		// What the orb does while it lasts belongs to the issue "Bosses: TheRuby, DeerJenny, TheLichousTurnip and MechaItan".
		throw new System.NotImplementedException();
	}

	public void Destroy()
	{
		Object.Destroy(gameObject);
	}
}
