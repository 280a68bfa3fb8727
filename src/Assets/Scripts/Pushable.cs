/*
 * A tile-sized block that slides one tile per push, driven by a coroutine on the shared coroutine
 * manager. Activate must run first: it builds a container holding a Collider and a Reserver,
 * creates dust particles, and subscribes the block's own handlers to its five events. That
 * subscription keeps the events non-null for Move and OnArrived, which raise them unchecked. Push
 * starts Move, which advances a fixed step each frame through MovedCallback, keeps the Reserver on
 * the tile ahead, and snaps on arrival. While frozen, the block keeps sliding until it is blocked.
 * Owners such as TeleportTarget subscribe to the same events, and Deactivate tears the container
 * and colliders down again.
 */
using System.Collections;
using UnityEngine;
using World;
using Core.Collision;
using Coroutines;
using Core;
using Core.Utility;
using Utility = Core.Utility;

public class Pushable : MonoBehaviour
{
    public event PushedCallback PushedCallback;
    public event MovedCallback MovedCallback;
    public event ArrivedCallback ArrivedCallback;
    public event MeltedCallback MeltedCallback;
    public event StoppedCallback StoppedCallback;

    public bool IsFrozen { get; set; }
    public RectCollider Collider { get; private set; }
    public RectCollider Reserver { get; private set; }
    public Vector2 Position { get; set; }
    /// <summary>
    /// A move counts as running while its coroutine id is held. Move clears the id on every exit
    /// path, and ForceStop clears it too.
    /// </summary>
    public bool IsMoving { get { return moveCoroutine != null; } }
    /// <summary>
    /// A frozen block moves 2 faster than the data speed, and Move reads this once per tile when it
    /// computes the step.
    /// </summary>
    public float MoveSpeed { get { return IsFrozen ? data.MoveSpeed + 2.0f : data.MoveSpeed; } }
    public bool IsActivated { get; private set; }
    public bool IsBeeingRemoved { get; set; }
    public bool PushesDownPressure { get; set; }

    public void Activate(Point tile, Core.ConstantTypes.Pushable data)
    {
        // Repeated activation is ignored, so data and tile stay those of the first call until
        // Deactivate.
        if (IsActivated)
            return;
        IsActivated = true;
        this.data = data;

        container = Instantiate(_containerPrefab);
        container.transform.parent = this.gameObject.transform;
        // Tile rows grow downward while world y grows upward, so row Y sits at world y equal to
        // -Y.
        container.transform.position = new Vector3(tile.X, -tile.Y, 0.0f);
        Collider = container.transform.Find("Collider").GetComponent<RectCollider>();
        // With the 0.02 offset the collider is 0.96 square, moved 0.02 right and 0.02 down so
        // equal margins are left inside the tile.
        Collider.Width = 1.0f - colliderOffset.x * 2;
        Collider.Height = 1.0f - colliderOffset.y * 2;
        Collider.transform.localPosition = new Vector2(colliderOffset.x, -colliderOffset.y);
        Collider.ChangeTags(data.CollisionTags, data.CollidesWithTags);
        Collider.Tag = this;
        Collider.CollisionCallback += Collided;
        Collider.Register();
        
        // The Reserver has the same size but stays unregistered until a move starts. It then
        // claims the tile being entered under the BlockReserver tag.
        Reserver = container.transform.Find("Reserver").GetComponent<RectCollider>();
        Reserver.Width = 1.0f - colliderOffset.x * 2;
        Reserver.Height = 1.0f - colliderOffset.y * 2;
        Reserver.transform.localPosition = new Vector2(colliderOffset.x, -colliderOffset.y);
        Reserver.CollisionTags = CollisionTags.BlockReserver;
        Reserver.Tag = this;

        //Set up particle effects
        horizontalMoveParticle = Services.ParticleSystemManager.CreateParticleSystem(data.ParticleHorizontalDust, transform);
        verticalMoveParticle = Services.ParticleSystemManager.CreateParticleSystem(data.ParticleVerticalDust, transform);
        horizontalMoveParticleEmitters = horizontalMoveParticle.GetComponentsInChildren<ParticleEmitter>();
        verticalMoveParticleEmitters = verticalMoveParticle.GetComponentsInChildren<ParticleEmitter>();

        Position2D.SetDepth(horizontalMoveParticle, Constants.DepthOrder.PushBlockDust);
        Position2D.SetDepth(verticalMoveParticle, Constants.DepthOrder.PushBlockDust);
        // Left and Up select the horizontal and vertical dust sets, so both sets start switched
        // off.
        SetMoveParticleEmit(Direction.Left, false);
        SetMoveParticleEmit(Direction.Up, false);

        PushedCallback += OnPushed;
        MovedCallback += OnMoved;
        ArrivedCallback += OnArrived;
        StoppedCallback += OnStopped;
        MeltedCallback += OnMelted;

        currentTile = tile;
        Position = Utility.Position.ToWorldPosition(currentTile);
        IsBeeingRemoved = false;
    }

