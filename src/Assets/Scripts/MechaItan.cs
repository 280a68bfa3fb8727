/*
 * Runs a multi-phase boss fight. After the room's entry, Spawn waits for the player or a
 * two-second timer and plays a flash-and-fade intro. Behavior then runs one phase coroutine at a
 * time, picked by the static phase value that indexes phaseFuncs. Each phase moves the boss
 * between tiles and, on cooldowns, has the nested EnemyShooter and GeneralShooter helpers lob
 * enemies, bombs, basins and blocks in an arc, tracked in per-type lists. Losing a phase's health
 * makes OnDeath advance phase, refill health and raise phaseEnd, which sends the running phase to
 * its cleanup. The last phase calls End, whose damage with actuallyDead set leads to the real
 * death, chest drop and stairs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using Coroutines;
using Core;
using Core.Utility;
using Core.Collision;
using UnityEngine;
using Utility = Core.Utility;

public class MechaItan : Enemy, IBoss, IBlockableEnemy
{
    #region ShootCallback
    delegate void ShootCallback(Component go);
    #endregion

    delegate System.Collections.IEnumerator phaseFunc();

    [SerializeField]
    private Pancake _pancakePrefab;
    [SerializeField]
    private Bomb _bombPrefab;
    /// <summary>
    /// Contact box registered in OnSpawn and unregistered in OnDespawn; while registered,
    /// AttackCollision damages and knocks back the player whenever they touch it.
    /// </summary>
    [SerializeField]
    private RectCollider _damageBox;
    /// <summary>
    /// Instantiated by MakeShadowObject under each GeneralShooter shot and under the chest and
    /// stairs during their flight; enemies shot by EnemyShooter use their own shadow sprite
    /// instead.
    /// </summary>
    [SerializeField]
    private GameObject _shadowPrefab;
    [SerializeField]
    private OldMan _oldmanPrefab;
    [SerializeField]
    private Titan _titanPrefab;
    [SerializeField]
    private FireBasin _fireBasinPrefab;
    [SerializeField]
    private Fishbun _fishbunPrefab;
    [SerializeField]
    private PetalSlug _petalSlugPrefab;
    [SerializeField]
    private PushBlock _pushBlockPrefab;
    [SerializeField]
    private Block _blockPrefab;
    [SerializeField]
    private MagmaBall _magmaBallPrefab;
    [SerializeField]
    private AudioSource _introFlashSound;
    [SerializeField]
    private AudioSource _fadingInSound;
    [SerializeField]
    private SpeechBubble _speechBubblePrefab;


    // Sounds
    [SerializeField]
    private AudioSource[] _enemiesLandSounds;
    [SerializeField]
    private AudioSource[] _fireLandsSounds;
    [SerializeField]
    private AudioSource[] _movingSounds;
    [SerializeField]
    private AudioSource[] _shootSounds;
    [SerializeField]
    private AudioSource[] _titanLandsSounds;

    /// <summary>
    /// Created in CreateVisuals; it stays null when the castle boss is already defeated, because
    /// CreateVisuals returns before making it.
    /// </summary>
    private SpriteAnimation sprite;

    /// <summary>
    /// Handle for the Behavior loop on the shared coroutine manager; End, OnDespawn and Stop stop
    /// it and null it out.
    /// </summary>
    private ICoroutineID behaviorCoroutine;
    /// <summary>
    /// Handle for the Bobbing loop; stopped by OnDespawn and Stop.
    /// </summary>
    private ICoroutineID bobbingCoroutine;
    /// <summary>
    /// Instance flag set only once the intro and OnSpawn have finished; LateUpdate does nothing
    /// until then. The static IsSpawned, by contrast, turns true as soon as Spawn starts.
    /// </summary>
    private bool isSpawned;

    /// <summary>
    /// Each list holds the live objects of one kind that the boss has shot, and the phases cap
    /// their waves against these counts; destroyed entries linger as Unity-null references until
    /// ClearAllNullListItems prunes them.
    /// </summary>
    private List<Pancake> pancakes = new List<Pancake>();
    private List<Bomb> bombs = new List<Bomb>();
    private List<Titan> titans = new List<Titan>();
    private List<OldMan> oldmen = new List<OldMan>();
    private List<FireBasin> fireBasins = new List<FireBasin>();
    private List<Fishbun> fishbuns = new List<Fishbun>();
    private List<PetalSlug> petalSlugs = new List<PetalSlug>();
    private List<PushBlock> pushBlocks = new List<PushBlock>();
    private List<Block> blocks = new List<Block>();
    /// <summary>
    /// Tiles that random enemy landings must avoid for the rest of the fight; FirePortalIcePhase
    /// replaces this list with the tiles of its barrier blocks.
    /// </summary>
    private List<Point> ignoreTiles = new List<Point>();
    /// <summary>
    /// Tiles already claimed by enemy shots in the current wave. Each DoShoot adds its landing
    /// tile, and the phases clear the list before each new wave, so two enemies in one wave don't
    /// aim at the same tile.
    /// </summary>
    private List<Point> tempIgnoreTiles = new List<Point>();
    private List<MagmaBall> magmaBalls = new List<MagmaBall>();

    /// <summary>
    /// Phase coroutines in the same order as the Phases values, so Behavior can index this array
    /// with (int)phase; reordering either one breaks the mapping.
    /// </summary>
    private phaseFunc[] phaseFuncs;

    /// <summary>
    /// Values 0 to 6 run in ascending order as phase is incremented; Num marks no active phase and
    /// is what CurrentPhase reports while phase is null.
    /// </summary>
    public enum Phases
    {
        Fire = 0,
        Portal = 1,
        Ice = 2,
        FirePortal = 3,
        FireIce = 4,
        PortalIce = 5,
        FirePortalIce = 6,

        Num = 7,
    }

    /// <summary>
    /// Static, so it outlives this instance. OnSpawn starts at Fire only when it is null; otherwise
    /// a new spawn resumes the stored phase. ResetPhase and NormalDieEffect set it back to null.
    /// </summary>
    private static Phases? phase;

    /// <summary>
    /// Raised by OnDeath, and by the portal phases once every old man is dead, to send the running
    /// phase coroutine to its cleanup; the cleanup lowers it again. OnDeath only advances the phase
    /// while this is false, so a second death before cleanup does not skip a phase.
    /// </summary>
    private bool phaseEnd = false;

    /// <summary>
    /// Counts enemies only, not bombs, blocks, basins or magma balls. FirePortalIcePhase uses it to
    /// decide whether to send another wave and when the fight is over. Destroyed entries still
    /// count until ClearAllNullListItems runs.
    /// </summary>
    private int activeEnemies
    {
        get
        {
            return pancakes.Count + fishbuns.Count + oldmen.Count + titans.Count + petalSlugs.Count;
        }
    }

    /// <summary>
    /// Set by End just before its lethal damage, so OnDeath takes the real-death branch instead of
    /// advancing the phase.
    /// </summary>
    private bool actuallyDead = false;

    /// <summary>
    /// Set when EnterTransitionEnd finds the castle boss already defeated; PreExitBegin then skips
    /// the base exit.
    /// </summary>
    private bool notSpawned = false;

    public override World.ObjectType Type
    {
        get { return World.ObjectType.MechaItan; }
    }

    // Static so a lot of the other scripts can access it
    public static bool IsSpawned { get; private set; }

    public Phases CurrentPhase
    {
        // Reports Num while no phase is stored, which is before the first spawn and after death.
        get { return phase ?? Phases.Num; }
    }
    public static void ResetPhase()
    {
        // The next OnSpawn then restarts the fight at Fire with that phase's health.
        phase = null;
    }

    /// <summary>
    /// Idle frame seen in the previous LateUpdate. It starts at -1, so the first frame 0 counts as
    /// a wrap and plays the moving sound.
    /// </summary>
    private int prevFrame = -1;

    private void ClearAllShooters()
    {
        // The shooters exist only after Initialize, which returns early for a defeated boss, hence
        // the null checks. Clearing stops each shooter's running coroutines and destroys objects
        // still in flight; objects that have already landed stay in their lists.
        if (pancakeShooter != null)
            pancakeShooter.Clear();
        if (fishbunShooter != null)
            fishbunShooter.Clear();
        if (petalslugShooter != null)
            petalslugShooter.Clear();
        if (titanShooter != null)
            titanShooter.Clear();
        if (oldManShooter != null)
            oldManShooter.Clear();
        if (bombShooter != null)
            bombShooter.Clear();
        if (fireBasinShooter != null)
            fireBasinShooter.Clear();
        if (pushBlockShooter != null)
            pushBlockShooter.Clear();
        if (blockShooter != null)
            blockShooter.Clear();
    }

    /// <summary>
    /// Makes Itan's visuals!
    /// </summary>
    /// <param name="tilePosition">Where to spawn Itan.</param>
    /// <param name="owningRoom">The room that owns Itan.</param>
    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        // When the castle boss is already defeated nothing is built: no base visuals, sprite,
        // phase table or speech bubble, and CurrentBoss is not set. Initialize makes the same
        // check.
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value)
            return;

        base.CreateVisuals(tilePosition, owningRoom);

        sprite = Services.AnimationManager.CreateAnimation("MechaItan", this.transform);
        sprite.Transform.localPosition += new Vector3(0, 0, -1);
        // The sprite is invisible until Introing fades it in over four seconds.
        sprite.Alpha = 0;

        Set(Constants.MechaItan, sprite.GameObject);
		
		// Filled here rather than in a field initializer, because the delegates bind to this
		// instance's methods, which C# field initializers cannot reference.
		phaseFuncs = new phaseFunc[] { FirePhase, PortalPhase, IcePhase, FireAndPortalPhase, FireAndIcePhase, PortalAndIcePhase, FirePortalIcePhase };

        // One bubble is made per boss and reused; CreatingBubble re-parents it each time it is
        // activated.
        speechBubble = GameObject.Instantiate(_speechBubblePrefab);
        speechBubble.transform.parent = transform;

        // Registers this instance as the active boss; NormalDieEffect clears it.
        CurrentBoss = this;
    }

    void CreateBubble(string message)
    {
        // No bubble appears for an instance that has SpawnedByBoss set.
        if (SpawnedByBoss)
            return;

        // Runs as a separate coroutine, so callers don't wait while the previous bubble closes.
        Services.CoroutineManager.StartCoroutine(CreatingBubble(message));
    }

    /// <summary>
    /// Keys passed to the speech bubble. ShowSpeechbubble picks one of these at random and uses
    /// ItanTaunt_12, which is outside this array, for the last message.
    /// </summary>
    private static readonly string[] tauntTexts = new string[]
    {
        "ItanTaunt_00",
        "ItanTaunt_01",
        "ItanTaunt_02",
        "ItanTaunt_03",
        "ItanTaunt_04",
        "ItanTaunt_05",
        "ItanTaunt_06",
        "ItanTaunt_07",
        "ItanTaunt_08",
        "ItanTaunt_09",
        "ItanTaunt_10",
        "ItanTaunt_11"
    };

    void RemoveBubble(bool quickRemove = false, bool autoDestroy = false)
    {
        // Returns quietly when no bubble has been created, as happens for a boss that was already
        // defeated.
        if (speechBubble == null)
            return;

        speechBubble.Deactivate(quickRemove, autoDestroy);
    }

    private IEnumerator CreatingBubble(string message)
    {
        // Closes any current bubble first, then waits two frames and until the old bubble reports
        // Ended before showing the new one.
        RemoveBubble();
        yield return null;
        yield return null;

        while (!speechBubble.Ended)
            yield return null;

        // Collider coordinates are negated on y to get world y, as with the landing positions
        // elsewhere in this class.
        var centerPosition = new Vector3(Character.Collider.Center.x, -Character.Collider.Center.y,
            transform.position.z) + Constants.OldMan.SpeechBubbleOffset;
        speechBubble.Activate(message, centerPosition, transform);
        speechBubble.transform.parent = this.transform;
    }

    /// <summary>
    /// Initializes Itan and his shooters.
    /// </summary>
    public override void Initialize()
    {
        // Same defeated-boss guard as CreateVisuals; without it, sprite would be null on the next
        // line.
        if (Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value){
            return;
		}

        base.Initialize();

        sprite.Play("Idle");

        // Fishbuns get no landing callback, so DoShoot plays IdleRight on them.
        fishbunShooter = new EnemyShooter<Fishbun>(this, _fishbunPrefab, _enemiesLandSounds, fishbuns, null, null);
        // Pancakes pass an empty callback, which skips the IdleRight default.
        pancakeShooter = new EnemyShooter<Pancake>(this, _pancakePrefab, _enemiesLandSounds, pancakes, delegate(Pancake e)
        {
        }, null);

        // Titans land showing their Down animation.
        titanShooter = new EnemyShooter<Titan>(this, _titanPrefab, _titanLandsSounds, titans, delegate(Titan e)
        {
            e.TheAnimator.Sprite.Play("Down");
        }, null);
        petalslugShooter = new EnemyShooter<PetalSlug>(this, _petalSlugPrefab, _enemiesLandSounds, petalSlugs, delegate (PetalSlug e)
        {
            e.Sprite.Play("Idle");
        }, null);
        // Added to each petal slug's computed landing position.
        petalslugShooter.PositionAdjust = new Vector3(0.175f, -0.3f, 0f);

        // Old men replace the landscape test with one that rejects every tile. An untargeted
        // old-man shot therefore uses up its four tries and lands on the last non-ignored tile
        // drawn. The landing-time overlap test in DoShoot still applies.
        oldManShooter = new EnemyShooter<OldMan>(this, _oldmanPrefab, _enemiesLandSounds, oldmen, delegate(OldMan e)
        {
        }, delegate (RectCollider c, Point t)
        {
            return false;
        });
        // Old men land with their feet on the tile rather than at the tile's plain world position.
        oldManShooter.UseFeetPosition = true;
        // During the landing test only, old men must also clear moving enemies and solids, or they
        // are discarded.
        oldManShooter.AdditionalCollisionTags = CollisionTags.MovingEnemy | CollisionTags.Solid;
        // Old men take their shadow from the enemy itself rather than from its Character.
        oldManShooter.GetShadowSprite = delegate(OldMan e)
        {
            return e.ShadowSprite;
        };

        // General shooters only run the coroutines they are handed and track the object in flight;
        // the Shoot* coroutines below do the actual work.
        bombShooter = new GeneralShooter<Bomb>(bombs);
        fireBasinShooter = new GeneralShooter<FireBasin>(fireBasins);
        blockShooter = new GeneralShooter<Block>(blocks);
        pushBlockShooter = new GeneralShooter<PushBlock>(pushBlocks);
    }

    /// <summary>
    /// Handles Itan's spawn. Spawns after a two-second timer expires or once the player gets close.
    /// </summary>
    protected override IEnumerator Spawn()
    {
        // Set before the wait so other scripts see the boss as spawned during the intro; the
        // instance flag isSpawned waits until the very end.
        IsSpawned = true;

        // Cleared here and again in Introing; it turns true only near the end of the fade-in.
        IntroCutsceneDone = false;
        
        // Only the base spawn handling runs now; this class's OnSpawn, which starts the behaviour,
        // runs after the intro.
        base.OnSpawn();
        // The shadow stays hidden until the fade-in.
        Character.ShadowSprite.Alpha = 0;
        Services.AudioManager.MusicPlayer.StopAllMusic(false);
        // Waits up to two seconds, ending early once the player comes close. The boss position is
        // read once, so moving the boss during the wait has no effect on the test.
        float timer = 2.0f;
        var player = Services.Player;
        var itanPosition = Character.Position;
        while (timer > 0)
        {
            timer -= Core.Constants.Elapsed;

            var fromPlayer = itanPosition - player.Position;
            
            // A squared-distance test against 10, so the player must be closer than about 3.16
            // units.
            if (fromPlayer.sqrMagnitude < (5 * 2))
                break;

            yield return null;
        }
        yield return Introing();
        this.OnSpawn();
        // Spawning is marked finished only after the intro and OnSpawn; setting isSpawned then
        // lets LateUpdate start.
        spawnCoroutine = null;
        isSpawned = true;
    }

    /// <summary>
    /// Drops all resources.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();
        sprite.Destroy();
    }

    /// <summary>
    /// Callback for when Itan spawns. Starts his behaviour coroutine running.
    /// </summary>
    protected override void OnSpawn()
    {
        // Only the first spawn of a fight starts at Fire with its health; a stored phase is
        // resumed as is.
        if (phase == null)
        {
            phase = Phases.Fire;
            Character.Health = Constants.MechaItan.PhaseHealths[(int)phase.Value];
        }
        
        // Behavior and Bobbing run on the shared coroutine manager rather than on this
        // MonoBehaviour, so OnDespawn, Stop and End must stop them explicitly.
        behaviorCoroutine = Services.CoroutineManager.StartCoroutine(Behavior());
        bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());

        _damageBox.Register();
        // Subscribed after Register; OnDespawn undoes both steps in reverse order.
        _damageBox.CollisionCallback += this.AttackCollision;

        if (!Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value)
        {
            // Sets the player's IgnoreRestartRoom for the fight; ExitTransitionBegin clears it
            // again.
            Services.Player.IgnoreRestartRoom = true;
        }
    }

    /// <summary>
    /// Generalized enemy destroyer.
    /// </summary>
    /// <typeparam name="T">Enemy type to destroy, Enemy parent class</typeparam>
    /// <param name="list">List of enemies to destroy</param>
    /// <param name="transitionEnd">Should the enemy undergo ExitTransitionEnd()?</param>
    /// <param name="delay">Provides a delay before this enemy's gameObject GC's.</param>
    private static void DestroyEnemies<T>(List<T> list, bool transitionEnd = false, float delay = 0.1f) where T : Enemy
    {
        // A failure on one enemy is logged and the loop carries on, so the rest are still
        // destroyed; the list is emptied either way. The default 0.1 s delay keeps each GameObject
        // alive briefly after PreExitBegin.
        if (list == null)
            return;

        foreach (T obj in list)
        {
            try
            {
                if (obj != null)
                {
                    obj.PreExitBegin();
                    if (transitionEnd)
                        obj.ExitTransitionEnd();
                    GameObject.Destroy(obj.gameObject, delay);
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning("Error destroying enemy " + typeof(T) + ": " + e.Message);
            }
        }
        list.Clear();
    }

    /// <summary>
    /// Kills enemies with a pyrotechnic effect of Norse overtones that plays for a couple seconds.
    /// </summary>
    /// <typeparam name="T">Enemy parent class type</typeparam>
    /// <param name="enemies">List of enemies of type T.</param>
    private static void KillEnemies<T>(List<T> enemies) where T : Enemy
    {
        // Kill starts each enemy's death effect, and the GameObject is destroyed two seconds later
        // so the effect can play. Null (destroyed) entries are skipped, and the list is emptied.
        if (enemies == null)
            return;

        foreach (T obj in enemies)
        {
            if (obj != null)
            {
                obj.Character.Kill();
                GameObject.Destroy(obj.gameObject, 2);
            }
        }
        enemies.Clear();
    }

    /// <summary>
    /// Destroys FireBasins cleanly without a fancy effect.
    /// </summary>
    /// <param name="basins">The list of FireBasins to destroy</param>
    private static void ClearFireBasins(List<FireBasin> basins)
    {
        // Runs each basin's full exit sequence and removes its visuals from the active room before
        // destroying it at once.
        if (basins == null)
            return;

        foreach (FireBasin basin in basins)
        {
            basin.PreExitBegin();
            basin.ExitTransitionEnd();
            basin.DestroyVisuals(Services.World.ActiveRoom);
            GameObject.Destroy(basin.gameObject);
        }
        basins.Clear();
    }

    /// <summary>
    /// Destroys Bombs quietly without a fancy effect, or sound.
    /// </summary>
    /// <param name="bombs">The list of Bombs to destroy</param>
    private static void ClearBombs(List<Bomb> bombs)
    {
        // Live bombs are deactivated through BossDeactivate, hidden and destroyed at once. Bombs
        // that are already destroying themselves are left alone but still dropped from the list.
        if (bombs == null)
            return;

        foreach (Bomb bomb in bombs)
        {
            if (bomb != null && !bomb.IsDestroying)
            {
                bomb.BossDeactivate();
                bomb.Sprite.GameObject.SetActiveRecursively(false);
                bomb.DestroyVisuals(Services.World.ActiveRoom);
                GameObject.Destroy(bomb.gameObject);
            }
        }
        bombs.Clear();
    }

    /// <summary>
    /// Destroys MagmaBalls quietly without a fancy effect.
    /// </summary>
    /// <param name="balls">The list of MagmaBalls to destroy</param>
    private static void ClearMagmaBalls(List<MagmaBall> balls)
    {
        // Balls only receive ExitTransitionBegin; no Destroy is called here, and the list is
        // emptied.
        if (balls == null)
            return;

        foreach (MagmaBall ball in balls)
        {
            if (ball != null)
            {
                ball.ExitTransitionBegin();
            }
        }
        balls.Clear();
    }

    /// <summary>
    /// Clears PushBlocks.
    /// </summary>
    /// <param name="blocks">The list of PushBlocks to destroy</param>
    private static void ClearPushBlocks(List<PushBlock> blocks)
    {
        // Starts each block's exit transition and destroys it 0.1 s later.
        if (blocks == null)
            return;

        foreach (PushBlock block in blocks)
        {
            if (block != null)
            {
                block.ExitTransitionBegin();
                GameObject.Destroy(block.gameObject, 0.1f);
            }
        }
        blocks.Clear();
    }

    /// <summary>
    /// Clears Blocks
    /// </summary>
    /// <param name="blocks">The list of Blocks to destroy</param>
    private static void ClearBlocks(List<Block> blocks)
    {
        // Removes each barrier block's visuals from the active room and destroys it at once.
        if (blocks == null)
            return;

        foreach (Block block in blocks)
        {
            if (block != null)
            {
                block.PreExitBegin();
                block.DestroyVisuals(Services.World.ActiveRoom);
                GameObject.Destroy(block.gameObject);
            }
        }
        blocks.Clear();
    }

    /// <summary>
    /// Clears object references in lists.
    /// </summary>
    /// <typeparam name="T">Unity Component Class derived type</typeparam>
    /// <param name="list">The list, really.</param>
    private static void ClearNullList<T>(List<T> list) where T : Component
    {
        // Unity's overloaded == makes destroyed components compare equal to null. This call
        // therefore drops entries whose objects were destroyed elsewhere, such as enemies killed
        // by the player. The per-wave caps and activeEnemies depend on this having run.
        if (list == null)
            return;

        if (list.Count > 0)
            list.RemoveAll(item => item == null);
    }

    /// <summary>
    /// Clears out null references in lists of enemies & projectiles.
    /// </summary>
    private void ClearAllNullListItems()
    {
        ClearNullList(pancakes);
        ClearNullList(titans);
        ClearNullList(fishbuns);
        ClearNullList(petalSlugs);
        ClearNullList(oldmen);
        ClearNullList(bombs);
        ClearNullList(magmaBalls);
    }

    /// <summary>
    /// A very well-named function.
    /// </summary>
    private void DestroyAllThings(bool justEnemies = false)
    {
        // With justEnemies set, shooters keep running and projectiles, basins and blocks stay;
        // only the enemy lists are emptied.
        if (!justEnemies)
        {
            ClearAllShooters();
            ClearBombs(bombs);
            ClearPushBlocks(pushBlocks);
            ClearFireBasins(fireBasins);
            ClearMagmaBalls(magmaBalls);
            ClearBlocks(blocks);
        }
        DestroyEnemies(pancakes);
        DestroyEnemies(titans);
        DestroyEnemies(fishbuns);
        DestroyEnemies(petalSlugs);
        // Old men also run ExitTransitionEnd and are destroyed without delay.
        DestroyEnemies(oldmen, true, 0);
    }

    /// <summary>
    /// Callback for when Itan despawns. Destroys all his assets.
    /// </summary>
    protected override void OnDespawn()
    {
        // Cleared first, so other scripts stop treating the boss as present.
        IsSpawned = false;
        base.OnDespawn();
        _damageBox.CollisionCallback -= this.AttackCollision;
        _damageBox.Unregister();
        bobbingCoroutine.Stop();
        bobbingCoroutine = null;
        behaviorCoroutine.Stop();
        behaviorCoroutine = null;
		Services.ProfileManager.ActiveProfile.SetCutsceneWatched(14, true);
		
		// Set before DestroyAllThings so that any shot coroutine still running completes without
		// yielding and discards its object instead of landing it.
		skipShoot = true;
        // Teardown errors are logged rather than thrown, so despawn finishes.
        try
        {
            DestroyAllThings();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
        }
        
    }

    /// <summary>
    /// Callback for when Itan is forced to quit, by exploding the power core; unspawns all assets.
    /// </summary>
    public override void Stop()
    {
        // Halts movement and waves and removes enemies only; shooters, bombs, basins and blocks
        // are left in place.
        base.Stop();
        bobbingCoroutine.Stop();
        bobbingCoroutine = null;
        behaviorCoroutine.Stop();
        behaviorCoroutine = null;

        skipShoot = true;
        DestroyAllThings(true);
    }

    /// <summary>
    /// Plays Itan's intro flash cutscene. Plays after Itan has spawned.
    /// </summary>
    private IEnumerator Introing()
    {
        // Sequence: three seconds of camera movement, four overlay flashes across about two
        // seconds, cutscene 20 at the boss centre, then a four-second fade-in of sprite and
        // shadow. Spawn calls OnSpawn only after the final 0.75 s wait.
        IntroCutsceneDone = false;
        
        // Camera movement
        Services.WorldCamera.BossIntroCutscene(this);
        yield return Utility.Coroutines.WaitForTime(3f);

        // Lightning flash
        Services.AudioManager.PlayOneShot(_introFlashSound, AudioManager.AudioLayer.World, 0, null, 0);
        yield return null;
        
        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2, 0.2f);
        yield return Utility.Coroutines.WaitForTime(1.6f);
        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Utility.Coroutines.WaitForTime(0.2f);
        Services.PostProcessCamera.Overlay.Flash(2, 0.3f);
        
        yield return Utility.Coroutines.WaitForTime(0.75f);
        Services.CutsceneManager.Trigger(20, Character.Collider.Center, string.Empty);
        yield return Utility.Coroutines.WaitForTime(0.75f);

        // Fading in
        Services.AudioManager.MusicPlayer.BossSpawn("FINALBOSS");
        Services.AudioManager.PlayOneShot(_fadingInSound, AudioManager.AudioLayer.World, 0, null, 0);
        sprite.Play("Idle");

        // Alpha rises linearly from 0 to 1 over four seconds, so 1 s in gives 0.25; the shadow
        // follows at that fraction of its configured alpha. Both are set exactly after the loop
        // because the last step can push counter past 4.
        var counter = 0.0f;
        Character.ShadowSprite.Visible = true;
        float startingShadowAlpha = Constants.MechaItan.ShadowAlpha;
        Character.ShadowSprite.Alpha = 0;
        while (counter < 4.0f)
        {
            counter += Constants.Elapsed;
            sprite.Alpha = (counter / 4.0f);
            Character.ShadowSprite.Alpha = sprite.Alpha * startingShadowAlpha;
            yield return null;
        }
        Character.ShadowSprite.Alpha = startingShadowAlpha;
        sprite.Alpha = 1.0f;

        yield return Utility.Coroutines.WaitForTime(0.25f);
        // Set 0.25 s after the fade, so code waiting on IntroCutsceneDone can start before this
        // coroutine's final 0.75 s.
        IntroCutsceneDone = true;
        yield return Utility.Coroutines.WaitForTime(0.75f);
    }

    /// <summary>
    /// General callback for running phase behaviours.
    /// </summary>
    private IEnumerator Behavior()
    {
        // Runs the current phase coroutine to completion, pauses one second, then reads phase
        // again, which OnDeath or the phase itself has advanced. A phase that skips itself returns
        // at once, so each skipped phase costs one second. Requires phase to be non-null, which
        // OnSpawn ensures.
        while (true)
        {
            yield return phaseFuncs[(int) phase.Value]();
            yield return Utility.Coroutines.WaitForTime(1f);
        }
    }

    #region Phases

    #region Data

    /// <summary>
    /// Should the specified tile be 'ignored' by the current phase/shooters?
    /// </summary>
    /// <param name="tile">Tile to check</param>
    /// <returns>Should tile be ignored?</returns>
    bool ShouldBeIgnored(Point tile)
    {
        // Linear scan of both lists comparing coordinates. Only DoShoot's random enemy landings
        // use it; explicit tiles and bombs ignore it.
        foreach (var t in ignoreTiles)
        {
            if (t.X == tile.X && t.Y == tile.Y)
                return true;
        }
        foreach (var t in tempIgnoreTiles)
        {
            if (t.X == tile.X && t.Y == tile.Y)
                return true;
        }
        return false;
    }

    /// <summary>
    /// Gets the Stairs instance used by Itan.
    /// </summary>
    public static NewStair Stairs { get; set; }

    /// <summary>
    /// Gets the Chest instance used by Itan.
    /// </summary>
    public static Chest Chest { get; set; }

    #endregion Data

    #region Shooting

    // Actions around enemies being flung on to the field in a functional way.

    /// <summary>
    /// Contains constant ShootAnimateSomething values.
    /// </summary>
    struct ShootAnimatePositions
    {
        /// <summary>
        /// startPosition and finalPosition are the root's world path; the sprite and shadow fields
        /// are local offsets and scales for the arc drawn on top of it.
        /// </summary>
        public Vector3 startPosition;
        public Vector3 finalPosition;
        public Vector3 spriteStart;
        public Vector3 spriteTop;
        public Vector3 spriteFinal;
        public Vector3 shadowScaleTop;
        public Vector3 shadowScaleFinal;
    }

    /// <summary>
    /// Initializes positions for an enemy flung on to the field.
    /// </summary>
    /// <param name="mainObj">Top-level transform of the enemy.</param>
    /// <param name="spriteObj">Transform containing the enemies' visual representation.</param>
    /// <param name="shadowObj">Transform containing the shadow component of thee enemy.</param>
    /// <param name="pos">Struct to inherit positional variables from.</param>
    static void StartAnimateShootingObject(
        Transform mainObj,
        Transform spriteObj,
        Transform shadowObj,
        ShootAnimatePositions pos)
    {
        // Sets the launch pose before the first animated frame: root at the start, sprite raised,
        // shadow at full final scale and on the shadow depth layer.
        mainObj.position = pos.startPosition;
        spriteObj.localPosition = pos.spriteStart;
        shadowObj.localScale = pos.shadowScaleFinal;
        Position2D.SetDepth(shadowObj, Core.Constants.DepthOrder.Shadow);
    }

    /// <summary>
    /// Coroutine that runs the length of time for an enemy flung on to the field.
    /// </summary>
    /// <param name="owner">MechaItan derived class instance to reference.</param>
    /// <param name="time">Total time the launch should take.</param>
    /// <param name="mainObj">Top-level transform of the enemy.</param>
    /// <param name="spriteObj">Transform containing the enemies' visual representation.</param>
    /// <param name="shadowObj">Transform containing the shadow component of thee enemy.</param>
    /// <param name="pos">Struct to inherit positional variables from.</param>
    /// <returns></returns>
    static IEnumerator AnimateShootingObject(
        MechaItan owner, 
        float time,
        Transform mainObj,
        Transform spriteObj,
        Transform shadowObj,
        ShootAnimatePositions pos)
    {
        // counter runs up to time. The root moves on a straight line while the sprite follows a
        // curve through spriteTop, and the shadow scale passes shadowScaleFinal as both ends with
        // zero as the middle control.
        float counter = 0;
        var sprite = owner.sprite;

        while (counter < time)
        {
            // Returns the boss to Idle once its Shoot animation has finished.
            if (sprite.IsDone)
                sprite.Play("Idle");

            counter += Constants.Elapsed;
            // Past the halfway point the flight speeds up in proportion to progress. With time 3
            // and counter 2.25 (f = 0.75), each frame adds 1.375 times Elapsed, rising toward 1.75
            // times near landing.
            if (counter > time * 0.5f)
                counter += Constants.Elapsed * 1.5f * ((counter / time) - 0.5f);

            // f can slightly exceed 1 on the last frame, since counter is not clamped.
            float f = counter / time;

            mainObj.position = Utility.Misc.LinearStep(pos.startPosition, pos.finalPosition, f);
            spriteObj.localPosition = Utility.Misc.QuadraticBezierCurve(pos.spriteStart, pos.spriteTop, pos.spriteFinal, f);
            shadowObj.localScale = Utility.Misc.QuadraticBezierCurve(pos.shadowScaleFinal, pos.shadowScaleTop, pos.shadowScaleFinal, f);
            Position2D.SetDepth(shadowObj, Core.Constants.DepthOrder.Shadow);

            // With skipShoot set, the loop runs to completion within the current frame, so the
            // object jumps straight to its landing pose.
            if (!owner.skipShoot)
                yield return null;
        }
    }


    /// <summary>
    /// Initializes all ShootAnimteSomething values.
    /// </summary>
    /// <param name="landingTile">Desired tile containing position for enemy target.</param>
    /// <param name="startPosition">Position the enemy should start their launch.</param>
    /// <param name="spriteObject">Unity object to get the enemies' visulal object transform.</param>
    /// <param name="shadowObject">Unity object to get the enemies' shadow object transform.</param>
    /// <returns>Struct contianing all ShootAnimatePositions.</returns>
    static ShootAnimatePositions MakePositionVariables(Point landingTile, Vector3 startPosition, GameObject spriteObject, GameObject shadowObject)
    {
        // finalPosition is the tile's world position with y negated and z taken from Position2D
        // depth; DoShoot recomputes it afterwards.
        var results = new ShootAnimatePositions();
        results.finalPosition = landingTile.ToWorldPosition();
        results.finalPosition.y = -results.finalPosition.y;
        results.finalPosition.z = Position2D.GetDepth((Vector2)results.finalPosition);

        results.startPosition = startPosition;

        results.spriteFinal = spriteObject.transform.localPosition;
        // The sprite starts 3 units above its resting offset (and -3 on z) and peaks at 10 above.
        results.spriteStart = results.spriteFinal + new Vector3(0f, 3, -3);
        results.spriteTop = results.spriteFinal + new Vector3(0f, 10, -10);

        // The shadow ends at (1,1,0), and its middle control point is zero.
        results.shadowScaleFinal = new Vector3(1, 1, 0);
        results.shadowScaleTop = Vector3.zero;

        return results;
    }

    /// <summary>
    /// Makes a new shadow Unity object that has their components disabled.
    /// </summary>
    /// <param name="prefab">Prefab to use to instantiate shadow objects.</param>
    /// <param name="parent">Parent of the shadow object.</param>
    /// <returns>A new, instantiated shadow object.</returns>
    static GameObject MakeShadowObject(GameObject prefab, Transform parent)
    {
        // Parented under the shot object, so it moves with the object and is destroyed with it if
        // the landing fails. The scale set here is replaced by shadowScaleFinal when
        // StartAnimateShootingObject runs.
        var shadowObject = GameObject.Instantiate(prefab);
        shadowObject.SetActiveRecursively(true);
        shadowObject.transform.parent = parent;
        shadowObject.transform.localPosition = new Vector3(0.5f, -0.5f, 0.5f);
        shadowObject.transform.localScale = new Vector3(0.6f, 0.6f, 0);
        return shadowObject;
    }

    /// <summary>
    /// Coroutine that provides logic for launching bombs from Itan onto the field.
    /// </summary>
    /// <param name="context">Reference Context class for storing shot object.</param>
    /// <param name="lit">Should the bomb be lit right away?</param>
    /// <param name="toprow">Is the bomb regulated only the the top-row of the room?</param>
    /// <param name="tile">Point variable for informing land placement.</param>
    /// <param name="keepInCenter">Is there a test to make sure the bomb doesn't hit another bomb?</param>
    /// <returns></returns>
    private IEnumerator ShootBomb(GeneralShooterContext context, bool lit = false, bool toprow = false, Point? tile = null, bool keepInCenter = false)
    {
        // Plays the shoot sound and animation, then waits 12 frames of wind-up unless skipShoot is
        // set, like every other shot routine here.
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        Point landingTile = Point.Zero;
        // With no tile given, up to four random tiles are drawn and tested against landscape only,
        // by borrowing the boss collider's tag mask. If none passes, the last tile drawn is used.
        if (tile == null)
        {
            for (int tries = 0; tries < 4; tries++)
            {
                if (keepInCenter)
                {
                    landingTile.X = 72 + UnityEngine.Random.Range(0, 9);
                    // With toprow set, the row is fixed at 41; otherwise it is 44 plus 0–4 when
                    // centred or 0–5 when not. Columns are 72–80 when centred, 70–82 otherwise.
                    landingTile.Y = toprow ? 41 : 44 + UnityEngine.Random.Range(0, 5);
                }
                else
                {
                    landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                    landingTile.Y = toprow ? 41 : 44 + UnityEngine.Random.Range(0, 6);
                }

                // The collider's tags are restored on both outcomes, so the borrowed mask does not
                // leak into normal collision.
                var tags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.Landscape;
                if (CollisionManager.CanColliderBeHere(Character.Collider, landingTile))
                {
                    tries--;
                    Character.Collider.CollidesWithTags = tags;
                    break;
                }
                Character.Collider.CollidesWithTags = tags;
            }
        }
        else
        {
            landingTile = tile.Value;
        }

        // The bomb is created at its landing tile and added to bombs immediately, so wave caps
        // count it while it is still in the air.
        var bomb = GameObject.Instantiate(_bombPrefab);
        bomb.SpawnedByBoss = true;
        bomb.CreateVisuals(landingTile, Services.World.ActiveRoom);
        bombs.Add(bomb);
        // Recorded as in flight so GeneralShooter.Clear can destroy it if the shot is cancelled;
        // it is cleared after landing, once the shooter should no longer destroy it.
        context.ShotObject = bomb;

        var spriteObject = bomb.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, bomb.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);
        StartAnimateShootingObject(bomb.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3, bomb.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, bomb.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);

        var rCol = bomb.GetComponentInChildren<RectCollider>();
        // The bomb is discarded if skipShoot is set or if its collider would overlap something at
        // the landing spot. Despawn particles appear only for a real blocked landing.
        if (skipShoot || !CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false))
        {
            bombs.Remove(bomb);

            if (!skipShoot)
            {
                var particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2.0f);
            }

            GameObject.Destroy(bomb.gameObject);
        }
        else
        {
            // On a good landing the flight shadow is removed and the bomb entered; lit bombs are
            // ignited at once.
            GameObject.Destroy(shadowObject);
            bomb.EnterTransitionBegin();
            bomb.EnterTransitionEnd();

            if (lit)
                bomb.Light();
        }
    }

    /// <summary>
    /// Coroutine that provides logic for launching firebasins from Itan onto the field.
    /// </summary>
    /// <param name="context">Reference Context class for storing shot object.</param>
    /// <param name="tile">Point variable for informing land placement.</param>
    /// <returns></returns>
    private IEnumerator ShootFirebasin(GeneralShooterContext context, Point? tile = null)
    {
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        // Random tiles span columns 70–82 and rows 44–49, with no collision test; basins are
        // discarded only when skipShoot is set.
        Point landingTile = Point.Zero;
        if (tile == null)
        {
            landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
            landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);
        }
        else
        {
            landingTile = tile.Value;
        }
        
        var fireBasin = GameObject.Instantiate(_fireBasinPrefab);
        fireBasin.SpawnedByBoss = true;
        fireBasin.CreateVisuals(landingTile, Services.World.ActiveRoom);
        // Basins land showing their Extinguished animation.
        fireBasin.Sprite.Play("Extinguished");
        fireBasins.Add(fireBasin);
        context.ShotObject = fireBasin;

        var spriteObject = fireBasin.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, fireBasin.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(fireBasin.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3, fireBasin.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        // Moved to the trigger depth layer after the flight.
        Position2D.SetDepth(fireBasin.transform, Constants.DepthOrder.Trigger);
        Services.AudioManager.PlayOneShot(_fireLandsSounds, fireBasin.transform.position, AudioManager.AudioLayer.World, 0f, null, 0);

        if (skipShoot)
        {
            fireBasins.Remove(fireBasin);
            GameObject.Destroy(fireBasin.gameObject);
        }
        else
        {
            GameObject.Destroy(shadowObject);
            fireBasin.EnterTransitionBegin();
            fireBasin.EnterTransitionEnd();
        }
    }

    /// <summary>
    /// Coroutine that provides logic for launching pushblocks from Itan onto the field.
    /// </summary>
    /// <param name="context">Reference Context class for storing shot object.</param>
    /// <param name="tile">Point variable for informing land placement.</param>
    /// <returns></returns>
    private IEnumerator ShootPushblock(GeneralShooterContext context, Point? tile = null)
    {
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        Point landingTile = Point.Zero;
        if (tile == null)
        {
            // Uses the same four-try landscape test as ShootBomb over columns 70–82 and rows
            // 44–49; the last tile drawn is used if all four fail.
            for (int tries = 0; tries < 4; tries++)
            {
                landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);

                var tags = Character.Collider.CollidesWithTags;
                Character.Collider.CollidesWithTags = CollisionTags.Landscape;
                if (CollisionManager.CanColliderBeHere(Character.Collider, landingTile))
                {
                    Character.Collider.CollidesWithTags = tags;
                    break;
                }
                Character.Collider.CollidesWithTags = tags;
            }
        }
        else
        {
            landingTile = tile.Value;
        }

        var pushblock = GameObject.Instantiate(_pushBlockPrefab);
        // BossCreate sets the block up at its tile; it only becomes active through BossActivate
        // after a clear landing.
        pushblock.BossCreate(landingTile);
        pushBlocks.Add(pushblock);
        context.ShotObject = pushblock;

        var spriteObject = pushblock.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, pushblock.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(pushblock.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3, pushblock.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        var rCol = pushblock.GetComponentInChildren<RectCollider>();
        Services.AudioManager.PlayOneShot(_enemiesLandSounds, pushblock.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);

        var collisions = new List<RectCollider>();
        if (skipShoot || !CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false, collisions))
        {
            pushBlocks.Remove(pushblock);

            if (!skipShoot)
            {
                var particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2.0f);
            }

            GameObject.Destroy(pushblock.gameObject);
        }
        else
        {
            GameObject.Destroy(shadowObject);
            pushblock.BossActivate();
            pushblock.EnterTransitionBegin();
            pushblock.EnterTransitionEnd();
        }
    }

    /// <summary>
    /// Coroutine that provides logic for launching a custom block as a 'Fish Barrier' to bar player movement.
    /// </summary>
    /// <param name="context">Reference Context class for storing shot object.</param>
    /// <param name="tile">Point variable for informing land placement.</param>
    /// <returns></returns>
    private IEnumerator ShootBlock(GeneralShooterContext context, Point tile)
    {
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        Point landingTile = tile;

        var block = GameObject.Instantiate(_blockPrefab);
        block.CreateVisuals(landingTile, Services.World.ActiveRoom);
        blocks.Add(block);
        context.ShotObject = block;

        var spriteObject = block.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, block.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(block.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3, block.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        context.ShotObject = null;

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, block.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);

        var rCol = block.GetComponentInChildren<RectCollider>();
        // MovingEnemy and Solid are added to the block's mask for the landing test only, so a
        // barrier block that would land on an enemy or solid is discarded. The original mask is
        // restored when the block stays.
        var oldTags = rCol.CollidesWithTags;
        rCol.CollidesWithTags |= CollisionTags.MovingEnemy | CollisionTags.Solid;

        var collisions = new List<RectCollider>();
        if (skipShoot || !CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false, collisions))
        {
            blocks.Remove(block);

            if (!skipShoot)
            {
                var particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                particleSystem.transform.position = rCol.UnityCenter;
                GameObject.Destroy(particleSystem.gameObject, 2.0f);
            }

            GameObject.Destroy(block.gameObject);
        }
        else
        {
            rCol.CollidesWithTags = oldTags;
            GameObject.Destroy(shadowObject);
            block.EnterTransitionBegin();
            block.EnterTransitionEnd();
        }
    }

    /// <summary>
    /// Coroutine that provides logic for launching magmaballs from Itan onto the field.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShootMagmaball()
    {
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        // The ball starts at the boss and is tracked in magmaBalls. No shooter tracks this
        // coroutine, so only skipShoot cuts its waits short.
        var magmaBall = GameObject.Instantiate(_magmaBallPrefab);
        magmaBalls.Add(magmaBall);
        magmaBall.transform.position = this.transform.position;
        magmaBall.SpawnedByBoss = true;

        // Waits for the Shoot animation to end before returning to Idle.
        while (!sprite.IsDone)
        {
            if (skipShoot)
                break;

            yield return null;
        }

        sprite.Play("Idle");
    }


    /// <summary>
    /// Coroutine that manages warping the Newstair piece into the middle of the room for use.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShootStairs()
    {    
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        // The stairs come from the static Stairs property and land on the fixed tile (75, 46).
        var landingTile = new Point(75, 46);
        Stairs.Sprite.GameObject.SetActiveRecursively(true);

        var spriteObject = Stairs.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, Stairs.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);
        // Overrides the start so the stairs drop straight down from 10 units above the landing
        // spot, rather than flying from the boss.
        pos.startPosition = pos.finalPosition + new Vector3(0, 10, 0);
        
        StartAnimateShootingObject(Stairs.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3.0f, Stairs.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, Stairs.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);

        // There is no landing check; the stairs are activated whatever is below them.
        GameObject.Destroy(shadowObject);
        Stairs.Activate();
    }

    /// <summary>
    /// Coroutine that manages warping the Chest piece into the middle of the room for use.
    /// </summary>
    /// <returns></returns>
    private IEnumerator ShootChest()
    {
        Services.AudioManager.PlayOneShot(_shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
        sprite.Play("Shoot");
        for (int i = 0; i < 12; ++i)
        {
            if (!skipShoot)
                yield return null;
        }

        // The chest flies from the boss to the fixed tile (77, 46).
        var landingTile = new Point(77, 46);
        Chest.Sprite.GameObject.SetActiveRecursively(true);

        var spriteObject = Chest.GetComponentInChildren<PackedSprite>().gameObject;
        var shadowObject = MakeShadowObject(_shadowPrefab, Chest.gameObject.transform);

        var pos = MakePositionVariables(landingTile, this.transform.position, spriteObject, shadowObject);

        StartAnimateShootingObject(Chest.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
        yield return AnimateShootingObject(this, 3, Chest.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

        GameObject.Destroy(shadowObject);

        try
        {
            // Resolves any pending teleport target before the overlap check; a failure is logged
            // and the drop continues.
            if (Services.Player.ActiveTeleportTarget != null)
                Services.Player.ActiveTeleportTarget.Resolve();
        }
        catch (Exception e)
        {
            Debug.LogWarning("Error resolving teleport target: " + e.Message);
        }

        Services.AudioManager.PlayOneShot(_enemiesLandSounds, Chest.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);
        
        // For the overlap test the chest collides only with the player. If the player stands
        // there, they are bumped with zero damage and knockback (3, 0), and ten frames pass before
        // the mask is restored and the chest activated.
        var rCol = Chest.Collider;
        var oldTags = rCol.CollidesWithTags;
        rCol.CollidesWithTags = CollisionTags.Player;
        if (!CollisionManager.CanColliderBeHere(rCol, new Vector2(pos.finalPosition.x, -pos.finalPosition.y), false))
        {
            Services.Player.Character.TakeDamage(0, new Vector2(3, 0), DamageType.Bump);
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
            yield return null;
        }
        rCol.CollidesWithTags = oldTags;

        Chest.Activate();
    }

    #endregion Shooting

    #region Behaviours

    /// <summary>
    /// Coroutine for showing Itan's speech bubble.
    /// </summary>
    /// <param name="lastMessage">Is this the last message update?</param>
    /// <returns></returns>
    private IEnumerator ShowSpeechbubble(bool lastMessage = false)
    {
        // Range's exclusive upper bound lets any of the 12 keys be picked; the last message uses a
        // key outside the array.
        if (!lastMessage)
        {
            CreateBubble(tauntTexts[UnityEngine.Random.Range(0, tauntTexts.Length)]);
        }
        else
        {
            CreateBubble("ItanTaunt_12");
        }
        // The bubble stays for five seconds, unless another CreateBubble replaces it sooner.
        yield return Utility.Coroutines.WaitForTime(5f);
        RemoveBubble();
    }

    /// <summary>
    /// Moves Itan towards a target position.
    /// </summary>
    /// <param name="trans">Itan's transform component.</param>
    /// <param name="target">Destination Vector2 coordinates.</param>
    /// <param name="speed">Speed to move at.</param>
    /// <returns>Whether Itan has reached his destination.</returns>
    static bool MoveTowards(Transform trans, Vector2 target, float speed)
    {
        // Moves by speed times Elapsed toward target and snaps once the remaining distance is no
        // more than one step. At speed 2 and Elapsed 0.1 the step is 0.2, so from 0.15 away it
        // lands exactly. Already at the target, direction and step are zero and it returns true at
        // once.
        var toTarget = target - (Vector2)trans.position;
        var direction = toTarget.normalized;
        var step = direction * speed * Core.Constants.Elapsed;
        if (toTarget.sqrMagnitude <= step.sqrMagnitude)
        {
            // Assigning the Vector2 target sets z to 0, while the stepping branch leaves z
            // unchanged.
            trans.position = target;
            return true;
        }
        trans.position += (Vector3)step;
        return false;
    }

    /// <summary>
    /// Coroutine with the behaviour for the Fire phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator FirePhase()
    {
        // Without the fire sword the phase is skipped: phase advances and the next phase's health
        // is set before returning.
        if (!Services.Player.FireSword.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            yield break;
        }
        
        sprite.Play("Idle");

        var cooldown = 0.0f;
        while (true)
        {
            Point targetTile;
            // Random target in columns 71–81 and rows 44–48; the feet position is flipped on y
            // into world space.
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);

            var position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                // The cooldown only counts down while the boss moves, so after a wave the next one
                // fires on the first arrival following six seconds of travel. Any movement before
                // the first arrival makes that arrival fire at once.
                cooldown -= Constants.Elapsed;

                if (phaseEnd)
                    goto cleanup;

                yield return null;
            }

            if (cooldown < 0)
            {
                ClearAllNullListItems();

                cooldown = 6.0f;
                tempIgnoreTiles.Clear();
                // Bombs per wave are the smaller of 2 and the room left under FireMaxBombs: with a
                // cap of 3 and 2 bombs out, one is shot, and none once the cap is reached.
                for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.FireMaxBombs - bombs.Count); ++i)
                {
                    var context = bombShooter.MakeContext();
                    // Each bomb gets its own context, so Clear can find the object that shot is
                    // carrying.
                    bombShooter.Shoot(ShootBomb(context), context);
                }

                if (fishbuns.Count < Constants.MechaItan.FireIceMaxPancakes)
                    fishbunShooter.Shoot(null);
            }
            
            if (phaseEnd)
                break;

            yield return null;
        }

        // Shared teardown: set skipShoot, cancel the shooters, wait two frames, remove what this
        // phase left behind, then reset both flags for the next phase.
        cleanup:

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        ClearBombs(bombs);
        KillEnemies(pancakes);
        KillEnemies(fishbuns);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Helper function to create a new GeneralShooterContext & then shoot a FireBasin.
    /// </summary>
    /// <param name="target">Point variable to pas to ShootFireBasin()</param>
    private void ShootFireBasin(Point target)
    {
        // Each call gets a fresh context, since GeneralShooter keeps one per shot.
        var context = fireBasinShooter.MakeContext();
        fireBasinShooter.Shoot(ShootFirebasin(context, target), context);
    }

    /// <summary>
    /// Coroutine with the behaviour for the Portal phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator PortalPhase()
    {
        // Skipped without the teleport wand, in the same way as FirePhase.
        if (!Services.Player.TeleportWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            yield break;
        }
        
        // One frame passes before health is reset from the table and the fixed opening set is
        // shot: a basin at (76, 46) and old men on four tiles around it.
        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        ShootFireBasin(new Point(76, 46));
        oldManShooter.Shoot(new Point(73, 46));
        oldManShooter.Shoot(new Point(79, 46));
        oldManShooter.Shoot(new Point(73, 42));
        oldManShooter.Shoot(new Point(79, 42));

        // The half-second wait comes before the first alive check. An empty oldmen list counts as
        // none alive, and old men are only added to it after their 12-frame wind-up.
        yield return Utility.Coroutines.WaitForTime(0.5f);
        sprite.Play("Idle");

        var cooldown = 0.0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);

            var position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                // The loop stops at the first living old man, so numAlive is 0 or 1. When none is
                // alive, the phase advances on its own and cleanup follows.
                int numAlive = 0;
                foreach (var e in oldmen)
                {
                    if (e.IsAlive)
                    {
                        ++numAlive;
                        break;
                    }
                }

                if (numAlive == 0)
                {
                    Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
                    phaseEnd = true;
                }

                cooldown -= Constants.Elapsed;

                if (phaseEnd)
                    goto cleanup;

                yield return null;
            }

            if (cooldown < 0)
            {
                cooldown = 6.0f;
                ClearAllNullListItems();

                // At most one titan per wave, and only while fewer than PortalMaxTitans are out.
                if (titans.Count < Constants.MechaItan.PortalMaxTitans)
                    titanShooter.Shoot(null);
            }

            yield return null;
        }

        // The taunt choice looks ahead: with the ice wand, IcePhase will run next, so a normal
        // taunt shows; otherwise the last message shows.
        cleanup:

        if (Services.Player.IceWand.IsUnlocked)
        {
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
        }
        else
        {
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));
        }
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(titans);
        ClearFireBasins(fireBasins);
        // Old men are only dropped from the list here, not destroyed.
        oldmen.Clear();
        
        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Coroutine with the behaviour for the Ice phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator IcePhase()
    {
        // Without the ice wand only phase is advanced, with no change to health.
        if (!Services.Player.IceWand.IsUnlocked)
        {
            phase = phase + 1;
            yield break;
        }
        
        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        sprite.Play("Idle");

        Point targetTile;
        // First climbs to tile (76, 41) at IntroMoveSpeed, then paces back and forth along that
        // row.
        targetTile.X = 76;
        targetTile.Y = 41;
        var position = targetTile.ToWorldFeetPosition();
        position.y = -position.y;
        while (true)
        {
            if (MoveTowards(this.transform, position, Constants.MechaItan.IntroMoveSpeed))
                break;

            yield return null;
        }

        var cooldown = 0.0f;
        var right = false;

        while (true)
        {
            // Alternates between columns 72 and 80 on row 41, starting at 72.
            targetTile.X = 72 + (right ? 8 : 0);
            right = !right;
            targetTile.Y = 41;

            position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;
                // Unlike FirePhase, waves fire while moving, whenever the six-second cooldown runs
                // out.
                if (cooldown < 0)
                {
                    cooldown = 6.0f;
                    ClearAllNullListItems();
                    tempIgnoreTiles.Clear();
                    // Two passes, each adding a fishbun and a lit, centred bomb if under their
                    // caps. The lists only gain the new objects after the 12-frame wind-up, so
                    // both passes see the same counts and can both fire.
                    for (int i = 0; i < 2; ++i)
                    {
                        if (fishbuns.Count < Constants.MechaItan.IceMaxFishbuns)
                            fishbunShooter.Shoot(null);
                        if (bombs.Count < Constants.MechaItan.IceMaxBombs)
                            ShootBomb(lit: true, keepInCenter: true);
                    }
                }

                cooldown -= Constants.Elapsed;

                if (phaseEnd)
                    goto cleanup;

                yield return null;
            }


            yield return null;
        }

        cleanup:

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(fishbuns);
        ClearBombs(bombs);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Helper function to create a new GeneralShooterContext & then shoot a Bomb.
    /// </summary>
    /// <param name="lit">Should the bomb be lit right away?</param>
    /// <param name="toprow">Is the bomb regulated only the the top-row of the room?</param>
    /// <param name="tile">Point variable for informing land placement.</param>
    /// <param name="keepInCenter">Is there a test to make sure the bomb doesn't hit another bomb?</param>
    private void ShootBomb(bool lit = false, bool toprow = false, Point? tile = null, bool keepInCenter = false)
    {
        // Overload that wraps the coroutine version with a fresh context, so phases can fire a
        // bomb in one call.
        var context = bombShooter.MakeContext();
        bombShooter.Shoot(ShootBomb(context, lit, toprow, tile, keepInCenter), context);
    }

    /// <summary>
    /// Coroutine with the behaviour for the Fire & Portal combination phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator FireAndPortalPhase()
    {
        // Needs both the fire sword and the teleport wand; otherwise it is skipped like the single
        // phases.
        if (!Services.Player.FireSword.IsUnlocked || !Services.Player.TeleportWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            yield break;
        }
        
        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];

        sprite.Play("Idle");

        var cooldown = 0.0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);

            var position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                cooldown -= Constants.Elapsed;

                if (phaseEnd)
                    goto cleanup;

                yield return null;
            }

            if (cooldown < 0)
            {
                cooldown = 6.0f;
                tempIgnoreTiles.Clear();
                
                ClearAllNullListItems();

                // One fishbun per wave, capped by FirePortalMaxPetalslugs.
                if (fishbuns.Count < Constants.MechaItan.FirePortalMaxPetalslugs)
                    fishbunShooter.Shoot(null);
                // Up to two top-row, centred bombs per wave, within FirePortalMaxBombs.
                for (int i = 0;
                    i < Mathf.Min(2, Constants.MechaItan.FirePortalMaxBombs - bombs.Count);
                    ++i)
                    ShootBomb(toprow: true, keepInCenter: true);
            }


            if (phaseEnd)
                break;

            yield return null;
        }

        cleanup:

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        ClearBombs(bombs);
        KillEnemies(petalSlugs);
        KillEnemies(fishbuns);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Coroutine with the behaviour for the Fire & Ice combination phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator FireAndIcePhase()
    {
        if (!Services.Player.FireSword.IsUnlocked || !Services.Player.IceWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            yield break;
        }

        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        sprite.Play("Idle");

        Point targetTile;
        targetTile.X = 76;
        targetTile.Y = 41;
        var position = targetTile.ToWorldFeetPosition();
        position.y = -position.y;
        while (true)
        {
            if (MoveTowards(this.transform, position, Constants.MechaItan.IntroMoveSpeed))
                break;

            yield return null;
        }
        // Closes any taunt left over from the previous phase once the boss reaches its post.
        RemoveBubble();

        // Offsets of the eight tiles around a centre tile; push blocks shot at these box in the
        // bomb shot at the centre.
        var blockOffsets = new Point[]
        {
            new Point(-1, -1), new Point(0, -1), new Point(1, -1),
            new Point(-1, 0), new Point(1, 0),
            new Point(-1, 1), new Point(0, 1), new Point(1, 1)
        };

        var cooldown = 0.0f;
        var right = false;
        // state alternates the waves: 0 fires the boxed-in bomb, and 1 fires fishbuns and wraps
        // back to 0.
        var state = 0;
        while (true)
        {
            targetTile.X = 72 + (right ? 8 : 0);
            right = !right;
            targetTile.Y = 41;

            position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;
                if (cooldown < 0)
                {
                    cooldown = 6.0f;
                    // state++ switches on the old value. With state 0, case 0 runs and state
                    // becomes 1. With 1, the default runs, state becomes 2 and is reset to 0.
                    switch (state++)
                    {
                        case 0:
                        {
                            Point t;
                            // Centre tile in columns 71–81 and rows 45–48, so the ring of push
                            // blocks spans columns 70–82 and rows 44–49.
                            t.X = 71 + UnityEngine.Random.Range(0, 11);
                            t.Y = 45 + UnityEngine.Random.Range(0, 4);
                            tempIgnoreTiles.Clear();
                            ClearAllNullListItems();

                            if (bombs.Count < Constants.MechaItan.FireIceMaxBombs)
                            {
                                // The bomb and its ring are only shot while under FireIceMaxBombs;
                                // the push blocks have no separate cap.
                                ShootBomb(toprow: false, tile: t);

                                foreach (var offset in blockOffsets)
                                {
                                    var context = pushBlockShooter.MakeContext();
                                    pushBlockShooter.Shoot(ShootPushblock(context, t + offset), context);
                                }
                            }
                            
                            break;
                        }
                        default:
                        {
                            tempIgnoreTiles.Clear();
                            ClearAllNullListItems();
                            for (int i = 0; i < Mathf.Min(2, Constants.MechaItan.FireIceMaxPancakes - fishbuns.Count); ++i)
                            {
                                fishbunShooter.Shoot(null);
                            }
                            if (state == 2)
                                state = 0;
                            break;
                        }
                    }
                }
                cooldown -= Constants.Elapsed;

                if (phaseEnd)
                    goto cleanup;

                yield return null;
            }


            yield return null;
        }

        cleanup:

        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;

        KillEnemies(pancakes);
        KillEnemies(fishbuns);
        ClearBombs(bombs);
        ClearPushBlocks(pushBlocks);

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Coroutine with the behaviour for the Portal & Ice combination phase.
    /// </summary>
    /// <returns></returns>
    private IEnumerator PortalAndIcePhase()
    {
        if (!Services.Player.TeleportWand.IsUnlocked || !Services.Player.IceWand.IsUnlocked)
        {
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            yield break;
        }

        yield return null;
        Character.Health = Constants.MechaItan.PhaseHealths[(int)phase];
        // Same opening as PortalPhase with the old men spread further out; the phase ends when all
        // of them are dead.
        ShootFireBasin(new Point(76, 46));
        oldManShooter.Shoot(new Point(70, 49));
        oldManShooter.Shoot(new Point(82, 49));
        oldManShooter.Shoot(new Point(70, 41));
        oldManShooter.Shoot(new Point(82, 41));

        yield return Utility.Coroutines.WaitForTime(0.5f);
        sprite.Play("Idle");

        var cooldown = 0.0f;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);

            var position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                int numAlive = 0;
                foreach (var e in oldmen)
                {
                    if (e.IsAlive)
                    {
                        ++numAlive;
                        break;
                    }
                }

                // Unlike PortalPhase, cleanup is entered directly here rather than on the next
                // check.
                if (numAlive == 0)
                {
                    Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
                    phaseEnd = true;
                    goto cleanup;
                }

                if (cooldown < 0)
                {
                    // Waves come every ten seconds, each with up to two fishbuns under
                    // PortalIceMaxPetalslugs.
                    cooldown = 10.0f;
                    tempIgnoreTiles.Clear();
                    ClearAllNullListItems();
                    for (int i = 0;
                        i < Mathf.Min(2, Constants.MechaItan.PortalIceMaxPetalslugs - fishbuns.Count);
                        ++i)
                        fishbunShooter.Shoot(null);
                }

                cooldown -= Constants.Elapsed;

                yield return null;
            }

            yield return null;
        }

        // With all three items the last message shows, because FirePortalIcePhase runs next; with
        // only the fire sword a normal taunt shows; otherwise none does.
        cleanup:

        if (Services.Player.FireSword.IsUnlocked && Services.Player.IceWand.IsUnlocked &&
            Services.Player.TeleportWand.IsUnlocked)
        {
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));
        }
        else if (Services.Player.FireSword.IsUnlocked)
        {
            Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
        }
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;
        KillEnemies(petalSlugs);
        KillEnemies(fishbuns);
        ClearFireBasins(fireBasins);
        oldmen.Clear();

        phaseEnd = false;
        skipShoot = false;
    }

    /// <summary>
    /// Coroutine with the behaviour for the Fire, Portal, & Ice combo phase
    /// </summary>
    /// <returns></returns>
    private IEnumerator FirePortalIcePhase()
    {
        // Without all three items there is no final phase: End kills the boss at once.
        if (!Services.Player.TeleportWand.IsUnlocked || !Services.Player.IceWand.IsUnlocked ||
            !Services.Player.FireSword.IsUnlocked)
        {
            End();
            yield break;
        }

        // The barrier tiles become permanent ignore tiles, so random enemy landings never target
        // them, and a block is shot onto each one.
        ignoreTiles = new List<Point>()
        {
            new Point(74, 49), new Point(75, 48), new Point(75, 44), new Point(72, 46), new Point(78, 45),
            new Point(80, 46), new Point(76, 47), new Point(71, 48), new Point(78, 49)
        };
        foreach (var t in ignoreTiles)
        {
            var context = blockShooter.MakeContext();
            blockShooter.Shoot(ShootBlock(context, t), context);
        }
        
        yield return Utility.Coroutines.WaitForTime(0.5f);

        sprite.Play("Idle");

        var cooldown = 0.0f;
        var numWaves = 0;
        while (true)
        {
            Point targetTile;
            targetTile.X = 71 + UnityEngine.Random.Range(0, 11);
            targetTile.Y = 44 + UnityEngine.Random.Range(0, 5);

            var position = targetTile.ToWorldFeetPosition();
            position.y = -position.y;
            while (true)
            {
                if (MoveTowards(this.transform, position, Constants.MechaItan.MoveSpeed))
                    break;

                if (cooldown < 0)
                {
                    // A wave of one enemy of each of five kinds goes out when at most five enemies
                    // remain and fewer than five waves have been sent, followed by an eight-second
                    // cooldown. Otherwise a magma ball is shot every four seconds.
                    if (activeEnemies <= 5 && numWaves < 5)
                    {
                        cooldown = 8.0f;
                        tempIgnoreTiles.Clear();
                        fishbunShooter.Shoot(null);
                        titanShooter.Shoot(null);
                        petalslugShooter.Shoot(null);
                        pancakeShooter.Shoot(null);
                        oldManShooter.Shoot(null);

                        numWaves++;
                    }
                    else
                    {
                        cooldown = 4.0f;
                        Services.CoroutineManager.StartCoroutine(ShootMagmaball());
                    }
                }

                cooldown -= Constants.Elapsed;

                yield return null;
            }

            // Checked only on arrival at a target: after the fifth wave, the fight ends once no
            // live enemies remain in the lists.
            ClearAllNullListItems();
            if (numWaves == 5 && activeEnemies == 0)
            {
                phaseEnd = true;
                break;
            }

            yield return null;
        }

        // This cleanup ends with End rather than returning to Behavior.
        ClearMagmaBalls(magmaBalls);
        skipShoot = true;
        ClearAllShooters();
        yield return null;
        yield return null;

        phaseEnd = false;
        skipShoot = false;

        End();
    }

    /// <summary>
    /// Provides the very last stage of Itan before he dies.
    /// </summary>
    private void End()
    {
        // Stops the behaviour loop, then deals 99 damage. With actuallyDead set, any resulting
        // OnDeath call runs the base death.
        behaviorCoroutine.Stop();
        behaviorCoroutine = null;

        actuallyDead = true;
        Character.TakeDamage(99, Vector2.zero, DamageType.Bump);
    }

    #endregion Behaviours

    #endregion Phases

    /// <summary>
    /// Handles some logic for Itan.
    /// </summary>
    public override void Tick()
    {
        base.Tick();
    }

    /// <summary>
    /// Callback for when late updates happen in Itan.
    /// </summary>
    private void LateUpdate()
    {
        // Runs only after spawning completes. While animation index 0 is current, the moving sound
        // plays each time the Idle animation returns to frame 0 from another frame, which is once
        // per loop.
        if (!isSpawned)
            return;

        if (sprite != null && sprite.PackedSprite.CurAnimIndex == 0)
        {
            if (prevFrame != 0 && sprite.GetAnimation("Idle").CurrentFrame == 0)
            {
                Services.AudioManager.PlayOneShot(_movingSounds, this.transform.position, AudioManager.AudioLayer.World, 0f, null, 0);
            }
            prevFrame = sprite.GetAnimation("Idle").CurrentFrame;
        }
    }

    /// <summary>
    /// Callback for when Itan is going through body-related collisions.
    /// </summary>
    /// <param name="self">RectCollider component of Itan.</param>
    /// <param name="other">RectCollider component of the other game item.</param>
    protected override void OnBodyCollision(RectCollider self, RectCollider other)
    {
        // Bombs hurt the boss only in the four phases that shoot them (Fire, Ice, FirePortal and
        // FireIce), and only through the hurt box, one point per contact.
        if ((phase == Phases.Fire || phase == Phases.Ice || phase == Phases.FirePortal || phase == Phases.FireIce) &&
            self == _hurtBox && other.transform.parent.GetComponent<Bomb>() != null)
            Character.TakeDamage(1, Vector2.zero, DamageType.Explosion);
    }

    /// <summary>
    /// Callback for when Itan collides with something in attack mode.
    /// </summary>
    /// <param name="self">RectCollider component of Itan's attack</param>
    /// <param name="other">RectCollider component of the other game item.</param>
    private void AttackCollision(RectCollider self, RectCollider other)
    {
        if (self == _damageBox && (other.CollisionTags & CollisionTags.Player) != 0)
        {
            // Knockback points from the damage box's centre toward the player's, scaled by
            // KnockBackForce.
            var knockbackForce = (other.Center - self.Center).normalized * Constants.MechaItan.KnockBackForce;
            Services.Player.Character.TakeDamage(Constants.MechaItan.Damage, knockbackForce, DamageType.Bump);
        }
    }

    /// <summary>
    /// A specific coroutine to bob Itan up & down.
    /// </summary>
    /// <returns></returns>
    private IEnumerator Bobbing()
    {
        // counter grows by 2 per unit of Elapsed time and wraps at 2π, so the sprite swings ±0.1
        // around its starting y with a period of π, about 3.14 time units.
        var counter = 0.0f;
        var startY = sprite.Transform.localPosition.y;
        while (true)
        {
            counter += Constants.Elapsed * 2;
            if (counter > Mathf.PI * 2)
                counter -= (Mathf.PI * 2);
            var localPosition = sprite.Transform.localPosition;
            var sin = Mathf.Sin(counter) * 0.1f;
            localPosition.y = startY + sin;
            sprite.Transform.localPosition = localPosition;

            yield return null;
        }
    }

    /// <summary>
    /// Offsets the sprite object in a certain direction.
    /// </summary>
    /// <param name="direction">Direction to offset to.</param>
    private void OffsetChildren(Direction direction)
    {
        // East shifts the sprite to x 0.6 and the other three directions to 0.5, keeping y.
        // Assigning a Vector2 also sets the local z to 0.
        switch (direction)
        {
            case Direction.East:
                sprite.Transform.localPosition = new Vector2(0.6f, sprite.Transform.localPosition.y);
                break;
            case Direction.West:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            case Direction.North:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            case Direction.South:
                sprite.Transform.localPosition = new Vector2(0.5f, sprite.Transform.localPosition.y);
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Runs the callback for when Itan meets his actual, final death.
    /// </summary>
    protected override void OnDeath()
    {
        // There are two paths. With actuallyDead set, the real death runs through the base class.
        // Otherwise, losing a phase's health starts a taunt, advances phase, refills health from
        // PhaseHealths and raises phaseEnd so the running phase cleans up. A death while phaseEnd
        // is still set does nothing.
        if (actuallyDead)
        {
            base.OnDeath();
            Character.ShadowSprite.Visible = true;
        }
        else if (!phaseEnd)
        {
            // The taunt looks ahead to the next phase. After FirePortal it shows only with the ice
            // wand, since FireIce is next; after FireIce only with the teleport wand. After Ice
            // the last message shows if the teleport wand or the fire sword check fails.
            switch (phase.Value)
            {
                case Phases.FirePortal:
                    if (Services.Player.IceWand.IsUnlocked)
                    {
                        Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                    }
                    break;
                case Phases.FireIce:
                    if (Services.Player.TeleportWand.IsUnlocked)
                    {
                        Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                    }
                    break;
                case Phases.Ice:
                    if (!Services.Player.TeleportWand.IsUnlocked || !(bool)Services.Player.FireSword)
                    {
                        Services.CoroutineManager.StartCoroutine(ShowSpeechbubble(true));
                    }
                    break;
                default:
                    Services.CoroutineManager.StartCoroutine(ShowSpeechbubble());
                    break;
            }
            Character.Health = Constants.MechaItan.PhaseHealths[(int)(phase = phase + 1)];
            phaseEnd = true;
        }
    }


    /// <summary>
    /// Runs the actual callback for when Itan dies.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        // The boss is cleared and the boss music ended first; if the player is dying at the same
        // moment, nothing else runs.
        CurrentBoss = null;
        Services.AudioManager.MusicPlayer.BossDied("FINALBOSS");
        if (Services.Player.IsDying)
        {
            Debug.Log("Player is dying. Aborting boss death");
            yield break;
        }

        // Holds the first Talk frame during the camera's death cutscene. deathAnimationRunning is
        // reset so the loop below waits for OnDeathCameraMovementDone.
        sprite.PlaySingleFrame("Talk", 0);

        deathAnimationRunning = false;
        Services.Player.BossDied = true;

        Services.WorldCamera.BossDeathCutscene(this);
        while (!deathAnimationRunning)
            yield return null;

        // Cutscene 21 uses variant a without all three items, b with them, and c with them plus
        // CompletedMaster set.
        if (Services.Player.FireSword.IsUnlocked && Services.Player.IceWand.IsUnlocked &&
            Services.Player.TeleportWand.IsUnlocked)
        {
            if (Profile.ActiveProfile.CompletedMaster.Value)
            {
                Services.CutsceneManager.Trigger(21, CameraPosition, "c");
            }
            else
            {
                Services.CutsceneManager.Trigger(21, CameraPosition, "b");
            }
        }
        else
        {
            Services.CutsceneManager.Trigger(21, CameraPosition, "a");
        }
        
        yield return null;
        

        // Cleared so the chest flight animates frame by frame instead of finishing at once.
        skipShoot = false;
        yield return ShootChest();
        // Resets the shared phase so a new fight starts at Fire.
        phase = null;

        Character.ShadowSprite.Visible = false;
        var counter = 0.0f;

        // Fades out and rises over 2.5 s: alpha is 1 − f while the sprite moves up 5 and −5 on z.
        // At 1.25 s, alpha is 0.5 and the sprite has risen 2.5.
        const float time = 2.5f;
        var sprStartPos = sprite.GameObject.transform.localPosition;
        var sprEndPos = sprStartPos + new Vector3(0, 5f, -5);

        while (counter < time)
        {
            counter += Constants.Elapsed;
            var f = counter / time;
            sprite.Alpha = 1 - f;
            sprite.GameObject.transform.localPosition = Vector3.Lerp(sprStartPos, sprEndPos, f);
            yield return null;
        }
        sprite.Alpha = 0;

        deathAnimationRunning = false;

        // OnDied runs first; the stairs drop only after the player has opened the money chest,
        // plus 0.1 s.
        OnDied();
        while (!Services.Player.HasOpenedMoneyChestRecently)
        {
            yield return null;
        }

        yield return Utility.Coroutines.WaitForTime(0.1f);

        yield return ShootStairs();
    }

    /// <summary>
    /// Finishes the entry transition unless the boss has already been defeated.
    /// </summary>
    public override void EnterTransitionEnd()
    {
        // For an already-defeated boss the base entry is skipped, and notSpawned records that for
        // PreExitBegin.
        if (!Services.ProfileManager.ActiveProfile.DefeatedCastleBoss.Value)
        {
            notSpawned = false;
            base.EnterTransitionEnd();
        }
        else
        {
            notSpawned = true;
        }
    }

    /// <summary>
    /// Begins the exit only if Itan was spawned.
    /// </summary>
    public override void PreExitBegin()
    {
        if (!notSpawned)
            base.PreExitBegin();
    }

    /// <summary>
    /// Restores room restarting and cancels any boss cutscenes.
    /// </summary>
    public override void ExitTransitionBegin()
    {
        // Undoes the IgnoreRestartRoom setting made in OnSpawn and cancels any boss camera
        // cutscenes.
        Services.Player.IgnoreRestartRoom = false;
        Services.WorldCamera.CancelAllBossCutscenes();
    }

    #region SpeechBubbles

    /// <summary>
    /// Created in CreateVisuals and null for a defeated boss, a case RemoveBubble allows for.
    /// </summary>
    private SpeechBubble speechBubble;

    #endregion SpeechBubbles

    #region Enemy Shooters

    private EnemyShooter<Pancake> pancakeShooter;
    private EnemyShooter<Fishbun> fishbunShooter;
    private EnemyShooter<PetalSlug> petalslugShooter;
    private EnemyShooter<Titan> titanShooter;
    private EnemyShooter<OldMan> oldManShooter;

    private GeneralShooter<Bomb> bombShooter;
    private GeneralShooter<FireBasin> fireBasinShooter;
    private GeneralShooter<PushBlock> pushBlockShooter;
    private GeneralShooter<Block> blockShooter;

    /// <summary>
    /// Shared cancel flag. While it is set, wind-ups and flight animations stop yielding, so shots
    /// finish in the same frame, and landings count as failed, so shot objects are destroyed
    /// without particles. Phases set it during cleanup and clear it afterwards.
    /// </summary>
    private bool skipShoot = false;

    /// <summary>
    /// Lobs enemies of one type onto tiles. Each Shoot starts a DoShoot coroutine, which picks a
    /// tile, creates the enemy, flies it in with its own shadow, and on landing either keeps it in
    /// the shared enemy list or discards it. tempList holds the enemies still in the air so Clear
    /// can destroy them.
    /// </summary>
    class EnemyShooter<T> where T : Enemy
    {
        public delegate bool CollisionCheckFunc(RectCollider collider, Point landingTile);
        public delegate void StartAnimateFunc(T obj);
        public delegate SpriteAnimation GetShadowSpriteFunc(T obj);

        /// <summary>
        /// Added to the computed landing position; zero unless set.
        /// </summary>
        public Vector3 PositionAdjust { get; set; }
        /// <summary>
        /// Defaults to the enemy's Character shadow; old men override it.
        /// </summary>
        public GetShadowSpriteFunc GetShadowSprite { get; set; }
        public bool UseFeetPosition { get; set; }
        public CollisionTags AdditionalCollisionTags { get; set; }

        private MechaItan owner;
        private T prefab;
        private AudioSource[] landSounds;
        private List<T> enemyList;
        /// <summary>
        /// Enemies between creation and landing; DoShoot removes each one once its flight ends.
        /// </summary>
        private List<T> tempList = new List<T>();
        private StartAnimateFunc onAnimate;
        private CollisionCheckFunc onCheckCollision;
        /// <summary>
        /// Coroutine handles; Shoot reuses the slots of finished ones.
        /// </summary>
        private List<ICoroutineID> activeShooters = new List<ICoroutineID>();

        public EnemyShooter(MechaItan owner, T prefab, AudioSource[] landSounds, List<T> enemyList,
            StartAnimateFunc onAnimate, CollisionCheckFunc onCheckCollision)
        {
            this.owner = owner;
            this.prefab = prefab;
            this.landSounds = landSounds;
            this.enemyList = enemyList;
            this.onAnimate = onAnimate;
            this.onCheckCollision = onCheckCollision;
            // Default test: the owner's collider, limited to landscape, must fit at the tile.
            if (onCheckCollision == null)
                this.onCheckCollision = DefaultCollisionCheck;
            GetShadowSprite = delegate(T obj)
            {
                return obj.Character.ShadowSprite;
            };
        }

        private bool DefaultCollisionCheck(RectCollider collider, Point landingTile)
        {
            // Borrows the collider's tag mask and restores it on both outcomes.
            var oldTags = collider.CollidesWithTags;
            collider.CollidesWithTags = CollisionTags.Landscape;
            if (CollisionManager.CanColliderBeHere(collider, landingTile))
            {
                collider.CollidesWithTags = oldTags;
                return true;
            }
            collider.CollidesWithTags = oldTags;
            return false;
        }

        private IEnumerator DoShoot(Point? tile)
        {
            Services.AudioManager.PlayOneShot(owner._shootSounds, AudioManager.AudioLayer.World, 0f, "itanshoot", 0.2f);
            owner.sprite.Play("Shoot");
            for (int i = 0; i < 12; ++i)
            {
                if (!owner.skipShoot)
                    yield return null;
            }

            Point landingTile = Point.Zero;
            if (tile == null)
            {
                // Ignored tiles are redrawn without using up a try; after four failed collision
                // checks, the last tile drawn is used regardless.
                for (int tries = 0; tries < 4; tries++)
                {
                    landingTile.X = 70 + UnityEngine.Random.Range(0, 13);
                    landingTile.Y = 44 + UnityEngine.Random.Range(0, 6);

                    if (owner.ShouldBeIgnored(landingTile))
                    {
                        tries--;
                        continue;
                    }

                    // The boss's own collider is tested at the tile, not the enemy's.
                    if (onCheckCollision(owner.Character.Collider, landingTile))
                        break;
                }
            }
            else
            {
                landingTile = tile.Value;
            }

            // Claims the tile for the current wave, including explicit tiles.
            owner.tempIgnoreTiles.Add(landingTile);
            var enemy = GameObject.Instantiate(prefab);
            enemy.SpawnedByBoss = true;
            enemy.CreateVisuals(landingTile, Services.World.ActiveRoom);
            if (onAnimate != null)
                onAnimate(enemy);
            else
                enemy.Sprite.Play("IdleRight");
            // Added to the shared list before the flight, so the phase caps count it.
            enemyList.Add(enemy);
            tempList.Add(enemy);

            var spriteObject = enemy.GetComponentInChildren<PackedSprite>().gameObject;
            var shadowSprite = GetShadowSprite(enemy);
            var shadowObject = shadowSprite.GameObject;
            shadowObject.SetActiveRecursively(true);

            // The shared variables are built first; finalPosition is then recomputed from the feet
            // or plain position plus PositionAdjust, and the shadow ends at its own scale rather
            // than (1,1,0).
            var pos = MechaItan.MakePositionVariables(landingTile, this.owner.transform.position, spriteObject, shadowObject);
            if (UseFeetPosition)
            {
                pos.finalPosition = landingTile.ToWorldFeetPosition();
            }
            else
            {
                pos.finalPosition = landingTile.ToWorldPosition();
            }
            pos.finalPosition.y = -pos.finalPosition.y;
            pos.finalPosition.z = Position2D.GetDepth((Vector2)pos.finalPosition);
            pos.finalPosition += PositionAdjust;
            pos.shadowScaleFinal = shadowSprite.Transform.localScale;

            StartAnimateShootingObject(enemy.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);
            yield return AnimateShootingObject(owner, 3, enemy.gameObject.transform, spriteObject.transform, shadowObject.transform, pos);

            tempList.Remove(enemy);

            Services.AudioManager.PlayOneShot(landSounds, enemy.transform.position, AudioManager.AudioLayer.World, 0f, "enemyland", 0.2f);

            var rCol = enemy.GetComponentInChildren<RectCollider>();
            var oldTags = rCol.CollidesWithTags;
            rCol.CollidesWithTags |= AdditionalCollisionTags;
            // Landing test at the collider's own position with AdditionalCollisionTags added; the
            // old mask is restored only when the enemy stays.
            if (owner.skipShoot || !CollisionManager.CanColliderBeHere(rCol, rCol.Position))
            {
                enemyList.Remove(enemy);

                if (!owner.skipShoot)
                {
                    var particleSystem = Services.ParticleSystemManager.CreateParticleSystem("EnemyDespawn");
                    particleSystem.transform.position = rCol.UnityCenter;
                    GameObject.Destroy(particleSystem.gameObject, 2.0f);
                }

                GameObject.Destroy(enemy.gameObject);
            }
            else
            {
                rCol.CollidesWithTags = oldTags;
                enemy.EnterTransitionBegin();
                enemy.EnterTransitionEnd();
            }
        }

        public void Shoot(Point? tile)
        {
            var coroutineManager = Services.CoroutineManager;
            // Reuses the first finished slot so the list does not grow with every shot; if none is
            // free, it appends.
            for (int i = 0; i < activeShooters.Count; ++i)
            {
                if (!activeShooters[i].Active)
                {
                    activeShooters[i] = coroutineManager.StartCoroutine(DoShoot(tile));
                    return;
                }
            }
            activeShooters.Add(coroutineManager.StartCoroutine(DoShoot(tile)));
        }

        public void Clear()
        {
            // Stops every shot coroutine, then destroys enemies still in flight and removes them
            // from the shared list; landed enemies stay.
            foreach (var shooter in activeShooters)
            {
                shooter.Stop();
            }
            activeShooters.Clear();

            foreach (var e in tempList)
            {
                if (e != null)
                {
                    enemyList.Remove(e);
                    GameObject.Destroy(e.gameObject);
                }
            }
            tempList.Clear();
        }
    }
    #endregion Enemy Shooters

    #region Generic Shooters
    /// <summary>
    /// Shared between a Shoot* coroutine and its Routine. The coroutine stores the object it is
    /// carrying, and Clear destroys whatever is stored there when the coroutine is cut short.
    /// </summary>
    class GeneralShooterContext
    {
        public Component ShotObject { get; set; }
    }

    /// <summary>
    /// Runs caller-built shot coroutines and keeps each one with its context; unlike EnemyShooter
    /// it never reuses entries, and only Clear empties its list.
    /// </summary>
    class GeneralShooter<T> where T : Component
    {
        class Routine
        {
            public ICoroutineID coroutine;
            public GeneralShooterContext context;
            
            public void Destroy(GeneralShooter<T> owner)
            {
                // Only routines still running are stopped; a finished routine's object has already
                // landed or been discarded and is kept.
                if (coroutine.Active)
                {
                    coroutine.Stop();
                    if (context != null)
                    {
                        var obj = context.ShotObject as T;
                        if (obj != null)
                        {
                            // Also removed from the tracked list, so phase caps and the clear
                            // helpers don't see a destroyed object.
                            if (owner.trackList != null)
                                owner.trackList.Remove(obj);
 
                            GameObject.Destroy(obj.gameObject);
                        }
                    }
                }
                context = null;
            }
        }

        private List<T> trackList;
        private List<Routine> activeShooters = new List<Routine>();

        public GeneralShooter(List<T> trackList)
        {
            this.trackList = trackList;
        }

        public GeneralShooterContext MakeContext()
        {
            return new GeneralShooterContext();
        }

        public void Shoot(IEnumerator coroutine, GeneralShooterContext context)
        {
            var routine = new Routine();
            routine.coroutine = Services.CoroutineManager.StartCoroutine(coroutine);
            routine.context = context;
            activeShooters.Add(routine);
        }

        public void Clear()
        {
            foreach (var routine in activeShooters)
            {
                routine.Destroy(this);
            }
            activeShooters.Clear();
        }
    }
    #endregion Generic Shooters

    #region Boss Cutscene Stuff

    /// <summary>
    /// Set true by OnDeathCameraMovementDone; NormalDieEffect resets it and waits on it.
    /// </summary>
    private bool deathAnimationRunning;

    /// <summary>
    /// Gets the camera's position
    /// </summary>
    public Vector2 CameraPosition
    {
        // The boss position offset by a quarter unit on each axis, used as the cutscene anchor.
        get { return Position2D.Position + new Vector2(0.25f, 0.25f); }
    }

    /// <summary>
    /// Checks if the death animation is happening.
    /// </summary>
    public bool DeathAnimationIsRunning
    {
        get { return deathAnimationRunning; }
    }

    /// <summary>
    /// Checks if Itan intro play back has finished.
    /// </summary>
    public bool IntroCutsceneDone { get; private set; }
    
    /// <summary>
    /// Callback - when camera movement has finished.
    /// </summary>
    public void OnDeathCameraMovementDone()
    {
        deathAnimationRunning = true;
    }

    /// <summary>
    /// Callback - when camera has finished arriving.
    /// </summary>
    public void OnDeathCameraArrived()
    {
    }
    #endregion

    #region IBlockableEnemy
    /// <summary>
    /// Itan is able to be sword-deflected.
    /// </summary>
    public bool CanBlock { get { return true; } }

    /// <summary>
    /// Callback for when Itan is blocked.
    /// </summary>
    public void Block()
    {
    }
    #endregion
}
