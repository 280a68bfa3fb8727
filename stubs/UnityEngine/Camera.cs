// Stand-in for UnityEngine.Camera (Unity engine): the maths between world, viewport and screen points (orthographic or perspective), no drawing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		private const float FieldOfView = 60f;

		[NonSerialized] private float _aspect;
		[NonSerialized] private bool _aspectSet;

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Object found in FindObjectsOfType(typeof(Camera)))
				{
					Camera camera = (Camera)found;
					if (camera.enabled && camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float nearClipPlane { get; } = 0.3f;

		// The part of the screen (or target texture) drawn into, from 0 to 1.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public RenderTexture targetTexture { get; set; }

		public Rect pixelRect
		{
			get
			{
				float w = targetTexture != null ? targetTexture.width : Screen.width;
				float h = targetTexture != null ? targetTexture.height : Screen.height;
				float xMin = Mathf.Clamp01(rect.xMin) * w;
				float yMin = Mathf.Clamp01(rect.yMin) * h;
				float xMax = Mathf.Clamp01(rect.xMax) * w;
				float yMax = Mathf.Clamp01(rect.yMax) * h;
				return new Rect(xMin, yMin, xMax - xMin, yMax - yMin);
			}
		}

		// Width over height: the pixel rect's, unless set.
		public float aspect
		{
			get
			{
				if (_aspectSet)
				{
					return _aspect;
				}
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set
			{
				_aspect = value;
				_aspectSet = true;
			}
		}

		// Half the height of the view at the distance (in the camera's space).
		private float HalfHeight(float distance)
		{
			return orthographic ? orthographicSize : distance * Mathf.Tan(FieldOfView * 0.5f * Mathf.Deg2Rad);
		}

		private Vector3 ToCamera(Vector3 world)
		{
			return Quaternion.Inverse(transform.rotation) * (world - transform.position);
		}

		private Vector3 FromCamera(Vector3 local)
		{
			return transform.position + transform.rotation * local;
		}

		// x and y from 0 to 1 across the view, z the distance in front of the camera.
		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = ToCamera(position);
			float halfHeight = HalfHeight(local.z);
			float halfWidth = halfHeight * aspect;
			return new Vector3(local.x / (2f * halfWidth) + 0.5f, local.y / (2f * halfHeight) + 0.5f, local.z);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float halfHeight = HalfHeight(position.z);
			float halfWidth = halfHeight * aspect;
			return FromCamera(new Vector3((position.x - 0.5f) * 2f * halfWidth, (position.y - 0.5f) * 2f * halfHeight, position.z));
		}

		// Pixels from the bottom-left of the screen, z the distance in front of the camera.
		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 viewport = WorldToViewportPoint(position);
			Rect r = pixelRect;
			return new Vector3(r.x + viewport.x * r.width, r.y + viewport.y * r.height, viewport.z);
		}

		private Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		// From the near plane at the screen point, along the view.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			viewport.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(viewport);
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
