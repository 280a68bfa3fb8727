// Stand-in for UnityEngine.AudioClip (Unity engine): a sound's length in samples and its frequency (no audio data).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		internal AudioClip(string name, int samples, int frequency)
		{
			this.name = name;
			this.samples = samples;
			this.frequency = frequency;
		}

		public int samples { get; private set; }

		public int frequency { get; private set; }

		// Seconds.
		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}
	}
}
