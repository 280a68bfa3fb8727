using System;
using Core;
using Core.Collision;
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;

public class Chest : PrefabListItem, IRoomObject
{
	[SerializeField] private RectCollider _bodyCollider = null;

	public override ObjectType Type { get { return ObjectType.Chest; } }
	public Transform Transform { get { return transform; } }
	public RectCollider Collider { get { return _bodyCollider; } }
	public SpriteAnimation Sprite { get; private set; }
	public IRoom Room { get; private set; }
	public int CardIndex { get; set; }

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		throw new NotImplementedException();
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		throw new NotImplementedException();
	}

	public void Activate()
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
