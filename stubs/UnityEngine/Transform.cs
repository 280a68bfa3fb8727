// Stand-in for UnityEngine.Transform (Unity engine): position, rotation and scale of a GameObject in its parent's space, and the hierarchy.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Transform : Component, IEnumerable
	{
		internal readonly List<Transform> children = new List<Transform>();

		private Transform _parent;
		private Vector3 _localPosition = Vector3.zero;
		private Quaternion _localRotation = Quaternion.identity;
		private Vector3 _localScale = Vector3.one;

		internal Transform()
		{
		}

		public Vector3 localPosition
		{
			get { return _localPosition; }
			set { _localPosition = value; }
		}

		public Quaternion localRotation
		{
			get { return _localRotation; }
			set { _localRotation = value; }
		}

		public Vector3 localScale
		{
			get { return _localScale; }
			set { _localScale = value; }
		}

		public Vector3 position
		{
			get { return _parent == null ? _localPosition : _parent.TransformPoint(_localPosition); }
			set { _localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
			set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
		}

		/// <summary>
		/// Multiplies the scales component by component and ignores rotation; Unity derives
		/// lossyScale from the world matrix, so the two differ under a rotated parent with
		/// non-uniform scale.
		/// </summary>
		public Vector3 lossyScale
		{
			get { return _parent == null ? _localScale : Vector3.Scale(_parent.lossyScale, _localScale); }
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			Vector3 inParent = _localRotation * Vector3.Scale(_localScale, point) + _localPosition;
			return _parent == null ? inParent : _parent.TransformPoint(inParent);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			Vector3 inParent = _parent == null ? point : _parent.InverseTransformPoint(point);
			Vector3 local = Quaternion.Inverse(_localRotation) * (inParent - _localPosition);
			return new Vector3(Divide(local.x, _localScale.x), Divide(local.y, _localScale.y), Divide(local.z, _localScale.z));
		}

		private static float Divide(float value, float scale)
		{
			return scale == 0f ? 0f : value / scale;
		}

		public void Rotate(Vector3 eulerAngles)
		{
			_localRotation = _localRotation * Quaternion.Euler(eulerAngles);
		}

		public void Rotate(float xAngle, float yAngle, float zAngle)
		{
			Rotate(new Vector3(xAngle, yAngle, zAngle));
		}

		public void Rotate(Vector3 axis, float angle)
		{
			_localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
		}

		public Transform parent
		{
			get { return _parent; }
			set { SetParent(value, true); }
		}

		/// <summary>
		/// Internal in this stub, where Unity's Transform.SetParent is public, so code outside this
		/// assembly reparents only through parent, which passes true as Unity's setter does.
		/// </summary>
		internal void SetParent(Transform parent, bool worldPositionStays)
		{
			if (parent == _parent)
			{
				return;
			}
			for (Transform t = parent; t != null; t = t._parent)
			{
				if (t == this)
				{
					Debug.LogError("Cannot make a GameObject a child of itself.");
					return;
				}
			}
			Vector3 worldPosition = position;
			Quaternion worldRotation = rotation;
			Vector3 worldScale = lossyScale;
			List<GameObject> tree = EngineHost.Subtree(gameObject);
			bool[] before = EngineHost.ActiveStates(tree);
			if (_parent != null)
			{
				_parent.children.Remove(this);
			}
			_parent = parent;
			if (parent != null)
			{
				parent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = parent == null ? Vector3.one : parent.lossyScale;
				_localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
			}
			EngineHost.ActivityChanged(tree, before);
		}

		internal void RemoveFromParent()
		{
			if (_parent != null)
			{
				_parent.children.Remove(this);
				_parent = null;
			}
		}

		public Transform root
		{
			get
			{
				Transform t = this;
				while (t._parent != null)
				{
					t = t._parent;
				}
				return t;
			}
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public int GetChildCount()
		{
			return children.Count;
		}

		/// <summary>
		/// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
		/// a UnityException ("Transform child out of bounds").
		/// </summary>
		public Transform GetChild(int index)
		{
			return children[index];
		}

		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				if (next == null)
				{
					return null;
				}
				current = next;
			}
			return current;
		}

		public IEnumerator GetEnumerator()
		{
			for (int i = 0; i < children.Count; i++)
			{
				yield return children[i];
			}
		}
	}
}