    public void Deactivate()
    {
        // Ignored when the block is not active. Setting Collider and Reserver to null afterwards
        // is how Move and Teleported notice the deactivation.
        if (!IsActivated)
            return;

        IsActivated = false;
        Reserver.Unregister();
        Collider.Unregister();
        Collider.CollisionCallback -= Collided;

        //Remove callbacks.
        PushedCallback -= OnPushed;
        MovedCallback -= OnMoved;
        ArrivedCallback -= OnArrived;
        StoppedCallback -= OnStopped;
        MeltedCallback -= OnMelted;

        Destroy(container);
        Destroy(horizontalMoveParticle.gameObject);
        Destroy(verticalMoveParticle.gameObject);
        Collider = null;
        Reserver = null;
    }

    public void Freeze()
    {
        // A frozen block stops colliding with Thrown-tagged colliders, and Thaw sets that bit
        // back.
        Collider.CollidesWithTags &= ~CollisionTags.Thrown;
        IsFrozen = true;
    }
    public void Thaw()
    {
        Collider.CollidesWithTags |= CollisionTags.Thrown;
        IsFrozen = false;
    }
    public void Stop()
    {
        // Only sets a flag. A running Move sees it at the top of its next frame loop, or right
        // after arriving on a tile while frozen, and then ends with StoppedCallback.
        stop = true;
    }
    public void ForceStop()
    {
        Stop();
        //Let the move see the stop and end as a stop does (StoppedCallback, plate tag back) before it is killed.
        if (moveCoroutine != null)
            moveCoroutine.Step();
        moveCoroutine.Stop();
        moveCoroutine = null;
    }

