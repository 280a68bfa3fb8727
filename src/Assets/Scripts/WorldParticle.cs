using UnityEngine;

using Core;

public class WorldParticle : MonoBehaviour, IUpdatable
{
	[SerializeField]
	private UnityEngine.ParticleSystem _particlePrefab;
	[SerializeField]
	private float _minDelay;
	[SerializeField]
	private float _maxDelay = 1.0f;
	[SerializeField]
	private float _destroyTime = 3.0f;

	private float delay;

	private Vector2[] positions;

	public int UpdateOrder { get { return 0; } }
	public int StartOrder { get { return 0; } }

	/// <summary>
	/// Must be called before the first Tick, because positions is null until then. The array must
	/// not be empty, since the random index uses Length as its exclusive upper bound.
	/// </summary>
	public void Create(Vector2[] positions)
	{
		this.positions = positions;

		// Prefab position.
		transform.localPosition = Vector3.zero;

		// Force ourselvs to update.
		UpdateManager.Add(this, UpdateLayer.Active);
	}

	public void OnDestroy()
	{
		// Remove ourselves so we stop updating.
		UpdateManager.Remove(this, UpdateLayer.Active);
	}

	public void Initialize() { }

	public void Cleanup() { }

	public void Tick()
	{
		// need to guard against the front gates which have an up update, but then get removed
		// on zone transition
		if (this == null)
			return;

		// Count down if we have a delay active.
		delay -= Constants.Elapsed;

		// Is delay over?
		if (delay < 0.0f)
		{
			// Pick a position at random.
			Vector2 position = positions[Random.Range(0, positions.Length)];

			// Instantiate particle.
			var particle = Instantiate(_particlePrefab, Vector3.zero, Quaternion.identity);

			// Remember that this particle system belongs to us.
			particle.transform.parent = transform;

			// Position particle relative to its parent with local coordinates.
			particle.transform.localPosition = new Vector2(position.x, -position.y) + new Vector2(0.5f, -0.5f);

			// Destory game object after a delay should be long enough.
			Destroy(particle.gameObject, _destroyTime);

			// Get a random delay.
			delay = Random.Range(_minDelay, _maxDelay);
		}
	}

	public void LateTick() { }
}
