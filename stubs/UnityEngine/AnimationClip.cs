// Stand-in for UnityEngine.AnimationClip (Unity engine): a keyframed animation's length and wrap mode (no curves).
namespace UnityEngine
{
	public class AnimationClip : Object
	{
		public float length { get; set; }

		public WrapMode wrapMode { get; set; }
	}
}
