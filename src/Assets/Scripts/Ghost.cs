/*
 * Drives an enemy that drifts straight toward a point offset from the player, lifting its sprite
 * into an attack pose when close and lowering it when far. It ends the chase by catching the
 * player and restarting the room. OnSpawn starts the Move coroutine, which owns the animation
 * state, the transition cooldown and the looping sound. The two sound helpers swap that loop, and
 * LateUpdate keeps its position converted for audio. Once the player is caught, Move blocks input,
 * deactivates the other enemies, runs a camera, curtain and fade sequence, and asks the world to
 * restart the room.
 */
using Coroutines;
using Input;
using System.Collections;
using UnityEngine;
using Core;
using Core.ConstantTypes;
using Core.Collision;
using Core.Utility;
using World;
using World.Interfaces;
public class Ghost : Enemy
{
    #region Fields

    #region Serialize Fields
    /// <summary>
    /// Played once, without a position, when the capture sequence begins.
    /// </summary>
    [SerializeField]
    private AudioSource[] _captureIttleSounds;
    /// <summary>
    /// One-shot played when the sprite starts sinking out of the attack loop.
    /// </summary>
    [SerializeField]
    private AudioSource[] _floatsDownSounds;
    /// <summary>
    /// Loop used by PlayAttackSound while in the attack pose.
    /// </summary>
    [SerializeField]
    private AudioSource[] _floatsSounds;
    [SerializeField]
    private AudioSource[] _floatsUpSounds;
    /// <summary>
    /// Loop used by PlayIdleSound while floating normally.
    /// </summary>
    [SerializeField]
    private AudioSource[] _flySounds;
    /// <summary>
    /// Laugh played during capture, with an extra argument of 1.9.
    /// </summary>
    [SerializeField]
    private AudioSource[] _laughSound; 
    #endregion

    /// <summary>
    /// Handle of Move. Stop, OnDespawn and the end of the capture sequence set it to null.
    /// </summary>
    private ICoroutineID moveCoroutine;
    private Vector2 originalSpriteLocalPosition;
    private SpriteAnimation sprite;
    /// <summary>
    /// Name of the animation Move last started; the state logic compares it with "Float",
    /// "AttackTransition" and "AttackLoop".
    /// </summary>
    private string currentAnimation;
    /// <summary>
    /// Seconds until the next transition animation may start. It is decremented every frame in Move
    /// and starts at zero, so the first transition can start immediately.
    /// </summary>
    private float transitionAnimationCooldown;
    /// <summary>
    /// Current looping sound. The two sound helpers replace it, and it is destroyed when the
    /// capture finishes.
    /// </summary>
    private AudioSource loopSound;
    #endregion

    #region Getters
    public override World.ObjectType Type
    {
        get
        {
            return ObjectType.Ghost;
        }
    }

    public override int UpdateOrder
    {
        get
        {
            return Constants.UpdateOrder.Ghost;
        }
    }

    public override int StartOrder
    {
        get
        {
            return Constants.StartupOrder.Ghost;
        }
    }

    public Vector2 Position
    {
        get
        {
            return this.Position2D.Position;
        }
        set
        {
            this.Position2D.Position = value;
        }
    }
    #endregion

    #region Methods
    #region Inherited Functions
    public override void CreateVisuals(Core.Point tilePosition, IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        this.sprite = Services.AnimationManager.CreateAnimation("Ghost", this.transform);

        this.Set(Constants.Ghost, this.sprite.GameObject);
    }

    public override void Initialize()
    {
        base.Initialize();
        // Resting sprite height; the sinking branch never lowers the sprite below this.
        this.originalSpriteLocalPosition = this.sprite.GameObject.transform.localPosition;
    }

    public override void Cleanup()
    {
        base.Cleanup();
        this.sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();
        this.moveCoroutine = Services.CoroutineManager.StartCoroutine(this.Move());
    }

