/*
 * Plain settable pair: a Vector2 player-follow offset and a float floor-curtains offset.
 */
using UnityEngine;

namespace Core.ConstantTypes
{
	public class CameraSettings
	{
		public Vector2 PlayerFollowOffset { get; set; }
		public float FloorCurtainsCameraOffset { get; set; }
	}
}
