/*
 * Runs a boss enemy through an intro cutscene, a repeating attack cycle, a burning chase phase
 * after each hit, and a staged death. Spawn fades the boss in and then calls OnSpawn, which starts
 * the Move, Bobbing, Fireball and OrbControl coroutines. Move and Fireball share chargingSound,
 * isFiringMagic and the moveCoroutine handle: Fireball stops Move for its ring volley and then
 * starts a new Move. A surviving hit in OnTakeDamage replaces Move and Fireball with Chase. Freeze
 * removes one sun charge per hit and passes it to Chase through orbDamage, and Chase starts Move
 * and Fireball again once all three charges are gone.
 */
using System;
using System.Collections;
using Coroutines;
using Core;
using Core.Utility;
using UnityEngine;
using World.Interfaces;

public class TheLichousTurnip : Enemy, IBlockableEnemy, IBoss
{
    public override World.ObjectType Type { get { return World.ObjectType.TheLichousTurnip; } }

    #region IBlockableEnemy properties
    public bool CanBlock { get { return true; } }
    #endregion


    #region IBoss properties
    public Vector2 CameraPosition { get { return Position2D.Position; } }
    /// <summary>
    /// Stays false from the start of Spawn until the music has started, and then turns true 1.5
    /// seconds before OnSpawn starts the attack coroutines.
    /// </summary>
    public bool IntroCutsceneDone { get; private set; }
    /// <summary>
    /// Set true by OnDeathCameraArrived; NormalDieEffect waits for it before playing the full death
    /// animation.
    /// </summary>
    public bool DeathAnimationIsRunning { get { return deathAnimationRunning; } }
    #endregion


    #region Editor assigned values
    [SerializeField]
    private TheLichousMagicBall _magicBallPrefab;

    [SerializeField]
    private TheLichousFireBall _fireBallPrefab;

    [SerializeField]
    private UnityEngine.ParticleSystem _leftHandParticles;

    [SerializeField]
    private UnityEngine.ParticleSystem _rightHandParticles;

    [SerializeField]
    private AudioSource[] _stickDeflectSounds;

    [SerializeField]
    private AudioSource[] _swordDeflectSounds;

    [SerializeField]
    private AudioSource _introFlashSound;

    [SerializeField]
    private AudioSource[] _chargingMagicBallSound;

    [SerializeField]
    private AudioSource _diesSound;

    [SerializeField]
    private AudioSource _fadingInSound;

    [SerializeField]
    private AudioSource[] _shootingFireballsSound;

    [SerializeField]
    private AudioSource[] _takesDamageSound;

    [SerializeField]
    private MeshRenderer _glowRenderer;

    [SerializeField]
    private UnityEngine.ParticleSystem[] _orbs;

    [SerializeField]
    private Transform _orbParent;

    [SerializeField]
    private AudioSource[] _burningLoopSounds;

    [SerializeField]
    private AudioSource _extinguishedSound;

    [SerializeField]
    private AudioSource _chargeIntoBlowSound;

    [SerializeField]
    private AudioSource[] _getsHitByIceWhenBurningSounds;

    [SerializeField]
    private AudioSource[] _startsBurningSounds;

    [SerializeField]
    private float _spinSpeed = 2f;
    #endregion


    private SpriteAnimation sprite;
    private Transform blockTransform;

    /// <summary>
    /// Replaced with a new handle whenever Fireball or Chase starts Move again, so only the newest
    /// Move runs.
    /// </summary>
    private ICoroutineID moveCoroutine;
    private ICoroutineID bobbingCoroutine;
    private ICoroutineID fireballsCoroutine;
    private ICoroutineID chaseCoroutine;

    private ICoroutineID orbCoroutine;
    
    private ICoroutineID enragedFireballsCoroutine;

    /// <summary>
    /// True from the moment Move turns to shoot until the attack animation ends; Fireball delays
    /// its volley while this is set.
    /// </summary>
    private bool isFiringMagic;

