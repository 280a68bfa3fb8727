/*
 * Marks the player's start tile. SpawnPlayer instantiates the player prefab, places it at the
 * tile's world position and publishes it as Services.Player, which other objects read. Every room
 * lifecycle method is empty, so the marker has no visuals or transition behavior of its own.
 */
using UnityEngine;

using Core;
using World.Interfaces;

public class PlayerSpawn : World.Settings.PrefabListItem, World.Interfaces.IPlayerSpawn
{
	[SerializeField]
	Player _playerPrefab;

	public override World.ObjectType Type { get { return World.ObjectType.PlayerSpawn; } }

	public void SpawnPlayer(Point tilePosition, IRoom startingRoom)
	{
		// No half-tile offset is added, so the player's Position2D gets the tile's plain world
		// position.
		var tile = tilePosition.ToWorldPosition();
		
		var player = Object.Instantiate(_playerPrefab);
		var position = player.GetComponent<Position2D>();
		position.Position = tile;

		Services.Player = player;
	}

	public Transform Transform { get { return transform; } }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
	}

	public void EnterTransitionBegin()
	{
	}

	public void EnterTransitionTick(float f)
	{
	}

	public void EnterTransitionEnd()
	{
	}

	public void ExitTransitionBegin()
	{
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}

	public void PreExitBegin()
	{
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
	{
	}
}
