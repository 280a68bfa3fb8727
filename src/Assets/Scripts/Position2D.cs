using UnityEngine;
using Core;
using Core.Utility;

// The game-space position of an object: x to the right, y down, one unit per tile. Unity space is (x, -y, z),
// where z is the depth: smaller z is drawn in front. With AutoDepth a position sets the depth from its y, so
// lower objects are drawn in front of higher ones.
public class Position2D : MonoBehaviour
{
	// In front of every depth the game draws at.
	public const float MaxDepth = -100f;

	// Depth of the objects in the top row of the world; each tile further down comes DepthPerTile nearer.
	private const float TopRowDepth = 90f;
	private const float DepthPerTile = 0.01f;

	[SerializeField] private bool _autoDepth = true;

	public bool AutoDepth
	{
		get { return _autoDepth; }
		set { _autoDepth = value; }
	}

	public Vector2 Position
	{
		get { return FromVector3(transform.position); }
		set { transform.position = ToVector3(value, AutoDepth ? GetDepth(value) : transform.position.z); }
	}

	public Point TilePosition
	{
		get { return Position.ToTilePosition(); }
		set { Position = value.ToWorldPosition(); }
	}

	public float Depth
	{
		get { return transform.position.z; }
		set { SetDepth(transform, value); }
	}

	public static Vector3 ToVector3(Vector2 position, float depth)
	{
		return new Vector3(position.x, -position.y, depth);
	}

	public static Vector2 FromVector3(Vector3 position)
	{
		return new Vector2(position.x, -position.y);
	}

	// The depth of an object standing with its feet at that game-space position.
	public static float GetDepth(Vector2 feet)
	{
		return TopRowDepth - feet.y * DepthPerTile;
	}

	public static void SetDepth(Transform transform, float depth)
	{
		Vector3 position = transform.position;
		position.z = depth;
		transform.position = position;
	}

	public static void Set2DPosition(Transform transform, Vector2 position, float depth)
	{
		transform.position = ToVector3(position, depth);
	}

	public static void Set2DPosition(Transform transform, Point tile, float depth)
	{
		Set2DPosition(transform, tile.ToWorldPosition(), depth);
	}

	public static void Set2DPositionAutoDepth(Transform transform, Vector2 position)
	{
		transform.position = ToVector3(position, GetDepth(position));
	}

	public static void Set2DPositionAutoDepth(Transform transform, Point tile)
	{
		Set2DPositionAutoDepth(transform, tile.ToWorldPosition());
	}

	public static void Set2DPositionNoDepthChange(Transform transform, Vector2 position)
	{
		transform.position = ToVector3(position, transform.position.z);
	}
}
