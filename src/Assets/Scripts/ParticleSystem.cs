using System.Collections;
using Coroutines;
using UnityEngine;

// The game's handle on a particle effect made by the ParticleSystemManager. A self-contained one ends itself: once
// it has stopped emitting and its last particles are gone, its object is destroyed.
public class ParticleSystem
{
	private readonly bool isSelfContained;
	private ICoroutineID endCoroutine;

	public Transform Transform { get; private set; }

	public ParticleSystem(string name, Transform parent = null, bool isSelfContained = false)
	{
		this.isSelfContained = isSelfContained;
		Transform = Services.ParticleSystemManager.CreateParticleSystem(name, parent);
	}

	public bool Emit
	{
		set
		{
			if (Transform == null)
				return;

			foreach (ParticleEmitter emitter in Transform.GetComponentsInChildren<ParticleEmitter>())
				emitter.emit = value;
			foreach (UnityEngine.ParticleSystem system in Transform.GetComponentsInChildren<UnityEngine.ParticleSystem>())
				system.enableEmission = value;

			if (isSelfContained)
			{
				endCoroutine.Stop();
				endCoroutine = value ? null : Services.CoroutineManager.StartCoroutine(End());
			}
		}
	}

	// The longest time a particle lives.
	public float MaxEnergy
	{
		get
		{
			float maxEnergy = 0f;
			foreach (ParticleEmitter emitter in Transform.GetComponentsInChildren<ParticleEmitter>())
				maxEnergy = Mathf.Max(maxEnergy, emitter.maxEnergy);
			foreach (UnityEngine.ParticleSystem system in Transform.GetComponentsInChildren<UnityEngine.ParticleSystem>())
				maxEnergy = Mathf.Max(maxEnergy, system.startLifetime);
			return maxEnergy;
		}
	}

	private IEnumerator End()
	{
		yield return Core.Utility.Coroutines.WaitForTime(MaxEnergy);

		endCoroutine = null;
		if (Transform != null)
			Object.Destroy(Transform.gameObject);
	}
}
