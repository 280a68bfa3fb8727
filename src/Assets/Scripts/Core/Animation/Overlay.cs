using System.Collections;
using Coroutines;
using UnityEngine;
using LightSettings = Core.ConstantTypes.Lightings.LightSettings;

namespace Core.Animation
{
	// The post-process overlay over the world: the light camera's picture, the room's lighting, the fade (Multiplier:
	// 0 is black, 1 is fully shown) and the flash (how much brighter than normal it is drawn now).
	public class Overlay : MonoBehaviour
	{
		private ICoroutineID flashCoroutine;

		public Texture Texture { get; set; }
		public Vector2 TexCoordStart { get; set; }
		public Vector2 TexCoordEnd { get; set; }
		public float Multiplier { get; set; } = 1f;
		public LightSettings Lighting { get; private set; }
		public float FlashStrength { get; private set; }

		public void SetLighting(int lightingIndex)
		{
			Lighting = Constants.Lightings.GetLighting(lightingIndex);
		}

		// Lights the overlay up by strength and lets it fade back to normal over time seconds.
		public void Flash(float strength, float time)
		{
			flashCoroutine.Stop();
			flashCoroutine = Services.CoroutineManager.StartCoroutine(Flashing(strength, time));
		}

		private IEnumerator Flashing(float strength, float time)
		{
			for (float counter = 0f; counter < time; counter += Constants.Elapsed)
			{
				FlashStrength = strength * (1f - counter / time);
				yield return null;
			}

			FlashStrength = 0f;
			flashCoroutine = null;
		}
	}
}
