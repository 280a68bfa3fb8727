/*
 * Shows a sign's message in a speech bubble while the player stands close, south of the sign and
 * facing up. It is only ticked and collidable between EnterTransitionEnd and ExitTransitionBegin,
 * when it is registered with UpdateManager. Tick compares the current nearness with isClose and
 * only activates or deactivates the bubble when that changes.
 */
using UnityEngine;
using World;
using World.Interfaces;
using World.Settings;
using Core;
using Core.Collision;
using Utility = Core.Utility;

class Sign : PrefabListItem, ISign, IUpdatable, IRoomObject, IRoomObjectTransitions
{
    [SerializeField] private RectCollider _bodyCollider;
    [SerializeField] SpeechBubble _speechBubblePrefab;

    #region IRoomObject proper
    public override ObjectType Type { get { return ObjectType.Sign; } }
    #endregion

    #region IStaticRoomObject implementation
    public string MessageID { get; set; }
    #endregion

    #region IRoomObjectTransitions implementation
    public Transform Transform { get { return transform; } }
    #endregion

    #region IUpdatable implementation
    public int UpdateOrder { get { return Constants.UpdateOrder.Sign; } }
    #endregion

    #region IStartable implementation
    public int StartOrder { get { return Constants.StartupOrder.Sign; } }
    #endregion

    private SpriteAnimation spriteAnimation;
    private SpriteAnimation shadowSprite;

    private SpeechBubble speechBubble;

    private bool isClose;

    public void Initialize()
    {
    }

    public void Cleanup()
    { }


    private void ActivateBubble()
    {
        // The bubble is placed at the body collider's center with y negated, plus a fixed offset
        // from Constants.
        Vector3 offset = new Vector3(_bodyCollider.Center.x, -_bodyCollider.Center.y, transform.position.z) 
            + Constants.Sign.SpeechBubbleOffset;
        speechBubble.Activate(MessageID, offset, transform, false);
    }

    private void DeactivateBubble()
    {
        speechBubble.Deactivate(false);
    }

    public void Tick()
    {
        if (isClose)
        {
            if (!CheckIfClose())
            {
                DeactivateBubble();
                isClose = false;
            }
        }
        else
        {
            if (CheckIfClose())
            {
                ActivateBubble();
                isClose = true;
            }
        }
    }

    public void LateTick()
    {
    }


    /// <summary>
    /// Measures from a point offset by (0.5, 0.275) from the sign's 2D position. The squared
    /// distance is compared directly with ActivationRange, and the unit direction's x must stay
    /// within ActivationSpread: a displacement of (0.3, 0.4) normalizes to (0.6, 0.8).
    /// </summary>
    private bool CheckIfClose()
    {
        Vector2 playerDisp = Services.Player.Character.Center -
               (Position2D.FromVector3(transform.position) +
                new Vector2(0.5f, 0.275f));

        if (playerDisp.sqrMagnitude < Constants.Sign.ActivationRange) //close enough
        {
            Vector2 direction = playerDisp.normalized;
            if (direction.y > 0 //player is south
                && Mathf.Abs(direction.x) < Constants.Sign.ActivationSpread
                && Services.Player.Facing == Direction.Up)
            {
                return true;
            }
        }

        return false;
    }

    #region IRoomObject implementation

    /// <summary>
    /// Also resets isClose, so the first Tick after re-creation can show the bubble again.
    /// </summary>
    public void CreateVisuals(Point tilePosition, IRoom owningRoom)
    {
        Vector2 worldPosition = Utility.Position.ToWorldPosition(tilePosition);
        Position2D.Set2DPositionAutoDepth(transform, worldPosition);
        spriteAnimation = Services.AnimationManager.CreateAnimation("Sign", transform);
        spriteAnimation.Play("Sign");
        shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
        shadowSprite.Play("Character");
        Position2D.SetDepth(shadowSprite.Transform, Constants.DepthOrder.Shadow);
        shadowSprite.Transform.localPosition += new Vector3(0.035f, 0f, 0f);
        shadowSprite.Transform.localScale = new Vector3(0.7274859f, 0.3702674f, 1f);
        shadowSprite.Alpha = 0.3f;

        speechBubble = Instantiate(_speechBubblePrefab);
        speechBubble.transform.parent = transform;
        isClose = false;
    }

    public void DestroyVisuals(IRoom owningRoom)
    {
        speechBubble.Deactivate(true);
        Destroy(speechBubble);
        speechBubble = null;
        spriteAnimation.Destroy();
        spriteAnimation = null;
        shadowSprite.Destroy();
        shadowSprite = null;
    }

    #endregion

    #region IRoomObjectTransitions

    public void EnterTransitionBegin()
    {
    }

    public void EnterTransitionTick(float f)
    {
    }

    /// <summary>
    /// Registers the collider and update only once the enter transition has finished, and
    /// ExitTransitionBegin undoes both as the exit starts.
    /// </summary>
    public void EnterTransitionEnd()
    {
        _bodyCollider.Register();
        spriteAnimation.Visible = true;

        UpdateManager.Add(this);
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
        _bodyCollider.Unregister();
        UpdateManager.Remove(this);
    }

    public void ExitTransitionTick(float f)
    {
    }

    public void ExitTransitionEnd()
    {
    }

    #endregion
}
