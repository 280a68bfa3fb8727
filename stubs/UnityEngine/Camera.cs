// Stand-in for UnityEngine.Camera (Unity engine): the maths between world, viewport and screen points (orthographic or perspective), no drawing.
using System;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		[SerializeField] private bool _orthographic;
		[SerializeField] private float _orthographicSize = 5f;
		[SerializeField] private float _fieldOfView = 60f;
		[SerializeField] private float _nearClipPlane = 0.3f;
		[SerializeField] private Rect _rect = new Rect(0f, 0f, 1f, 1f);
		[SerializeField] private RenderTexture _targetTexture;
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

		public bool orthographic
		{
			get { return _orthographic; }
			set { _orthographic = value; }
		}

		public float orthographicSize
		{
			get { return _orthographicSize; }
			set { _orthographicSize = value; }
		}

		public float fieldOfView
		{
			get { return _fieldOfView; }
			set { _fieldOfView = value; }
		}

		public float nearClipPlane
		{
			get { return _nearClipPlane; }
			set { _nearClipPlane = value; }
		}

		// The part of the screen (or target texture) drawn into, from 0 to 1.
		public Rect rect
		{
			get { return _rect; }
			set { _rect = value; }
		}

		public RenderTexture targetTexture
		{
			get { return _targetTexture; }
			set { _targetTexture = value; }
		}

		public Rect pixelRect
		{
			get
			{
				float w = _targetTexture != null ? _targetTexture.width : Screen.width;
				float h = _targetTexture != null ? _targetTexture.height : Screen.height;
				float xMin = Mathf.Clamp01(_rect.xMin) * w;
				float yMin = Mathf.Clamp01(_rect.yMin) * h;
				float xMax = Mathf.Clamp01(_rect.xMax) * w;
				float yMax = Mathf.Clamp01(_rect.yMax) * h;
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
			return _orthographic ? _orthographicSize : distance * Mathf.Tan(_fieldOfView * 0.5f * Mathf.Deg2Rad);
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

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewportPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
		}

		// From the near plane at the screen point, along the view.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 viewport = ScreenToViewportPoint(position);
			viewport.z = _nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(viewport);
			Vector3 direction = _orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
