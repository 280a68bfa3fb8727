// Stand-in for UnityEngine.AudioClip (Unity engine): a sound's length in samples, its frequency and channels (no audio data).
namespace UnityEngine
{
	public class AudioClip : Object
	{
		private AudioClip(string name, int samples, int channels, int frequency)
		{
			this.name = name;
			this.samples = samples;
			this.channels = channels;
			this.frequency = frequency;
		}

		public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
		{
			return new AudioClip(name, lengthSamples, channels, frequency);
		}

		public int samples { get; private set; }

		public int channels { get; private set; }

		public int frequency { get; private set; }

		// Seconds.
		public float length
		{
			get { return frequency > 0 ? (float)samples / frequency : 0f; }
		}
	}
}