    /// <summary>
    /// The looping charge sound Move creates each cycle; Move or Fireball destroys it and sets it
    /// to null.
    /// </summary>
    private AudioSource chargingSound;
    
    /// <summary>
    /// The centre of the ellipse Move picks targets in, taken from the position when OnSpawn runs.
    /// </summary>
    private Vector2 spawnPosition;
    /// <summary>
    /// Half-widths of that ellipse: targets fall up to 5 units left or right and up to 3 units up
    /// or down of spawnPosition.
    /// </summary>
    private Vector2 distance;
    private Vector2 target;
    private float movementSpeed /* in tiles per tick*/;
    /// <summary>
    /// How many ticks the current Move trip takes; set again for every new target.
    /// </summary>
    private int numMoveSteps;

    /// <summary>
    /// Burning charges left in the chase phase: Chase sets 3, each accepted Freeze takes one, and
    /// Chase ends when it reaches 0.
    /// </summary>
    private int sunCharges;

    private Direction _direction;
    /// <summary>
    /// Setting this also moves the sprite and hand particles to match the facing, so a direct write
    /// to _direction would leave them in the old layout.
    /// </summary>
    private Direction Direction
    {
        get
        {
            return _direction;
        }
        set
        {
            _direction = value;
            OffsetChildren(_direction);
        }
    }

    /// <summary>
    /// Set by Freeze and cleared by Chase on its next frame; while it is set, further Freeze calls
    /// are ignored.
    /// </summary>
    private bool orbDamage;

    private AudioSource burningLoopSound;

    private bool deathAnimationRunning;

    public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
    {
        base.CreateVisuals(tilePosition, owningRoom);

        // The sprite must exist before Initialize, which plays it, reparents the hand particles
        // under it and hides it.
        sprite = Services.AnimationManager.CreateAnimation("TheLichousTurnip", transform);
        Set(Constants.TheLichousTurnip, sprite.GameObject, false);

        // Cleared again at the start of NormalDieEffect.
        CurrentBoss = this;
    }
    public override void Initialize()
    {
        base.Initialize();

        sprite.Play("Right");
        // Parenting the hand particles to the sprite makes them follow the bobbing and the
        // per-direction sprite offsets.
        _leftHandParticles.transform.parent = sprite.Transform;
        _rightHandParticles.transform.parent = sprite.Transform;

        _leftHandParticles.enableEmission = false;
        _rightHandParticles.enableEmission = false;

        // Starts invisible; Spawn fades the alpha up to 1 over four seconds.
        sprite.Alpha = 0.0f;
    }
    protected override IEnumerator Spawn()
    {
        Services.AudioManager.MusicPlayer.StopAllMusic(false);

        IntroCutsceneDone = false;
        Services.WorldCamera.BossIntroCutscene(this);
        // Intro timeline: 3 s wait, double flash, 1.6 s wait, second double flash with the fade-in
        // sound and hand particles, then the fade-in.
        yield return Core.Utility.Coroutines.WaitForTime(3f, UpdateLayer.Gameplay);
        Services.AudioManager.PlayOneShot(_introFlashSound);

        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Gameplay);
        Services.PostProcessCamera.Overlay.Flash(2, 0.2f);
        yield return Core.Utility.Coroutines.WaitForTime(1.6f, UpdateLayer.Gameplay);

        Services.AudioManager.PlayOneShot(_introFlashSound);

