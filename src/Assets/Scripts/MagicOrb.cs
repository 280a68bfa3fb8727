using System.Collections;
using Coroutines;
using UnityEngine;

// The orb that DeerJenny summons: until she takes it away with Destroy, it shoots bullets all round every while.
public class MagicOrb : MonoBehaviour
{
	[SerializeField]
	private MagicOrbBullet _bulletPrefab;
	[SerializeField]
	private float _fireTime = 3f;
	[SerializeField]
	private int _bullets = 8;

	private ICoroutineID fireCoroutine;

	private void Start()
	{
		fireCoroutine = Services.CoroutineManager.StartCoroutine(Fire());
	}

	private IEnumerator Fire()
	{
		while (true)
		{
			yield return Core.Utility.Coroutines.WaitForTime(_fireTime);

			for (int i = 0; i < _bullets; i++)
			{
				float angle = 2f * Mathf.PI * i / _bullets;
				Instantiate(_bulletPrefab).Fire(new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)), Position2D.FromVector3(transform.position));
			}
		}
	}

	public void Destroy()
	{
		fireCoroutine.Stop();
		Object.Destroy(gameObject);
	}
}
