/*
 * Base for pause menu items; Begin, Tick and End do nothing unless a subclass overrides them.
 */
using UnityEngine;

public class PauseMenuObject : MonoBehaviour
{
	void Awake()
	{

	}

	public virtual void Begin()
	{
		
	}

	public virtual void Tick()
	{
		
	}

	public virtual void End()
	{
		
	}
}