    public override void Stop()
    {
        base.Stop();
        this.sprite.Visible = false;
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();
        this.moveCoroutine.Stop();
        this.moveCoroutine = null;
    }

    public override void Tick()
    {
        base.Tick();
        // Asks for cutscene 9 at the body collider centre on every tick.
        Services.CutsceneManager.Trigger(9,
        this.Character.Collider.Center,
        string.Empty,
        0.0f,
        false,
        false);
    }


    #endregion

    /// <summary>
    /// Chases the player one frame at a time. Each frame it steps toward the player's position plus
    /// PlayerOffset by MoveSpeed times Constants.Elapsed, adjusts the sprite height and animation,
    /// and checks for a catch. The loop exits only after a catch, once the sprite has reached
    /// AttackHeight; the code after it runs the capture sequence.
    /// </summary>
    private IEnumerator Move()
    {
        this.sprite.Play(this.currentAnimation = "Float");

        // 1 means rising, -1 sinking and 0 neither. Between the rising and falling distance
        // thresholds it keeps its last value, so the state doesn't flip back and forth around one
        // threshold.
        int risingValue = 0;
        bool caughtPlayer = false;
        this.PlayIdleSound();
        while (true)
        {
            this.transitionAnimationCooldown -= Constants.Elapsed;
            Vector2 currentPosition = this.transform.position;
            Vector2 vectorToPlayer = (Vector2)Services.Player.transform.position + Constants.Ghost.PlayerOffset - currentPosition;
            Vector2 directionToPlayer = vectorToPlayer.normalized;
            Vector2 step = directionToPlayer * Constants.Elapsed * this.Data.MoveSpeed;

            // Squared lengths are compared with squared thresholds, which avoids a square root.
            if (vectorToPlayer.sqrMagnitude < Constants.Ghost.LengthBeforeRisingSqr)
            {
                risingValue = 1;
            }
            else if (vectorToPlayer.sqrMagnitude > Constants.Ghost.LengthBeforeFallingSqr)
            {
                risingValue = -1;
            }

            if (risingValue > 0)
            {
                Vector3 spriteSpacing = this.sprite.Transform.localPosition;
                float height = Constants.Ghost.AttackRiseSpeed * Constants.Elapsed;
                // Clamps to AttackHeight when one more step would reach or pass it. With
                // AttackHeight 1, a sprite at 0.95 and a step of 0.1, the sprite is set to 1.
                if (Constants.Ghost.AttackHeight - spriteSpacing.y <= height)
                {
                    spriteSpacing.y = Constants.Ghost.AttackHeight;

                    if (caughtPlayer)
                    {
                        break;
                    }
                }
                else
                {
                    spriteSpacing.y += height;

                    // Switches Float to AttackTransition when the cooldown has run out, then
                    // AttackTransition to AttackLoop once that animation is done. These switches
                    // only happen while still climbing.
                    if (this.transitionAnimationCooldown <= 0.0f && this.currentAnimation == "Float")
                    {
                        this.transitionAnimationCooldown = Constants.Ghost.TransitionAnimationCooldown;
                        this.sprite.Play(this.currentAnimation = "AttackTransition");
                        Services.AudioManager.PlayOneShot(_floatsUpSounds, this.transform.position, AudioManager.AudioLayer.World);
                    }
                    else if (this.currentAnimation == "AttackTransition" && this.sprite.IsDone)
                    {
                        this.sprite.Play(this.currentAnimation = "AttackLoop");
                        PlayAttackSound();
                    }
                }

                this.sprite.Transform.localPosition = spriteSpacing;
            }
            else if (risingValue < 0)
            {
                Vector3 spriteSpacing = this.sprite.Transform.localPosition;

                // Sinks at the same AttackRiseSpeed and stops at the resting height.
                if (spriteSpacing.y > this.originalSpriteLocalPosition.y)
                {
                    float height = Constants.Ghost.AttackRiseSpeed * Constants.Elapsed;
                    if (spriteSpacing.y - this.originalSpriteLocalPosition.y <= height)
                    {
                        spriteSpacing.y = this.originalSpriteLocalPosition.y;
                    }
                    else
                    {
                        spriteSpacing.y -= height;
                    }
                }

                this.sprite.Transform.localPosition = spriteSpacing;

                // Mirror of the rising switch: AttackLoop to AttackTransition, then to Float,
                // which also restores the idle sound.
                if (this.transitionAnimationCooldown <= 0.0f && this.currentAnimation == "AttackLoop")
                {
                    this.transitionAnimationCooldown = Constants.Ghost.TransitionAnimationCooldown;
                    this.sprite.Play(this.currentAnimation = "AttackTransition");
                    Services.AudioManager.PlayOneShot(_floatsDownSounds, this.transform.position, AudioManager.AudioLayer.World);
                }
                else if (this.currentAnimation == "AttackTransition" && this.sprite.IsDone)
                {
                    this.sprite.Play(this.currentAnimation = "Float");
                    this.PlayIdleSound();
                }
            }

            // Catch test on squared lengths: the player is caught when the distance is at most the
            // step length times the square root of KillAreaMultiplier. With a step of 0.1 (squared
            // 0.01) and a multiplier of 4, that means a distance of 0.2 or less.
            if (step.sqrMagnitude * Constants.Ghost.KillAreaMultiplier >= vectorToPlayer.sqrMagnitude)
            {
                // Blocks input, halts the player, cancels its flicker and deactivates every enemy
                // in the room except this one.
                Input.Manager.CurrentLayer = Layer.Ignore;

                Services.Player.StopFingMoving();
                Services.Player.Character.CancelFlickering(true);
                caughtPlayer = true;
                Services.World.ActiveRoom.DeactivateAllEnemies(this);

                // Squared length of one frame's move, used to stop homing once the remainder fits
                // within a single step.
                float moveDist2 = Constants.Elapsed * this.Data.MoveSpeed * Constants.Elapsed * this.Data.MoveSpeed;
                while (true)
                {
                    // When the last step would reach or pass the target, the ghost snaps exactly
                    // onto the player's position plus PlayerOffset.
                    if (step.sqrMagnitude >= vectorToPlayer.sqrMagnitude || vectorToPlayer.sqrMagnitude <= moveDist2)
                    {
                        this.transform.position = Services.Player.transform.position + (Vector3)Constants.Ghost.PlayerOffset;
                        break;
                    }


                    this.transform.position = currentPosition + step;
                    currentPosition = this.transform.position;
                    vectorToPlayer = (Vector2) Services.Player.transform.position + Constants.Ghost.PlayerOffset - currentPosition;
                    directionToPlayer = vectorToPlayer.normalized;
                    step = directionToPlayer * Constants.Elapsed * this.Data.MoveSpeed;
                    Position2D.Set2DPositionAutoDepth(this.transform, this.Position);
                    yield return null;
                }
            }
            else
            {
                this.transform.position = currentPosition + step;
            }
            // Recomputes depth from the new 2D position each frame.
            Position2D.Set2DPositionAutoDepth(this.transform, this.Position);
            yield return null;
        }
        // Capture sequence: hides the player, plays AttackFinish and the capture and laugh sounds,
        // then waits 0.8 s on the WHEN_PAUSED update layer.
        Services.Player.Alpha = 0.0f;
        this.sprite.Play(this.currentAnimation = "AttackFinish");
        Component.Destroy(this.loopSound.gameObject);
        Services.AudioManager.PlayOneShot(_captureIttleSounds, AudioManager.AudioLayer.World);
        Services.AudioManager.PlayOneShot(_laughSound, AudioManager.AudioLayer.World, 1.9f);

        yield return Core.Utility.Coroutines.WaitForTime(0.8f, UpdateLayer.WHEN_PAUSED);

        this.sprite.GameObject.layer = (int)UpdateLayer.WHEN_PAUSED;

        // Enables the player camera and makes it render into the same target texture as the world
        // camera.
        Services.PlayerCamera.GetComponent<Camera>().targetTexture =
            Services.WorldCamera.GetComponent<Camera>().targetTexture;
        Services.PlayerCamera.GetComponent<Camera>().enabled = true;

        Services.HUD.FadeOut(0.5f);
        Services.WorldCamera.Curtains.ForceOpen();
        // Steps the curtain stage from one frame's elapsed time up to just below 1. With an
        // elapsed time of 0.25, the stages are 0.25, 0.5 and 0.75.
        for (float counter = Constants.Elapsed; counter < 1.0f; counter += Constants.Elapsed)
        {
            Services.WorldCamera.Curtains.SetCurtainStage(counter);
            yield return null;
        }
        yield return Core.Utility.Coroutines.WaitForTime(1.0f, UpdateLayer.WHEN_PAUSED);

        yield return Services.PostProcessCamera.Fade(0.5f, false);
        Services.PostProcessCamera.Overlay.Multiplier = 0.0f;

        Services.WorldCamera.Curtains.ForceClose();

        // Restarts the room and starts the player's fade-back as a separate coroutine, since this
        // coroutine ends right after.
        Services.World.RestartRoom(true);
        Services.CoroutineManager.StartCoroutine(Services.Player.AfterRestartRoomFadeBack());

        this.moveCoroutine = null;
    }

