using UnityEngine;

// Makes the sparkles that fly from a dead enemy to the doors it opens.
public class SparkleManager : MonoBehaviour
{
	[SerializeField]
	private Sparkle _sparklePrefab;

	public Sparkle CreateSingle(Vector3 startPosition, Vector3 endPosition, bool removeOnArrival)
	{
		Sparkle sparkle = Instantiate(_sparklePrefab);
		sparkle.transform.position = startPosition;
		if (removeOnArrival)
			sparkle.Life = 0f;

		sparkle.Begin(startPosition, endPosition);
		return sparkle;
	}
}
