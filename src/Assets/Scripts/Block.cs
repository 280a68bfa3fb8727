/*
 * A solid block placed in a room. Its collider comes from the prefab; it is registered when the
 * enter transition ends and unregistered when pre-exit begins. A sprite is created only in zones
 * outside a fixed list, so every use of the sprite is null-guarded. Subclasses that override
 * IsBombable to return true can be destroyed by BlowUp, which hides the sprite, unregisters the
 * collider and spawns a stone particle effect that is removed after five seconds.
 */
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using World.Interfaces;
using World.Settings;

/// <summary>
/// Room object which is a block.
/// </summary>
public class Block : PrefabListItem, IRoomObject, IRoomObjectTransitions
{
    /// <summary>
    /// Used without a null check in EnterTransitionEnd, PreExitBegin and BlowUp, so it has to be
    /// assigned on the prefab.
    /// </summary>
    [SerializeField] private RectCollider _bodyCollider = null;

    private SpriteAnimation sprite;

    public virtual bool IsBombable
    {
        get
        {
            return false;
        }
    }

    public override World.ObjectType Type { get { return World.ObjectType.Block; } }
    
    public Transform Transform { get { return transform; } }
    
    public Vector2 WorldPosition { get; private set; }

    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Vector2 worldPosition = Position.ToWorldPosition(tilePosition);
        WorldPosition = worldPosition;
        Position2D.Set2DPositionAutoDepth(transform, worldPosition);

        // A zone named "SWAMP" breaks out with no sprite at all, while a zone with any unlisted
        // name plays "Block", or "Bombable" when IsBombable is true, from the "Blocks" animation.
        switch (owningRoom.RoomID.Data.Floor.Zone.Name)
        {
            case "MAINPATH":
            case "EASTERN":
            case "WESTERN":
            case "SWAMP":
            case "DEMOB":
                break;
            default:
                sprite = Services.AnimationManager.CreateAnimation("Blocks", transform);
                sprite.Play(IsBombable ? "Bombable" : "Block");
                break;
        }

    }
    
    public void DestroyVisuals(IRoom owningRoom)
    {
        if (sprite != null)
        {
            sprite.Destroy();
        }
    }

    public void EnterTransitionBegin()
    {
        // If the same object is entered again, a block hidden by BlowUp becomes visible once more,
        // and EnterTransitionEnd makes it solid again.
        if (sprite != null)
        {
            sprite.Visible = true;
        }
    }

    public void EnterTransitionTick(float f)
    {
    }

    public void EnterTransitionEnd()
    {
        _bodyCollider.Register();
    }

    public void PreExitBegin()
    {
        _bodyCollider.Unregister();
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

    public virtual void BlowUp()
    {
        // The base getter returns false, so a plain Block ignores this call; only a subclass that
        // overrides IsBombable gets past this line.
        if (!IsBombable) return;
        if (sprite != null)
        {
            sprite.Visible = false;
        }
        _bodyCollider.Unregister();

        ParticleSystem particleObj = new ParticleSystem("StoneBrake", null, true);
        // Places the effect at the same half-unit offset used for tile sprites, with z set to -1.
        particleObj.Transform.position = transform.position + new Vector3(0.5f, -0.5f, -1f);
        // The particle GameObject destroys itself after 5 seconds, so nothing else needs to clean
        // it up.
        Object.Destroy(particleObj.Transform.gameObject, 5f);
    }
}