    public void Push(Direction direction)
    {
        // A push is ignored while the block is on a hole, while it is already moving, or when
        // there is no direction. Otherwise stop is cleared so an earlier Stop cannot cancel the
        // new move.
        if (Services.World.GetTileTypeAt(currentTile) == TileType.Hole || IsMoving || direction == Direction.None)
            return;
        //Move to the new tile.
        stop = false;
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move(direction));
    }

    IEnumerator Move(Direction direction)
    {
        // Removal, or a Stop before the coroutine's first step, cancels the move without any
        // callback.
        if (IsBeeingRemoved || stop)
        {
            moveCoroutine = null;
            yield break;
        }
        // A plate-pressing block drops its Plate tag while moving, and the tag is restored when
        // the move ends normally.
        if(data.PushesDownPlates)
            Collider.CollisionTags &= ~CollisionTags.Plate;
        //We should move

        stop = false;

        this.direction = direction;
        nextTile = currentTile + direction.GetPointFromDirection();
        //We need to go through the next while checking for collision.
        //Start by setting the position to the center of the current tile.
        Position = Utility.Position.ToWorldPosition(currentTile);
        // If the next tile is blocked, the move ends at once with no Pushed or Stopped callback.
        if (CollisionManager.CanColliderBeHere(Collider, nextTile))
        {
            Vector2 step = direction.GetVectorFromDirection() * MoveSpeed * Constants.Elapsed;

            // This is the number of frames per tile for a unit-length direction vector. With speed
            // 7 and elapsed 1/60 the step is about 0.1167, and 1/0.1167 ≈ 8.57 rounds to 9 steps.
            // That overshoots the tile by 0.05, which the snap on arrival takes back.
            int numSteps = Mathf.RoundToInt(1.0f / step.magnitude);

            //Throw the PushedCallback and set the Reserver to reserve the next tile.
            PushedCallback(direction);
            Reserver.Register();
            while (true)
            {
                if (stop)
                    break;

                MovedCallback(step);

                //Update the position of the Reserver.
                Reserver.Position = Utility.Position.ToWorldPosition(nextTile) + colliderOffset;

                if (--numSteps == 0)
                {
                    //Force the position the square we should be in if we moved the discrete amount.
                    MovedCallback(Utility.Position.ToWorldPosition(nextTile) - Position);

                    //Call ArrivedCallback
                    currentTile = nextTile;
                    Position = Utility.Position.ToWorldPosition(currentTile);
                    Reserver.Position = Utility.Position.ToWorldPosition(currentTile) + colliderOffset;
                    // ArrivedCallback runs OnArrived, which may raise MeltedCallback for the new
                    // tile before the block decides whether to go on.
                    ArrivedCallback(nextTile);

                    //Check again to see if we can move
                    if (IsFrozen)
                    {
                        // A frozen block keeps sliding in the same direction, and a Stop received
                        // during the last tile ends the slide here.
                        if (stop)
                            break;
                            
                        nextTile = currentTile + direction.GetPointFromDirection();
                        Reserver.Unregister();

                        //Shrink our collider a little bit in the direction we want to go, so that we don't get stuck on three blocks in a row.
                        float oldWidth = Collider.Width;
                        float oldHeight = Collider.Height;
                        Collider.Width -= 0.2f * 2;
                        Collider.Height -= 0.2f * 2;

                        // The 0.96 collider shrinks to 0.56 and is probed at the next tile's
                        // position shifted by 0.2 on both axes. Its size is restored on both
                        // branches.
                        if (CollisionManager.CanColliderBeHere(Collider, ((Utility.Position.ToWorldPosition(nextTile)+new Vector2(0.2f,0.2f)))))
                        {
                            step = direction.GetVectorFromDirection() * MoveSpeed * Constants.Elapsed;

                            // Speed is reread for every tile, so freezing or thawing mid-slide
                            // changes it from the next tile on.
                            numSteps = Mathf.RoundToInt(1.0f / step.magnitude);
                            Reserver.Position = Utility.Position.ToWorldPosition(nextTile)+colliderOffset;
                            Reserver.Register();

                            Collider.Width = oldWidth;
                            Collider.Height = oldHeight;
                        }
                        else
                        {
                            //Restore the width and height.
                            Collider.Width = oldWidth;
                            Collider.Height = oldHeight;
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
                yield return null;
            }
            // A null Reserver means Deactivate ran during the move. The coroutine then ends
            // without StoppedCallback and without restoring the Plate tag, because the collider is
            // gone.
            if (Reserver != null)
                Reserver.Unregister();
            else
            {
                moveCoroutine = null;
                yield break;
            }
            //We can't continue. Tell everyone that we stopped.
            StoppedCallback(direction);
        }

        if (data.PushesDownPlates)
            Collider.CollisionTags |= CollisionTags.Plate;
        moveCoroutine = null;
        yield break;
    }

    void OnPushed(Direction direction)
    {
        SetMoveParticleEmit(direction, true);
    }

    void OnMoved(Vector2 movement)
    {
        Position += movement;

        //Set the particle effect depths to the next depth.
        Position2D.SetDepth(horizontalMoveParticle, Constants.DepthOrder.PushBlockDust);
        Position2D.SetDepth(verticalMoveParticle, Constants.DepthOrder.PushBlockDust);
    }
    void OnArrived(Point tile)
    {
        //We should turn off accepting things for a moment so that we don't instantiate the wrapper as we're moving!
        CollisionTags colliderTags = Collider.CollisionTags;
        CollisionTags collidesWithTags = Collider.CollidesWithTags;
        Collider.CollisionTags = CollisionTags.NullTag;
        Collider.CollidesWithTags = CollisionTags.Thrown;

        //Just in case we have a spike trap at our position, we should manually fire the callback.
        //It is necessary to remove the handler as the position hasn't updated yet.
        Collider.CollisionCallback -= Collided;
        bool collides = !CollisionManager.CanColliderBeHere(Collider, Collider.Position, true);
        Collider.CollisionCallback += Collided;

        Collider.CollisionTags = colliderTags;
        Collider.CollidesWithTags = collidesWithTags;

        // Both tag sets are restored before MeltedCallback runs, so listeners see the block's
        // normal tags.
        if (collides)
        {
            MeltedCallback();
        }
    }
    void Collided(RectCollider self, RectCollider other)
    {
        // Only a frozen block is melted, and only by a bladed weapon whose Tag is a burning
        // MeleeWeapon.
        if(IsFrozen && (other.CollisionTags & CollisionTags.BladedWeapon) != 0)
        {
            MeleeWeapon weapon = other.Tag as MeleeWeapon;
            if(weapon != null && weapon.IsBurning)
            {
                MeltedCallback();
            }
        }
    }
    void OnStopped(Direction direction)
    {
        SetMoveParticleEmit(direction, false);
    }

    void OnMelted()
    {
    }

    /// <summary>
    /// Left and Right drive the horizontal dust; every other direction value, None included, drives
    /// the vertical dust.
    /// </summary>
    void SetMoveParticleEmit(Direction moveDirection, bool emit)
    {
        if (moveDirection == Direction.Left || moveDirection == Direction.Right)
        {
            foreach (ParticleEmitter emitter in horizontalMoveParticleEmitters)
            {
                emitter.emit = emit;
            }
        }
        else
        {
            foreach (ParticleEmitter emitter in verticalMoveParticleEmitters)
            {
                emitter.emit = emit;
            }
        }
    }

    /// <summary>
    /// Moves the block to a new tile without stepping, and is ignored when the block is inactive.
    /// An unfrozen block has its move ended through ForceStop, which raises StoppedCallback. A
    /// frozen block that was moving resumes sliding in its last direction from the new tile.
    /// </summary>
    public void Teleported(Point tile)
    {
        if(Reserver == null)
            return;
        currentTile = tile;
        Position = Utility.Position.ToWorldPosition(currentTile);
        Reserver.Position = Utility.Position.ToWorldPosition(currentTile) + colliderOffset;
        Reserver.Unregister();
        bool wasMoving = IsMoving;
        if (!IsFrozen)
            ForceStop();
        moveCoroutine.Stop();
        moveCoroutine = null;
        if (wasMoving && IsFrozen)
        {
            Services.CoroutineManager.StartCoroutine(ContinueMoving());
        }
    }

    /// <summary>
    /// Starts a fresh Move in the stored direction and records its id, so IsMoving becomes true
    /// again.
    /// </summary>
    IEnumerator ContinueMoving()
    {
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move(direction));
        yield break;
    }

    [SerializeField]
    GameObject _containerPrefab;

    GameObject container;
    /// <summary>
    /// Read by Move every frame and after each tile; cleared by Push and by Move itself.
    /// </summary>
    bool stop;

    Core.ConstantTypes.Pushable data;
    /// <summary>
    /// The tile the block rests on or last arrived at; nextTile is the tile being entered.
    /// </summary>
    Point currentTile;
    Point nextTile;
    ICoroutineID moveCoroutine;

    protected Transform horizontalMoveParticle;
    protected Transform verticalMoveParticle;

    ParticleEmitter[] horizontalMoveParticleEmitters;
    ParticleEmitter[] verticalMoveParticleEmitters;

    /// <summary>
    /// Direction of the latest Move, which ContinueMoving reuses after a teleport.
    /// </summary>
    Direction direction;

    /// <summary>
    /// Margin between both colliders and each tile edge: 0.02 per side, which gives 0.96-unit
    /// boxes.
    /// </summary>
    static readonly Vector2 colliderOffset = new Vector2(0.02f, 0.02f);
}
