using UnityEngine;

namespace Core.ConstantTypes
{
	public class CameraSettings
	{
		public Vector2 PlayerFollowOffset { get; init; }
		public float FloorCurtainsCameraOffset { get; init; }
	}
}
