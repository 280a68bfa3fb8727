/*
 * Creates a WallShadow under this object on a tile, at shadow depth.
 */
using Core;
using UnityEngine;

public class WallShadowMap : MonoBehaviour
{
	[SerializeField] private WallShadow _shadowPrefab;

	public void AddShadow(Point tile)
	{
		WallShadow shadow = Instantiate(_shadowPrefab);
		shadow.transform.parent = transform;
		Position2D.Set2DPosition(shadow.transform, tile, Constants.DepthOrder.Shadow);
	}
}
