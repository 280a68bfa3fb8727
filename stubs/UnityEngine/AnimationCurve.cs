// Stand-in for UnityEngine.AnimationCurve and Keyframe (Unity engine): keys joined in straight lines, or held until the next
// key where a tangent between them is infinite (a stepped key, as the editor keys a bool).
namespace UnityEngine
{
	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f)
		{
		}

		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time;
			this.value = value;
			this.inTangent = inTangent;
			this.outTangent = outTangent;
		}
	}

	public class AnimationCurve
	{
		public Keyframe[] keys;

		public AnimationCurve(params Keyframe[] keys)
		{
			this.keys = keys;
		}

		public float Evaluate(float time)
		{
			if (keys.Length == 0)
			{
				return 0f;
			}
			if (time <= keys[0].time)
			{
				return keys[0].value;
			}
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1];
				Keyframe b = keys[i];
				if (time < b.time)
				{
					if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent))
					{
						return a.value;
					}
					return Mathf.Lerp(a.value, b.value, (time - a.time) / (b.time - a.time));
				}
			}
			return keys[keys.Length - 1].value;
		}
	}
}