        Services.PostProcessCamera.Overlay.Flash(2, 0.1f);
        yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Gameplay);
        Services.PostProcessCamera.Overlay.Flash(2, 0.3f);
        Services.AudioManager.PlayOneShot(_fadingInSound);
        _leftHandParticles.Play();
        _rightHandParticles.Play();

        sprite.Play((Direction = Direction.Down).ToString());
        float counter = 0f;

        Character.ShadowSprite.Visible = true;
        float startingShadowAlpha = Character.ShadowSprite.Alpha;

        Character.ShadowSprite.Alpha = 0.0f;

        // Alpha rises by counter/4. For example, at counter 2 the sprite alpha is 0.5 and the
        // shadow is half its starting alpha; after the loop both are set exactly, since counter
        // can overshoot 4.
        while (counter < 4f)
        {
            counter += Constants.Elapsed;
            sprite.Alpha = counter / 4f;
            Character.ShadowSprite.Alpha = sprite.Alpha * startingShadowAlpha;
            yield return null;
        }

        Character.ShadowSprite.Alpha = startingShadowAlpha;

        sprite.Alpha = 1.0f;

        yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.Gameplay);

        Services.CutsceneManager.Trigger(Cutscene.BossHere, Character.Collider.Center, string.Empty, 0.0f, true, true);

        yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.Gameplay);

        Services.AudioManager.MusicPlayer.BossSpawn("ICEBOSS");
        yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.Gameplay);

        IntroCutsceneDone = true;

        yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.Gameplay);

        OnSpawn();
        // Cleared after OnSpawn so the base class sees the spawn sequence as finished.
        spawnCoroutine = null;
    }
    public override void Cleanup()
    {
        base.Cleanup();

        sprite.Destroy();
    }

    protected override void OnSpawn()
    {
        base.OnSpawn();

        spawnPosition = transform.position;
        distance = new Vector2(5f, 3f);
        target = Vector2.zero;

        // A per-tick distance, so every movement step in Move and Chase is one tick's worth. For
        // example, if Elapsed were 0.02 this would be 0.03 units per tick.
        movementSpeed = 1.5f * Constants.Elapsed;

        numMoveSteps = 0;

        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());
        fireballsCoroutine = Services.CoroutineManager.StartCoroutine(Fireball());
        orbCoroutine = Services.CoroutineManager.StartCoroutine(OrbControl());

        // Kept set while the fight runs; ExitTransitionBegin sets it back to false.
        Services.Player.IgnoreRestartRoom = true;
    }
    protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
    {
        // The incoming knockForce is replaced with zero, so hits never push the boss.
        base.OnTakeDamage(damage, Vector3.zero, damageType);

        Services.AudioManager.PlayOneShot(_takesDamageSound);

        // Each hit that leaves the boss alive stops the normal attack cycle and starts the burning
        // chase. When health drops to exactly 1, the enraged volley coroutine also starts and
        // keeps running from then on.
        if (Character.Health > 0)
        {
            moveCoroutine.Stop();
            moveCoroutine = null;

            fireballsCoroutine.Stop();
            fireballsCoroutine = null;

            if (Character.Health == 1)
            {
                enragedFireballsCoroutine = Services.CoroutineManager.StartCoroutine(EnragedFireballs());
            }

            chaseCoroutine = Services.CoroutineManager.StartCoroutine(Chase());
        }
    }

    protected override void OnDespawn()
    {
        base.OnDespawn();

        moveCoroutine.Stop();
        moveCoroutine = null;

        bobbingCoroutine.Stop();
        bobbingCoroutine = null;

        fireballsCoroutine.Stop();
        fireballsCoroutine = null;

        orbCoroutine.Stop();
        orbCoroutine = null;

        chaseCoroutine.Stop();
        chaseCoroutine = null;

        enragedFireballsCoroutine.Stop();
        enragedFireballsCoroutine = null;

        _leftHandParticles.enableEmission = false;
        _rightHandParticles.enableEmission = false;
    }
    public override void Stop()
    {
        base.Stop();

        _leftHandParticles.enableEmission = false;
        _rightHandParticles.enableEmission = false;
    }
    public override void Tick()
    {
        base.Tick();
    }

    /// <summary>
    /// Loops forever: charge while gliding to a random tile centre, turn toward the player, throw
    /// one magic ball, then wait 4 seconds. Fireball may stop it at any yield and start a fresh
    /// copy later.
    /// </summary>
    private IEnumerator Move()
    {
        while (true)
        {
            //Before we start to move let's play the particle system of the hands!
            _leftHandParticles.enableEmission = true;
            _rightHandParticles.enableEmission = true;

            chargingSound = Services.AudioManager.Play(_chargingMagicBallSound);
            // The charge sound is parented to the boss and its depth is updated every step, so it
            // follows the boss as it moves.
            chargingSound.transform.parent = transform;
            chargingSound.transform.localPosition = Vector3.zero;

            //Pick a random point within an ellipse around the spawn position
            Vector2 random = UnityEngine.Random.insideUnitCircle;
            random.x *= distance.x;
            random.y *= distance.y;
            //Hit the middle of a tile!!!
            target = spawnPosition + random;
            // Snaps the target to a tile centre. For example, (11.3, -5.1) becomes (11.5, -5.5),
            // because x rounds to 11 and adds 0.5 while y rounds to -5 and subtracts 0.5.
            target.x = Mathf.RoundToInt(target.x) + 0.5f;
            target.y = Mathf.RoundToInt(target.y) - 0.5f;

            Vector2 startPosition = transform.position;
            Vector2 difference = target - (Vector2)transform.position;

            // The y component is negated before looking up a direction; the same flip is used when
            // aiming at the player.
            Direction = Position.GeneralDirectionFromVector(new Vector2(difference.x, -difference.y));

            // A zero-length difference gives Direction.None, which has no animation of its own, so
            // Left is used instead.
            if (Direction == Direction.None)
            {
                Direction = Direction.Left;
            }

            sprite.Play(Direction.ToString());

            // The trip length is split into whole ticks. For example, a 3-unit trip at 0.03 units
            // per tick takes 100 steps, and SmoothStep eases the position from start to target
            // across them.
            numMoveSteps = Mathf.CeilToInt(difference.magnitude / (movementSpeed));
            int moveStep = 0;
            while (moveStep < numMoveSteps)
            {
                moveStep += 1;

                // Each step recomputes the position from the fixed start and target using
                // moveStep/numMoveSteps, so the last step lands exactly on the target.
                transform.position = Misc.SmoothStep(startPosition, target, (float)moveStep / numMoveSteps);
                AudioManager.SetDepth(chargingSound.transform);
                yield return null;
            }

            Vector2 toPlayer = ((Vector2)Services.Player.transform.position - (Vector2)transform.position);

            isFiringMagic = true;
            Direction = Position.GeneralDirectionFromVector(new Vector2(toPlayer.x, toPlayer.y * -1));

            if (Direction == Direction.None)
            {
                Direction = Direction.Left;
            }

            sprite.Play("Attack" + Direction.ToString());
            _leftHandParticles.enableEmission = false;
            _rightHandParticles.enableEmission = false;
            yield return null;
            yield return null;
            yield return null; //Wait 3 frames for the animation to update the sprite

            //Fire magic ball
            Destroy(chargingSound.gameObject);
            chargingSound = null;

            TheLichousMagicBall ball = Instantiate(_magicBallPrefab);
            // Fire takes a position with y negated and raised by 0.25.
            ball.Fire(Direction, new Vector2(transform.position.x, -transform.position.y + 0.25f));

            while (!sprite.IsDone)
            {
                yield return null;
            }
            isFiringMagic = false;
            sprite.Play(Direction.ToString());

            //Wait for 4 seconds
            float counter = 4f;
            while (counter > 0f)
            {
                counter -= Constants.Elapsed;
                yield return null;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Runs after each surviving hit. It lights the three orbs, circles and closes on the player
    /// with growing speed, and reacts to each Freeze hit with a flicker and knockback. It ends when
    /// all sun charges are gone, then restarts Move and Fireball.
    /// </summary>
    private IEnumerator Chase()
    {
        _leftHandParticles.enableEmission = false;
        _rightHandParticles.enableEmission = false;
        // The hurt box stays off until the damage invincibility from the triggering hit has run
        // out.
        _hurtBox.Unregister();

        sunCharges = 3;
        sprite.Play("Fiery");
        _glowRenderer.GetComponent<Renderer>().enabled = true;
        _glowRenderer.GetComponent<Animation>().Play();
        _orbs[0].Play();
        _orbs[1].Play();
        _orbs[2].Play();

        Services.AudioManager.PlayOneShot(_startsBurningSounds);
        burningLoopSound = Services.AudioManager.Play(_burningLoopSounds);
        burningLoopSound.transform.parent = transform;

        while (Character.IsInvincible)
        {
            yield return null;
        }
        _hurtBox.Register();

        // Picks the sign of the z axis in the cross product below, and with it which way the boss
        // circles the player.
        bool dir = true;

        float followIntensity = 0.0f; //We use this to find how much we turn towards the player
        float flickerCooldown = 0.0f; //We use this to flicker just for the correct amount of time
        float speed = movementSpeed; //The speed we are moving towards to player
        float knockBack = 0.0f;
        while (true)
        {
            Vector2 playerPos = Services.Player.transform.position;

            Vector2 toPlayer = playerPos - (Vector2)transform.position;

            // 0.5625 is 0.75 squared, so contact means the player is within 0.75 units. The chase
            // then resets to pure circling at base speed and pauses 1.5 seconds.
            if (toPlayer.sqrMagnitude <= 0.5625f)
            {
                //We have hit the player
                Services.Player.Character.TakeDamage(2, toPlayer.normalized, DamageType.Fire);

                followIntensity = 0.0f;
                speed = movementSpeed;
                knockBack = 0.0f;
                yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.Gameplay);

            }

            Vector2 toPlayerDirection = toPlayer.normalized;


            //We choose a direction to circle around (dir)
            Vector3 crossed = Vector3.Cross(toPlayerDirection, new Vector3(0.0f, 0.0f, dir ? 1.0f : -1.0f)) * _spinSpeed;
            //Then we lerp to find how much we will spin vs attack
            Vector2 actualMovement = Vector3.Lerp(crossed, toPlayerDirection, followIntensity) * speed;

            //If knockback is more than 0 then we lerp to find the knockback.

            transform.position += Vector3.Lerp(actualMovement, toPlayerDirection * -1.0f * Constants.Elapsed * 4f, knockBack);

            // Rises by 0.05 per second, so from 0 the boss reaches a straight approach after 20
            // seconds unless contact or a hit resets it.
            followIntensity += Constants.Elapsed * 0.05f; //We want to slowly turn the creature towards the player
            // Acceleration scales with charges already removed. For example, with 3 charges the
            // factor is 1, and with 1 charge left it is 3.
            speed += movementSpeed * 0.1f * Constants.Elapsed * (4 - sunCharges); //We want to speed up the boss as you remove sun charges

            if (knockBack > 0.0f)
            {
                // Decays 2.5 per second, so a knockback of 1.0 lasts 0.4 seconds.
                knockBack -= Constants.Elapsed * 2.5f;

                if (knockBack < 0.0f)
                {
                    knockBack = 0.0f;
                }
            }

            // When the 0.75-second cooldown after an orb hit runs out, flickering stops and the
            // boss can be damaged again.
            if (flickerCooldown > 0.0f)
            {
                flickerCooldown -= Constants.Elapsed;

                if (flickerCooldown < 0.0f)
                {
                    Character.CancelFlickering(false);
                    _hurtBox.Register();
                }
            }

            yield return null;

            // Checked after the yield, so the frame on which Freeze takes the last charge exits
            // here before orbDamage is handled.
            if (sunCharges == 0)
            {
                break;
            }

            if (orbDamage)
            {
                orbDamage = false;
                Character.StartFlickering(false, 2.0f);
                flickerCooldown = 0.75f;
                knockBack = 1.0f;

                _hurtBox.Unregister();

                // After an orb hit the chase restarts closer and faster. With 2 charges left it
                // starts at 0.1 follow and double speed, and with 1 left at 0.3 follow and triple
                // speed.
                if (sunCharges == 2)
                {
                    followIntensity = 0.1f;
                    speed = movementSpeed * 2.0f;

                }

                else if (sunCharges == 1)
                {
                    followIntensity = 0.3f;
                    speed = movementSpeed * 3.0f;
                }
            }
        }

        // Resets the state Freeze and the hit handling use, so Freeze does nothing once the chase
        // is over.
        orbDamage = false;
        _hurtBox.Register();
        sunCharges = 0;
        _orbs[0].Stop();
        _orbs[1].Stop();
        _orbs[2].Stop();
        burningLoopSound.Stop();
        Destroy(burningLoopSound.gameObject);

        Services.AudioManager.PlayOneShot(_extinguishedSound);

        _glowRenderer.GetComponent<Renderer>().enabled = false;
        sprite.Play((Direction = Direction.Down).ToString());

        yield return Core.Utility.Coroutines.WaitForTime(1.0f, UpdateLayer.Gameplay);

        // Clears this coroutine's handle before starting a new Move and Fireball cycle, so the
        // attack cycle runs again until the next hit.
        chaseCoroutine.Stop();
        chaseCoroutine = null;
        moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
        fireballsCoroutine = Services.CoroutineManager.StartCoroutine(Fireball());
    }
    /// <summary>
    /// Spins the orb parent about a random axis for a random 2 to 4 seconds, then picks a new axis.
    /// The turn rate is 90 degrees per second times the axis length, which is below 1.
    /// </summary>
    private IEnumerator OrbControl()
    {
        float counter = 0.0f;
        Vector3 rotation = Vector3.zero;
        float time = 0.0f;
        // There's no way of getting out of this loop...
        while (true)
        {
            time = UnityEngine.Random.Range(2.0f, 4.0f);
            counter = 0.0f;
            rotation = UnityEngine.Random.insideUnitSphere;

            while (counter < time)
            {
                counter += Constants.Elapsed;
                _orbParent.Rotate(rotation * Constants.Elapsed * 90.0f);
                yield return null;
            }
        }
    }
    
    /// <summary>
    /// Counts only while a chase is running, since sunCharges is above zero only then, and accepts
    /// at most one hit before Chase clears orbDamage.
    /// </summary>
    public override void Freeze()
    {
        if (!orbDamage && sunCharges > 0)
        {
            Transform vapor = Services.ParticleSystemManager.CreateParticleSystem("Vapor");
            // The pre-decrement both removes a charge and picks the orb to put out. With 3
            // charges, orb index 2 goes first, then 1, then 0.
            vapor.position = _orbs[--sunCharges].transform.position;
            Destroy(vapor.gameObject, 1.5f);

            orbDamage = true;

            _orbs[sunCharges].Stop();
            Services.AudioManager.PlayOneShot(_getsHitByIceWhenBurningSounds);
        }
    }

    /// <summary>
    /// Moves the sprite up and down on a sine wave of amplitude 0.125. The phase advances 2 radians
    /// per second and wraps at 2π, so one bob takes π seconds.
    /// </summary>
    private IEnumerator Bobbing()
    {
        float counter = 0.0f;

        float startY = sprite.Transform.localPosition.y;

        // There's no way of getting out of this loop...
        while (true)
        {
            counter += Constants.Elapsed * 2.0f;

            if (counter > Mathf.PI * 2.0f)
            {
                counter -= Mathf.PI * 2.0f;
            }

            Vector3 newLocalPosition = sprite.Transform.localPosition;
            newLocalPosition.y = startY + Mathf.Sin(counter) * 0.125f;

            sprite.Transform.localPosition = newLocalPosition;
            // The orb parent gets the same local position, so the orbs bob with the sprite.
            _orbParent.transform.localPosition = newLocalPosition;

            yield return null;
        }
    }
    /// <summary>
    /// Every 8 seconds of tick time, interrupts Move to fire a ring of eight fireballs, then starts
    /// a fresh Move after a 1.5-second pause.
    /// </summary>
    private IEnumerator Fireball()
    {
        float time = 8.0f;
        float counter = time;

        // There's no way of getting out of this loop...
        while (true)
        {
            counter -= Constants.Elapsed;

            if (counter < 0)
            {
                // If a magic ball is being thrown, the volley is put off for another 2 seconds
                // rather than cutting the throw short.
                if (isFiringMagic)
                {
                    counter = 2.0f;
                    continue;
                }

                // Stopping Move here can leave it mid-charge, so the charge sound and hand
                // particles are cleaned up as well.
                moveCoroutine.Stop();
                if (chargingSound != null)
                {
                    Destroy(chargingSound.gameObject);
                    chargingSound = null;
                }
                _rightHandParticles.enableEmission = false;
                _leftHandParticles.enableEmission = false;

                yield return null;

                sprite.Play("Ultra");
                // Moves the children into the Down layout without changing Direction.
                OffsetChildren(Direction.Down);

                yield return Core.Utility.Coroutines.WaitForTime(0.15f, UpdateLayer.Gameplay);

                Services.AudioManager.PlayOneShot(_shootingFireballsSound);

                Vector2 position = new Vector2(transform.position.x, -transform.position.y + 0.25f);

                for (int i = 0; i < 8; i++)
                {
                    // Eight evenly spaced directions 45 degrees apart. For example, i = 2 gives an
                    // angle of π/2 and a direction of (0, 1).
                    float angle = 2 * Mathf.PI * i / 8f;

                    Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                    TheLichousFireBall fireBall = Instantiate(_fireBallPrefab);
                    fireBall.Fire(direction, position);
                }

                while (!sprite.IsDone)
                {
                    yield return null;
                }
                Direction = Direction.Down;
                sprite.Play(Direction.ToString());

                yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.Gameplay);

                moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
                // The 8-second countdown restarts only after the new Move has started.
                counter = time;
            }
            yield return null;
        }
    }

    /// <summary>
    /// Fires the same eight-way ring every 5 seconds, without stopping other attacks. The counter
    /// starts at 0, so the first ring fires on the first tick.
    /// </summary>
    private IEnumerator EnragedFireballs()
    {
        float time = 5.0f;
        float counter = 0.0f;

        // There's no way of getting out of this loop...
        while (true)
        {
            counter -= Constants.Elapsed;

            if (counter < 0)
            {

                Services.AudioManager.PlayOneShot(_shootingFireballsSound);

                Vector2 position = new Vector2(transform.position.x, -transform.position.y + 0.25f);

                for (int i = 0; i < 8; i++)
                {
                    float angle = 2 * Mathf.PI * i / 8f;

                    Vector2 direction = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));

                    TheLichousFireBall fireBall = Instantiate(_fireBallPrefab);
                    fireBall.Fire(direction, position);
                }

                counter = time;
            }
            yield return null;
        }
    }

    #region IBlockableEnemy implementation
    public void Block()
    {
        // The spark and deflect sound are created only while blockTransform is null. The sound
        // depends on whether the player holds the stick or another weapon.
        if (blockTransform == null)
        {
            blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
            Services.AudioManager.PlayOneShot(Services.Player.CurrentWeapon == Services.Player.Stick ? _stickDeflectSounds : _swordDeflectSounds, transform.position);
        }
    }
    #endregion

    #region Private methods
    private void OffsetChildren(Direction direction)
    {
        // Down and Up use the same layout. In the side views the two hands share x and y and
        // differ only in z, one at +10 and one at -10. Other Direction values leave positions
        // unchanged.
        switch (direction)
        {
            case Direction.Down: //Down
                sprite.Transform.localPosition = new Vector3(0, sprite.Transform.localPosition.y, sprite.Transform.localPosition.z);
                _leftHandParticles.transform.localPosition = new Vector3(-0.7673492f, -0.1589654f, -10f);
                _rightHandParticles.transform.localPosition = new Vector3(0.7789078f, -0.1589654f, -10f);
                break;

            case Direction.Up:
                sprite.Transform.localPosition = new Vector3(0, sprite.Transform.localPosition.y, sprite.Transform.localPosition.z);
                _leftHandParticles.transform.localPosition = new Vector3(-0.7673492f, -0.1589654f, -10f);
                _rightHandParticles.transform.localPosition = new Vector3(0.7789078f, -0.1589654f, -10f);
                break;

            case Direction.Right: //Right
                sprite.Transform.localPosition = new Vector3(-0.00491333f, sprite.Transform.localPosition.y, sprite.Transform.localPosition.z);
                _leftHandParticles.transform.localPosition = new Vector3(0.166893f, -0.2389702f, 10.0f);
                _rightHandParticles.transform.localPosition = new Vector3(0.166893f, -0.2389702f, -10.0f);
                break;

            case Direction.Left: //Left
                sprite.Transform.localPosition = new Vector3(-0.101532f, sprite.Transform.localPosition.y, sprite.Transform.localPosition.z);
                _leftHandParticles.transform.localPosition = new Vector3(-0.0286331f, -0.2317306f, 10.0f);
                _rightHandParticles.transform.localPosition = new Vector3(-0.0286331f, -0.2317306f, -10.0f);
                break;
        }
    }

    /// <summary>
    /// Shows the first death frame, hands control to the death camera, and waits for
    /// OnDeathCameraArrived. It then plays the death animation with confetti and runs the base
    /// death effect.
    /// </summary>
    protected override IEnumerator NormalDieEffect()
    {
        CurrentBoss = null;
        
        Services.AudioManager.MusicPlayer.BossDied("ICEBOSS");
        
        // Show only the first frame of the death animation. We need to wait until the animation starts until
        // we call out the BossDeathCutscene. Otherwise the control is taken away and this animates before
        // the animation can start
        sprite.PlaySingleFrame("Death", 0);

        Character.ShadowSprite.Visible = false;

        deathAnimationRunning = false;

        // If the player is dying, the sequence stops here, with the first death frame shown and
        // the shadow hidden.
        if (Services.Player.IsDying)
        {
            Debug.Log("Player is dying. Aborting boss death");
            yield break;
        }

        Services.Player.BossDied = true;

        Services.WorldCamera.BossDeathCutscene(this);

        Services.AudioManager.PlayOneShot(_chargeIntoBlowSound);

        // Waiting for the boss camera to position itself
        while (!deathAnimationRunning)
        {
            yield return null;
        }

        sprite.Play("Death");

        bool hasPlayedParticles = false;
        Services.AudioManager.PlayOneShot(_diesSound);

        while (!sprite.IsDone)
        {
            // hasPlayedParticles makes the confetti spawn once, even if frame 4 lasts several
            // ticks.
            if (!hasPlayedParticles &&
                sprite.GetAnimation("Death").CurrentFrame == 4)
            {
                Transform confetti = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", transform);
                confetti.position += new Vector3(0, 0.1f, -10);
                Destroy(confetti.gameObject, 10f);
                hasPlayedParticles = true;
            }

            yield return null;
        }

        yield return base.NormalDieEffect();

        while (!sprite.IsDone)
        {
            yield return null;
        }

        // Set back to false once the base effect and the animation have finished.
        deathAnimationRunning = false;

        // Moves the sprite to the dead-enemy depth, so the remains are layered with other defeated
        // enemies.
        Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
    }
    #endregion


    #region IBoss implementation

    public void OnDeathCameraMovementDone()
    {
        // Not used in this boss
    }

    public void OnDeathCameraArrived()
    {
        // Releases the wait loop in NormalDieEffect.
        deathAnimationRunning = true;
    }

    public override void ExitTransitionBegin()
    {
        // Undoes the flag OnSpawn set. While the boss is still alive, the same boss-died call used
        // on death is also sent to the music player.
        Services.Player.IgnoreRestartRoom = false;
        Services.WorldCamera.CancelAllBossCutscenes();

        if (IsAlive)
        {
            Services.AudioManager.MusicPlayer.BossDied("ICEBOSS");
        }
    }
    #endregion
}
