/*
 * Places a looping animation at a room tile. If the animation name contains "Block", it also adds
 * a one-by-one collider tagged as a block. CreateVisuals positions the object, builds the sprite
 * and creates the optional collider. The collider is registered when the room's enter transition
 * begins and unregistered when pre-exit begins. Every other transition hook does nothing.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using World.Settings;

public class AnimatedTile : PrefabListItem, IRoomObject, IAnimatedTile, IRoomObjectTransitions
{
	public		override	World.ObjectType     Type            { get { return World.ObjectType.Animation; } }

	public		Transform	Transform       { get {return transform;} }
	/// <summary>
	/// Read by CreateVisuals both to create the sprite and in a substring test, so it has to be set
	/// before that call.
	/// </summary>
	public		string		Animation       { get; set; }
	public		Vector2 	WorldPosition   { get; private set; }

    /// <summary>
    /// Stays null unless the animation name contains "Block", which is why the transition hooks
    /// check it first.
    /// </summary>
    private RectCollider    bodyCollider;

    private SpriteAnimation sprite;

	public void CreateVisuals (Point tilePosition, IRoom owningRoom)
	{
        Vector2 worldPosition = Position.ToWorldPosition(tilePosition);
        WorldPosition = worldPosition;
		Position2D.Set2DPositionAutoDepth(transform, worldPosition);
		// Runs after the auto-depth call, so it replaces whatever depth that call chose with -1.
		Position2D.SetDepth(transform, -1f);

	    sprite = Services.AnimationManager.CreateAnimation(Animation, transform);
	    sprite.PackedSprite.PlayAnim(0);
		// Moves the sprite half a unit along x and minus half a unit along y from the tile's world
		// position.
		sprite.Transform.localPosition = new Vector3(0.5f, -0.5f, 0f);

        // Case-sensitive substring match, so any animation name that contains "Block" anywhere
        // gets a collider.
        if (Animation.Contains("Block"))
        {
            GameObject bodyColliderObject = new GameObject("Body Collider");
            bodyColliderObject.transform.parent = transform;
            bodyCollider = bodyColliderObject.AddComponent<RectCollider>();
            bodyCollider.gameObject.transform.localPosition = Vector3.zero;
            bodyCollider.Width = 1;
            bodyCollider.Height = 1;
            bodyCollider.CollisionTags = CollisionTags.Block;
        }
	}



	public	void	DestroyVisuals (IRoom owningRoom)
	{
	}



	public	void	EnterTransitionBegin ()
	{
		// Registration starts here, at the beginning of entry, rather than when the transition
		// ends.
		if (bodyCollider != null) bodyCollider.Register();
	}
	
	
	public	void	EnterTransitionTick (float f)
	{
		/* No custom transitions */
	}
	
	
	
	public	void	EnterTransitionEnd ()
	{
		/* No custom transitions */
	}
	
	
	
	public	void	PreExitBegin ()
	{
        // Pairs with the registration in EnterTransitionBegin, so the collider is unregistered
        // before the pre-exit and exit steps run.
        if (bodyCollider != null) bodyCollider.Unregister();
    }
	
	
	
	public	void	PreExitTick (float f)
	{
		/* No custom transitions */
	}
	
	
	
	public	void	PreExitEnd ()
	{
		/* No custom transitions */
	}
	
	
	
	public	void	ExitTransitionBegin ()
	{
		/* No custom transitions */
	}
	
	
	
	public	void	ExitTransitionTick (float f)
	{
		/* No custom transitions */
	}
	
	
	
	public	void	ExitTransitionEnd ()
	{
		/* No custom transitions */
	}
}
