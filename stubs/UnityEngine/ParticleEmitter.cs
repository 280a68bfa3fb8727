// Stand-in for UnityEngine.ParticleEmitter (Unity engine, legacy particles): whether it emits, and the longest its particles live (nothing is drawn).
namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		public bool emit { get; set; }

		public float maxEnergy { get; } = 3f;
	}
}
