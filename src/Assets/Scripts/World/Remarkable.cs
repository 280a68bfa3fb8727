/*
 * Prompts the player to remark when they stand beside this tile and face it. A coroutine started
 * in CreateVisuals checks closeness every frame and calls Services.Player.ShowRemark or HideRemark
 * only when the close state changes; DestroyVisuals stops it.
 */
using System;
using System.Collections;
using Core;
using Core.Utility;
using Coroutines;
using UnityEngine;
using World.Interfaces;

public class Remarkable : World.Settings.PrefabListItem, IRemarkable
{
	public override World.ObjectType Type { get { return World.ObjectType.Remarkable; } }
	public string MessageID { get; set; }
	public Transform Transform { get { return transform; } }

	ICoroutineID behaviorCoroutine;

	bool isClose;

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		var position = tilePosition.ToWorldPosition();

		Position2D.Set2DPositionAutoDepth(transform, position);

		behaviorCoroutine = Services.CoroutineManager.StartCoroutine(Behavior());
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		behaviorCoroutine.Stop();
		behaviorCoroutine = null;
	}

	IEnumerator Behavior()
	{
		while(true)
		{
			if(Services.Player != null)
			{
				if(isClose)
				{
					if(!CheckIfClose())
					{
						Services.Player.HideRemark(this);
						isClose = false;
					}
				}
				else
				{
					if(CheckIfClose())
					{
						Services.Player.ShowRemark(this);
						isClose = true;
					}
				}
			}

			yield return null;
		}
	}

	bool CheckIfClose()
	{
		// Measures from the tile center to the player's center. It is close when the squared
		// distance is under 1.25, the player faces back toward the tile, and the normalized offset
		// is not near a diagonal. Example: (1, 0) gives 1 < 1.25 and |1 − 0| > 0.5, so it is
		// close, while (0.7, 0.7) gives 0.98 but |0.7 − 0.7| = 0, so it is not.
		Vector2 displacement = (Services.Player.Character.Center) - (Position2D.FromVector3(transform.position) + new Vector2(0.5f, 0.5f));

		if(displacement.sqrMagnitude < 1.25f && Position.FlipDirection(Services.Player.Facing) == Position.GeneralDirectionFromVector(displacement))
		{
			displacement.Normalize();
			if(Mathf.Abs(Mathf.Abs(displacement.x) - Mathf.Abs(displacement.y)) > 0.5f)
				return true;
		}

		return false;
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

	public void PreExitBegin()
	{
	}

	public void PreExitTick(float f)
	{
	}

	public void PreExitEnd()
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
}
