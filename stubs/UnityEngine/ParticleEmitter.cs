// Stand-in for UnityEngine.ParticleEmitter (Unity engine, legacy particles): whether it emits, and the longest its particles live (nothing is drawn).
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		[SerializeField] private bool _emit = true;
		[SerializeField] private float _maxEnergy = 3f;

		public bool emit
		{
			get { return _emit; }
			set { _emit = value; }
		}

		public float maxEnergy
		{
			get { return _maxEnergy; }
			set { _maxEnergy = value; }
		}
	}
}
