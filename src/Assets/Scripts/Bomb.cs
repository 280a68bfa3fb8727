using System;
using Core;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class Bomb : PrefabListItem, IRoomObject
{
	public event Action<Bomb> OnExplode;

	public override ObjectType Type { get { return ObjectType.Bomb; } }
	public Transform Transform { get { return transform; } }
	public SpriteAnimation Sprite { get; private set; }
	public bool SpawnedByBoss { get; set; }
	public bool IsTaggedAsEaten { get; set; }
	public bool IsDestroying { get; private set; }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		throw new NotImplementedException();
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		throw new NotImplementedException();
	}

	public void Light()
	{
		throw new NotImplementedException();
	}

	public void Eaten()
	{
		throw new NotImplementedException();
	}

	public void BossDeactivate()
	{
		throw new NotImplementedException();
	}

	public void EnterTransitionBegin()
	{
		throw new NotImplementedException();
	}

	public void EnterTransitionTick(float f)
	{
		throw new NotImplementedException();
	}

	public void EnterTransitionEnd()
	{
		throw new NotImplementedException();
	}

	public void PreExitBegin()
	{
		throw new NotImplementedException();
	}

	public void PreExitTick(float f)
	{
		throw new NotImplementedException();
	}

	public void PreExitEnd()
	{
		throw new NotImplementedException();
	}

	public void ExitTransitionBegin()
	{
		throw new NotImplementedException();
	}

	public void ExitTransitionTick(float f)
	{
		throw new NotImplementedException();
	}

	public void ExitTransitionEnd()
	{
		throw new NotImplementedException();
	}
}