    /// <summary>
    /// Replaces the looping sound with a float-sound loop attached to the ghost. The previous
    /// loop's GameObject is destroyed first, so only one loop is held at a time.
    /// </summary>
    private void PlayAttackSound()
    {
        if (this.loopSound != null)
        {
            Component.Destroy(this.loopSound.gameObject);
        }

        this.loopSound = Services.AudioManager.Play(this._floatsSounds, this.transform.position, AudioManager.AudioLayer.World);
        this.loopSound.transform.parent = this.transform;
        this.loopSound.transform.localPosition = Vector3.zero;
    }

    /// <summary>
    /// Same as PlayAttackSound, but with the fly sounds used while idling.
    /// </summary>
    private void PlayIdleSound()
    {
        if (this.loopSound != null)
        {
            Component.Destroy(this.loopSound.gameObject);
        }

        this.loopSound = Services.AudioManager.Play(this._flySounds, this.transform.position, AudioManager.AudioLayer.World);
        this.loopSound.transform.parent = this.transform;
        this.loopSound.transform.localPosition = Vector3.zero;
    }

    #endregion

    #region Handles
    protected override void OnDeath()
    {
        base.OnDeath();
        this.moveCoroutine.Stop();
    }

    protected override void OnDied()
    {
        base.OnDied();
        // Pushes the sprite one unit along z and sets its depth to BelowShadow.
        this.sprite.GameObject.transform.localPosition += Vector3.forward;
        Position2D.SetDepth(this.sprite.GameObject.transform, Core.Constants.DepthOrder.BelowShadow);
    }

    protected override IEnumerator NormalDieEffect()
    {
        this.Character.ShadowSprite.Visible = false;
        this.sprite.Play("Explode");
        return base.NormalDieEffect();
    }

    protected override IEnumerator FlyDieEffect()
    {
        this.sprite.Paused = true;
        return base.FlyDieEffect();
    }

    protected override IEnumerator MeltDieEffect()
    {
        this.sprite.Visible = false;
        return base.MeltDieEffect();
    }

    /// <summary>
    /// Runs as Unity's LateUpdate message rather than LateTick, converting the loop sound's world
    /// position through ToAudioPosition every frame.
    /// </summary>
    private void LateUpdate()
    {
        if (this.loopSound != null)
        {
            this.loopSound.transform.position =
                AudioManager.ToAudioPosition(this.loopSound.transform.position);
        }
    }
    #endregion
}
