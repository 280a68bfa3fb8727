/*
 * Shows or hides this checkmark's renderer each frame from the global profile setting chosen by
 * the serialized _type.
 */
using UnityEngine;

public class PauseMenuCheckmark : PauseMenuObject 
{

	public enum Type
	{
		DisplayText,
		MoveControls
	}
	[SerializeField] Type _type;

	public bool value
	{
		get
		{
			switch( _type )
			{
				case Type.DisplayText: 
					return GlobalProfile.Instance.DisplayTime;
				case Type.MoveControls:
					// MoveControls reads as checked for any touch mode other than TouchIcons.
					return GlobalProfile.Instance.TouchControlMode != GlobalProfile.TouchMode.TouchIcons;
				default: return false;
			}
		}
	}
	
	void Awake()
	{

	}
	
	void Update()
	{
		this.gameObject.GetComponent<Renderer>().enabled = value;
	}

}
