/*
 * Places a temporary block of ice that is removed after a set time or when shattered. Freeze sets
 * position and direction, reads the tile type there, creates the animation, adds the block to the
 * active room and starts the Frozen coroutine. Frozen registers the body collider, plays the
 * freeze animation and counts down Constants.IceWand.WallFreezeTime. It then unregisters, plays
 * the melt and calls Remove. A burning melee weapon calls Shatter, which zeroes the timer so the
 * melt starts early, and leaving the room also calls Remove.
 */
using System.Collections;
using Core;
using Core.Collision;
using Coroutines;
using UnityEngine;
using World.Interfaces;

[RequireComponent(typeof(Position2D))]
public class IceMirror : MonoBehaviour, IRoomObjectTransitions
{
    [SerializeField]
    private RectCollider _bodyCollider;
    [SerializeField]
    private AudioSource[] _iceBreakSound;
    [SerializeField]
    private AudioSource[] _iceFreezeSound;

    private SpriteAnimation spriteAnimation;
    private ParticleEmitter frozenEmitter;

    private ICoroutineID frozenCoroutine;

    public bool IsFrozen {  get { return frozenCoroutine != null; } }

    private Position2D position2D;

    private Direction direction;
    private World.TileType tileType;

    private float freezeTimer;

    public Vector2 Position
    {
        get
        {
            return position2D.Position;
        }
        set
        {
            position2D.Position = value;
        }
    }
    private bool isRemoved;

    public void Freeze(Vector2 position, Direction direction)
    {
        // RequireComponent guarantees Position2D, and it is fetched here because Freeze comes
        // before any other use.
        this.position2D = this.gameObject.GetComponent<Position2D>();
        this.Position = position;
        this.direction = direction;

        frozenCoroutine = Services.CoroutineManager.StartCoroutine(Frozen());

        spriteAnimation = Services.AnimationManager.CreateAnimation("IceMirror", transform);

        var mirrorTile = Core.Utility.Position.ToTilePosition(this.Position);
        this.tileType = Services.World.GetTileTypeAt(mirrorTile);

        Services.World.ActiveRoom.AddObject(this);

        Services.AudioManager.PlayOneShot(_iceFreezeSound, (Vector2)transform.position);

    }

    private IEnumerator Frozen()
    {
        _bodyCollider.Register();
        _bodyCollider.CollisionCallback += OnCollision;
        // Tag is set to this so other colliders can find the mirror by casting Tag, the same way
        // OnCollision finds a MeleeWeapon.
        _bodyCollider.Tag = this;

        string dirString;
        // Diagonal tiles pick their own animation suffix: RightUp gives IceMirrorRightUp and later
        // IceMirrorMeltRightUp. Other tiles use the Direction value's name.
        switch (tileType)
        {
            case World.TileType.RightUp:
                dirString = "RightUp";
                break;
            case World.TileType.UpLeft:
                dirString = "UpLeft";
                break;
            case World.TileType.LeftDown:
                dirString = "LeftDown";
                break;
            case World.TileType.DownRight:
                dirString = "DownRight";
                break;
            default:
                dirString = direction.ToString();
                break;
        }

        this.spriteAnimation.Play("IceMirrorUp");
        this.spriteAnimation.Play("IceMirror" + dirString);

        this.frozenEmitter = Services.ParticleSystemManager.CreateParticleSystem("IceMirror", this.gameObject.transform).GetComponent<ParticleEmitter>();

        freezeTimer = Constants.IceWand.WallFreezeTime;
        // When Shatter sets freezeTimer to 0, this check fails on the next resume and the melt
        // starts at once.
        while (freezeTimer > 0)
        {
            freezeTimer -= Constants.Elapsed;
            yield return null;
        }

        _bodyCollider.CollisionCallback -= OnCollision;
        _bodyCollider.Unregister();

        this.spriteAnimation.Play("IceMirrorMelt" + dirString);

        while (!spriteAnimation.IsDone)
            yield return null;

        frozenCoroutine = null;
        Remove(false);
    }

    private void Remove(bool duringRoomRemoval)
    {
        // The isRemoved flag makes the cleanup run once, whether it is reached from the melt or
        // from the room exit.
        if (!isRemoved)
        {
            frozenCoroutine.Stop();
            frozenCoroutine = null;

            _bodyCollider.Unregister();

            if (this.spriteAnimation != null)
            {
                this.spriteAnimation.Destroy();
                this.spriteAnimation = null;
            }
            if (this.frozenEmitter != null)
            {
                // Emission stops on every child emitter. The object is destroyed after the longest
                // maxEnergy among them, so particles already emitted can finish.
                var emitters = frozenEmitter.GetComponentsInChildren<ParticleEmitter>();
                float maxTime = float.MinValue;
                for (int i = 0; i < emitters.Length; i++)
                {
                    emitters[i].emit = false;
                    maxTime = Mathf.Max(maxTime, emitters[i].maxEnergy);
                }
                Destroy(this.gameObject, maxTime);
                this.frozenEmitter = null;
            }
            else
            {
                Destroy(this.gameObject);
            }


            Services.World.ActiveRoom.RemoveObject(this);
            isRemoved = true;
        }
    }

    public void OnCollision(RectCollider self, RectCollider other)
    {
        var meleeWeapon = other.Tag as MeleeWeapon;
        if (meleeWeapon != null && meleeWeapon.IsBurning)
        {
            Shatter();
        }
    }

    public void Shatter()
    {
        var shatterEmitter = Services.ParticleSystemManager.CreateParticleSystem("IceBreakSmall", this.transform);
        shatterEmitter.transform.localPosition = new Vector3(0.5f, -0.48f, 0);
        // Depth is taken from the emitter's world position with y negated.
        Position2D.SetDepth(shatterEmitter.transform, Position2D.GetDepth(new Vector2(shatterEmitter.transform.position.x, -shatterEmitter.transform.position.y)));

        this.freezeTimer = 0;

        Services.CameraEffects.Impact(Constants.IceWand.DestroyShakeStrength, Constants.IceWand.DestroyShakeNegation);
        Services.AudioManager.PlayOneShot(_iceBreakSound, (Vector2)transform.position);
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
        // The block is cleaned up at the end of the room's exit; the earlier transition hooks do
        // nothing.
        this.Remove(true);
    }
}
