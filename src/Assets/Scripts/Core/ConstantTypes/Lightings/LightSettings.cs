/*
 * Holds one read-only Mix value, set once by the constructor.
 */
namespace Core.ConstantTypes.Lightings
{
	public class LightSettings
	{
		public LightSettings(float mix)
		{
			Mix = mix;
		}

		public float Mix { get; }
	}
}
