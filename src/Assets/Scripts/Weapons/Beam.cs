/*
 * Draws a beam as a unit quad that extends along local +x, rotated toward a direction and
 * stretched to a length. Awake builds the quad data and hides the beam. While the beam is shown
 * and has a direction, Tick asks the collision manager for a beam length up to maxLength, then
 * rescales and rebuilds the mesh with that length.
 */
using UnityEngine;
using Core.Collision;

class Beam : MonoBehaviour
{
	[SerializeField]
	Material _material;
	[SerializeField]
	GameObject _rotateObject;
	[SerializeField]
	GameObject _scaleObject;
	[SerializeField]
	MeshFilter _meshFilter;

	private Vector2 direction;
	private float maxLength;

	private Vector3[] vertices = new Vector3[4];
	private Vector2[] uv = new Vector2[4];
	private int[] triangles = new int[6];

	/// <summary>
	/// The beam counts as shown while the rotate object is active.
	/// </summary>
	private bool IsActive
	{
		get
		{
			return _rotateObject.active;
		}
	}
	
	#region Collision
	public CollisionTags CollisionTags
	{
		get;
		set;
	}
	#endregion
	void Awake()
	{
		_meshFilter.mesh = new Mesh();
		
		vertices = new Vector3[]
		{
			new Vector3(0f, -0.5f, 0f),
			new Vector3(1f, -0.5f, 0f),
			new Vector3(0f, 0.5f, 0f),
			new Vector3(1f, 0.5f, 0f)
		};

		
		uv = new Vector2[]
		{
			new Vector2(0f, 0f),
			new Vector2(1f, 0f),
			new Vector2(0f, 1f),
			new Vector2(1f, 1f)
		};

		
		triangles = new int[]
		{
			2, 3, 1,
			2, 1, 0,
		};

		_meshFilter.GetComponent<Renderer>().material = _material;

		// Starts with no collision tags.
		CollisionTags = CollisionTags.None;

		Hide();
	}

	void Start()
	{
		transform.localPosition = new Vector3(0.5f, -0.5f, 0f);
	}
	
	public void Show()
	{
		_rotateObject.SetActiveRecursively(true);
	}
	
	public void Hide()
	{
		_rotateObject.SetActiveRecursively(false);
	}

	public void SetWidth(float width)
	{
		Vector3 scale = _scaleObject.transform.localScale;
		scale.y = width;
		_scaleObject.transform.localScale = scale;
	
	}

	public void SetMaxLength(float maxLength)
	{
		this.maxLength = maxLength;
	}

	public void SetActualLength(float length)
	{
		Vector3 scale = _scaleObject.transform.localScale;
		scale.x = length;
		_scaleObject.transform.localScale = scale;

		// U runs from 0 to length, e.g. a length of 3.5 gives u from 0 to 3.5 along the beam.
		uv[0] = new Vector3(0f, 0f);
		uv[1] = new Vector3(length, 0f);
		uv[2] = new Vector3(0f, 1f);
		uv[3] = new Vector3(length, 1f);

		// The mesh is rebuilt from the cached arrays on every call.
		_meshFilter.mesh.Clear(true);

		_meshFilter.mesh.vertices = vertices;
		_meshFilter.mesh.uv = uv;
		_meshFilter.mesh.triangles = triangles;
	}
	
	public void SetDirection(Vector2 direction)
	{
		// The parameter is normalized before use. A zero vector stays zero, and Tick skips a zero
		// direction.
		direction = direction.normalized;
		
		_rotateObject.transform.localRotation = Quaternion.Euler(0, 0, Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg);
		
		this.direction = direction;
	}

	/// <summary>
	/// Should be called after all game object updates.
	/// </summary>
	public void Tick()
	{
		if (IsActive == true && direction != Vector2.zero)
		{
			// Casts from the mesh position along direction × maxLength and uses the returned value
			// as the new length.
			SetActualLength(Services.CollisionManager.Beam(_meshFilter.transform.position, direction * maxLength, CollisionTags));
		}
	}
}
