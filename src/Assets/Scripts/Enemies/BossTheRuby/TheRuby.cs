/*
 * A boss enemy that falls into the room in an intro cutscene and then runs its fight through
 * several coroutines stored as ICoroutineID handles. Bobbing animates a constant hover. Move walks
 * to random tiles on the player's side of the arena and, when the player lines up with it,
 * charges, leaving fire trails that RemoveFireTrail later retires. Blocking, PauseForAWhile and
 * Jumping stop, pause or restart the Move coroutine, so they share the handles, Direction, target
 * and numMoveSteps. The "ruby_spawn_bomb" event spawns a bomb, and when that bomb explodes the
 * boss leaps away, drops three minions chosen by its remaining health, waits until they die and
 * lands again. CreateVisuals must run before Initialize, since Initialize plays the sprite that
 * CreateVisuals creates.
 */
using Coroutines;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TheRuby : Enemy, IBlockableEnemy, IBoss, ITriggeredEventExecutor
{
  //
  // Fields
  //
  [SerializeField]
  private RectCollider _attackCollider;
  [SerializeField]
  private Bomb _bombPrefab;
  [SerializeField]
  private Fishbun _fishbunPrefab;
  [SerializeField]
  private Pancake _pancakePrefab;
  [SerializeField]
  private AudioSource _introFlashSound;
  [SerializeField]
  private AudioSource[] _attackSound;
  [SerializeField]
  private AudioSource _diesSound;
  [SerializeField]
  private AudioSource _enemiesLandSound;
  [SerializeField]
  private AudioSource[] _parrySound;
  [SerializeField]
  private AudioSource[] _startChargeSound;
  [SerializeField]
  private AudioSource _bombAppearsSound;
  [SerializeField]
  private AudioSource _landsSound;
  [SerializeField]
  private AudioSource[] _movingSound;
  [SerializeField]
  private AudioSource[] _chargeAlertSounds;

  /// <summary>
  /// Created in CreateVisuals; the boss's body animation, which every phase drives by animation
  /// name.
  /// </summary>
  private SpriteAnimation sprite;
  /// <summary>
  /// Block spark of the current parry. Unity makes a destroyed object compare equal to null, so
  /// this reads as null again 0.3 s after Blocking creates it, which lets Block start a new parry.
  /// </summary>
  private Transform blockTransform;
  private ICoroutineID bobbingCoroutine;
  private ICoroutineID moveCoroutine;
  private ICoroutineID blockingCoroutine;
  private ICoroutineID pauseCoroutine;
  private ICoroutineID jumpCoroutine;
  private ICoroutineID removeFireTrailCoroutine;
  /// <summary>
  /// Arena centre set in OnSpawn; wander targets, the leap's end point, minion tiles and the bomb
  /// tile are all measured from it.
  /// </summary>
  private Vector2 spawnPosition;
  /// <summary>
  /// Largest horizontal and vertical offset of a wander target from spawnPosition.
  /// </summary>
  private Vector2 distance;
  private Vector2 target;
  /// <summary>
  /// Distance moved per step of Move. Each step is one frame, so the speed per second is about 1.5
  /// units.
  /// </summary>
  private float movementSpeed;
  private int numMoveSteps;
  private Vector3 shadowPosition;
  private Bomb bomb;
  /// <summary>
  /// Three minion slots. SpawnEnemy fills indices 0 to 2 and Jumping waits until all of them are
  /// empty or dead.
  /// </summary>
  private Enemy[] enemies = new Enemy[3];
  private World.Interfaces.ITriggerGroup triggerGroup;
  /// <summary>
  /// The two trail lists are used alternately through TrailParticles, so a new charge can fill one
  /// list while RemoveFireTrail fades and destroys the other.
  /// </summary>
  private List<Transform> trailParticles1;
  private List<Transform> trailParticles2;
  private Direction _direction;
  private int _trailParticleIndex;
  /// <summary>
  /// Seconds until RemoveFireTrail retires the current trail list; it does nothing while the value
  /// is zero or negative.
  /// </summary>
  private float removeFireTrailCounter;
  /// <summary>
  /// Set to true by the camera through OnDeathCameraMovementDone; NormalDieEffect waits for this
  /// before it plays the death animation.
  /// </summary>
  private bool deathAnimationRunning;

  //
  // Properties
  //
  public override World.ObjectType Type
  {
    get { return World.ObjectType.TheRuby; }
  }
  public bool CanBlock
  {
    get { return true; }
  }
  private Direction Direction
  {
    get { return _direction; }
    set { _direction = value; }
  }
  public List<Transform> TrailParticles
  {
    // Any index other than 1 selects trailParticles2, so the starting value of 0 fills the second
    // list first.
    get { return _trailParticleIndex == 1 ? trailParticles1 : trailParticles2; }
  }
  public bool IsJumping
  {
    // The handle is set in OnBombExplode and cleared as the last step of Jumping, so this stays
    // true for the whole leap, including the minion phase.
    get { return jumpCoroutine != null; }
  }

  // 
  // Methods
  //
  public override void CreateVisuals(Point tilePosition, World.Interfaces.IRoom owningRoom)
  {
    base.CreateVisuals(tilePosition, owningRoom);
    sprite = Services.AnimationManager.CreateAnimation("TheRuby", transform);
    Set(Constants.TheRuby, sprite.GameObject);
    trailParticles1 = new List<Transform>();
    trailParticles2 = new List<Transform>();
    // Resting local position of the shadow: the configured offset with y negated. The drop and
    // leap animations ease the shadow toward or away from this value.
    shadowPosition = Constants.TheRuby.ShadowOffset;
    shadowPosition.y = -shadowPosition.y;
    // Cleared again in NormalDieEffect.
    Enemy.CurrentBoss = this;
  }
  public override void Initialize()
  {
    base.Initialize();
    sprite.Play("Down");
    // The boss stays invisible until the Spawn cutscene sets alpha back to 1.
    sprite.Alpha = 0;
    // Subscribes so that Execute receives the bomb command; Cleanup removes the subscription.
    EventManager.Add("ruby_spawn_bomb", this);
  }
  protected override IEnumerator Spawn()
  {
    Services.AudioManager.MusicPlayer.StopAllMusic();
    IntroCutsceneDone = false;
    Services.WorldCamera.BossIntroCutscene(this);
    // Gives the camera's intro cutscene time to frame the boss before the flashes.
    yield return Core.Utility.Coroutines.WaitForTime(3f);
    Services.AudioManager.PlayOneShot(_introFlashSound);
    yield return null;
    Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
    yield return Core.Utility.Coroutines.WaitForTime(0.2f);
    Services.PostProcessCamera.Overlay.Flash(2f, 0.2f);
    yield return Core.Utility.Coroutines.WaitForTime(1.6f);
    Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
    yield return Core.Utility.Coroutines.WaitForTime(0.2f);
    Services.PostProcessCamera.Overlay.Flash(2f, 0.3f);
    Services.AudioManager.PlayOneShot(_landsSound, AudioManager.AudioLayer.World, 0.85f);
    float counter = 0f;
    Character.ShadowSprite.Visible = true;
    Vector3 startPosition = transform.position;
    // The body starts 10 units above its placed position and falls back onto it over 1.6 s.
    Vector3 endPosition = startPosition + new Vector3(0, 10f, 0);
    transform.position = endPosition;
    sprite.Alpha = 1;
    Vector3 shadowEndScale = Character.ShadowSprite.Transform.localScale;
    while (counter < 1.6f)
    {
      counter += Constants.Elapsed;
      // The clamp makes t reach exactly 1, so the last frame lands exactly on startPosition. For
      // example, a counter of 1.59 plus a 0.0167 step is cut from 1.6067 down to 1.6.
      if (counter > 1.6f)
      {
        counter = 1.6f;
      }
      float t = counter / 1.6f;
      transform.position = Misc.QubicEaseIn(endPosition, startPosition, t);
      Character.ShadowSprite.Transform.localScale = Misc.QubicEaseIn(Vector3.zero, shadowEndScale, t);
      // The shadow's local y starts 10 units below its resting value to offset the body's 10-unit
      // lift, so the shadow stays on the floor while it grows from zero scale.
      Character.ShadowSprite.Transform.localPosition = Misc.QubicEaseIn(new Vector3(Constants.TheRuby.ShadowOffset.x, -10f - Constants.TheRuby.ShadowOffset.y, 0f), shadowPosition, t);
      yield return null;
    }
    ParticleSystem particles = new ParticleSystem("TitanFallImpact");
    Vector3 newPosition = Character.Collider.Center;
    newPosition.z = gameObject.transform.position.z + 1;
    // The collider centre's y is negated to turn it into a transform position, and z is set one
    // greater than the boss's own z.
    newPosition.y *= -1;
    particles.Transform.position = newPosition;
    Services.CameraEffects.Impact(1.25f, 1.8f);
    yield return Core.Utility.Coroutines.WaitForTime(0.75f);
    Services.CutsceneManager.Trigger(10, Character.Collider.Center);
    yield return Core.Utility.Coroutines.WaitForTime(0.75f);
    Services.AudioManager.MusicPlayer.BossSpawn("FIREBOSS");
    // The flag turns true two seconds before OnSpawn starts the fight.
    IntroCutsceneDone = true;
    yield return Core.Utility.Coroutines.WaitForTime(2f);
    OnSpawn();
    // Clears the base class handle, because this coroutine is finishing.
    spawnCoroutine = null;
  }
  public override void Cleanup()
  {
    base.Cleanup();
    sprite.Destroy();
    EventManager.Remove("ruby_spawn_bomb", this);
  }
  protected override void OnSpawn()
  {
    base.OnSpawn();
    spawnPosition = (Vector2)transform.position + new Vector2(0.5f, -0.5f); // center, but floor half tile
    distance = new Vector2(5f, 3f);
    target = Vector2.zero;
    // Example: with Elapsed at 1/60, each step covers 0.025 units.
    movementSpeed = 1.5f * Constants.Elapsed;
    numMoveSteps = 0;
    bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());
    moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
    removeFireTrailCoroutine = Services.CoroutineManager.StartCoroutine(RemoveFireTrail());
    // The callback only fires while the collider is registered, which happens during charges.
    _attackCollider.CollisionCallback += AttackCollision;
    // Set to false again in OnDespawn and ExitTransitionBegin.
    Services.Player.IgnoreRestartRoom = true;
  }
  private void AttackCollision (RectCollider self, RectCollider other)
  {
    // Deals 1 damage, pushing the player along the vector from the boss's centre to the player's
    // centre.
    Services.Player.Character.TakeDamage(1, Services.Player.Character.Collider.Center - Character.Collider.Center, DamageType.Sword);
  }
  protected override void OnDespawn()
  {
    base.OnDespawn();

    bobbingCoroutine.Stop();
    bobbingCoroutine = null;
    moveCoroutine.Stop();
    moveCoroutine = null;
    blockingCoroutine.Stop();
    blockingCoroutine = null;
    pauseCoroutine.Stop();
    pauseCoroutine = null;
    jumpCoroutine.Stop();
    jumpCoroutine = null;
    removeFireTrailCoroutine.Stop();
    removeFireTrailCoroutine = null;

    if (bomb != null)
    {
      // The bomb object is destroyed after a 2-second delay rather than at once.
      Destroy(bomb.gameObject, 2f);
    }
    Services.Player.IgnoreRestartRoom = false;
    Services.WorldCamera.CancelAllBossCutscenes();
  }
  public override void Stop()
  {
    base.Stop();
    bobbingCoroutine.Stop();
    bobbingCoroutine = null;
    moveCoroutine.Stop();
    moveCoroutine = null;
    blockingCoroutine.Stop();
    blockingCoroutine = null;
    pauseCoroutine.Stop();
    pauseCoroutine = null;
    jumpCoroutine.Stop();
    jumpCoroutine = null;
    removeFireTrailCoroutine.Stop();
    removeFireTrailCoroutine = null;
  }
  private IEnumerator Bobbing()
  {
    float counter = 0f;
    float startY = sprite.Transform.localPosition.y;
    float soundCooldown = 0f;
    while (true)
    {
      // The phase advances 8 radians per second and wraps into 0 to 2π, so one bob lasts about
      // 0.785 s.
      counter += Constants.Elapsed * 8f;
      if (counter > 2f * Mathf.PI)
      {
        counter -= 2f * Mathf.PI;
      }
      if (soundCooldown >= 0)
      {
        soundCooldown -= Constants.Elapsed;
      }
      float sinned = Mathf.Sin(counter);
      // The sound plays near the bottom of the bob. Sin stays below -0.94 for about 0.7 radians,
      // which is roughly 0.087 s, so the 0.2 s cooldown lets it play only once per trough.
      if (sinned < -0.94f && soundCooldown < 0)
      {
        Services.AudioManager.PlayOneShot(_movingSound, transform.position);
        soundCooldown = 0.2f;
      }
      Vector3 localPosition = sprite.Transform.localPosition;
      // Bobs 0.125 units above and below the sprite's starting local y.
      localPosition.y = startY + sinned * 0.125f;
      sprite.Transform.localPosition = localPosition;
      yield return null;
    }
  }
  private IEnumerator Move()
  {
    // Pause of one second before the first move, and again whenever Blocking or Jumping restarts
    // this coroutine.
    yield return Core.Utility.Coroutines.WaitForTime(1f);
    while (true)
    {
      bool charge = false;
      {
        Vector2 startPosition = transform.position;
        // Which side of the arena centre the player is on; only the signs of this vector are used.
        Vector2 ittleRelVec = ((Vector2)Services.Player.Character.Collider.UnityCenter - spawnPosition).normalized;
        // Folds a random point in the unit circle into the quadrant that faces the player, then
        // scales it by distance. Example: (-0.4, 0.6) becomes (0.4, 0.6), then (2, 1.8), then (-2,
        // 1.8) when the player is to the left.
        Vector2 random = UnityEngine.Random.insideUnitCircle;
        random.x = Mathf.Abs(random.x);
        random.y = Mathf.Abs(random.y);
        random.x *= distance.x;
        random.y *= distance.y;
        if (ittleRelVec.x < 0f)
        {
          random.x = -random.x;
        }
        if (ittleRelVec.y < 0f)
        {
          random.y = -random.y;
        }
        target = spawnPosition + random;
        // Snaps the target to the tile grid. Example: an x of 3.2 rounds to 3 and becomes 3.5.
        target.x = Mathf.RoundToInt(target.x) + 0.5f;
        target.y = Mathf.RoundToInt(target.y) - 0.75f;
        Vector2 toTarget = target - (Vector2)transform.position;
        // Y is negated before every GeneralDirectionFromVector call here. Center falls back to
        // Down so the sprite always gets a valid animation name.
        Direction = Position.GeneralDirectionFromVector(new Vector2(toTarget.x, -toTarget.y));
        if (Direction == Direction.Center)
        {
          Direction = Direction.Down;
        }
        sprite.Play(Direction.ToString());
        // The step count is rounded up, and the last step interpolates at exactly 1, so the walk
        // ends on the target. Example: 2 units at 0.025 per step gives 80 frames.
        numMoveSteps = Mathf.CeilToInt(toTarget.magnitude / movementSpeed);
        int moveStep = 0;
        while (moveStep < numMoveSteps)
        {
          ++moveStep;
          transform.position = Misc.LinearStep(startPosition, target, (float)moveStep / numMoveSteps);
          Vector2 delta = Services.Player.Character.FeetPosition - Character.FeetPosition;
          // A charge starts when the player's feet are within 0.15 units of the boss's feet on
          // either axis (same row or column) and less than 5 units away (a squared distance under
          // 25). The walk is then cut short where it stands.
          if ((Mathf.Abs(delta.x) < 0.15f || Mathf.Abs(delta.y) < 0.15f) && delta.sqrMagnitude < 25)
          {
            charge = true;
            break;
          }
          yield return null;
        }
      }
      if (!charge)
      {
        // Without a charge, the next wander target is picked at once, with no rest.
        continue;
      }
      Services.AudioManager.PlayOneShot(_chargeAlertSounds);
      {
        Vector2 toPlayer = (Vector2)Services.Player.transform.position - (Vector2)transform.position;
        toPlayer = toPlayer.normalized * 5f;
        Direction = Position.GeneralDirectionFromVector(new Vector2(toPlayer.x, -toPlayer.y));
        if (Direction == Direction.Center)
        {
          Direction = Direction.Down;
        }
        // The target keeps the boss's own row or column and takes the player's coordinate on the
        // charge axis, so the charge runs straight.
        switch (Direction)
        {
          case Direction.Left:
          case Direction.Right:
          {
            target = new Vector2(Services.Player.transform.position.x, transform.position.y);
            break;
          }
          case Direction.Up:
          case Direction.Down:
          {
            target = new Vector2(transform.position.x, Services.Player.transform.position.y);
            break;
          }
        }
        // The tell animation must finish before the charge begins, which gives the player time to
        // react.
        sprite.Play("Tell" + Direction);
        while (!sprite.IsDone)
        {
          yield return null;
        }
        Services.AudioManager.PlayOneShot(_startChargeSound);
        Vector2 toTarget = target - (Vector2)transform.position;
        Direction = Position.GeneralDirectionFromVector(new Vector2(toTarget.x, -toTarget.y));
        if (Direction == Direction.Center)
        {
          Direction = Direction.Down;
        }
        sprite.Play(Direction.ToString());
        // The target only sets Direction; the charge itself is numMoveSteps calls to
        // Character.Move. The count is integer-divided by 7. Example: 5 / 0.025 = 200, and 200 / 7
        // = 28 steps.
        numMoveSteps = Mathf.RoundToInt(toPlayer.magnitude / movementSpeed) / 7;
      }
      {
        int moveStep = 0;
        bool hasAttacked = false;
        int numSpawned = 0;
        // A tiny countdown, so that RemoveFireTrail retires the previous charge's trail as soon as
        // it counts past zero.
        removeFireTrailCounter = 0.01f;
        _attackCollider.Register();
        // Re-centres the hit box; the attack switch below offsets it again later in the charge.
        _attackCollider.transform.localPosition = new Vector3(0, 0, 0);
        while (moveStep < numMoveSteps)
        {
          // Drops a trail segment every 7 steps. Example: with 28 steps, segments appear at steps
          // 7, 14, 21 and 28.
          if (++moveStep >= 7 * (numSpawned + 1))
          {
            ++numSpawned;
            Transform particles;
            if (Direction == Direction.Down || Direction == Direction.Up)
            {
              particles = Services.ParticleSystemManager.CreateParticleSystem("TheRubyFireTrailVert");
            }
            else
            {
              particles = Services.ParticleSystemManager.CreateParticleSystem("TheRubyFireTrail");
            }
            particles.transform.position = transform.position + new Vector3(0.5f, -0.5f);
            TrailParticles.Add(particles);
            // Each new segment restarts the 10-second countdown, so the trail is retired 10 s
            // after its last segment.
            removeFireTrailCounter = 10f;
            particles.GetComponentInChildren<RectCollider>().Register();
          }
          if (!Character.Move(Direction)) 
          {
            // When Character.Move returns false, the charge ends after this iteration. The
            // remaining count then becomes 0, so the attack below still plays if it has not yet.
            moveStep = numMoveSteps;
          }
          // The attack animation and its offset hit box start once 8 or fewer steps remain, and
          // only once per charge.
          if (!hasAttacked && numMoveSteps - moveStep <= 8)
          {
            hasAttacked = true;
            sprite.Play("Attack" + Direction);
            Services.AudioManager.PlayOneShot(_attackSound);
            switch (Direction)
            {
              case Direction.Left:
              {
                _attackCollider.transform.localPosition = new Vector3(0.75f, 0, 0);
                break;
              }
              case Direction.Right:
              {
                _attackCollider.transform.localPosition = new Vector3(-0.75f, 0, 0);
                break;
              }
              case Direction.Down:
              {
                _attackCollider.transform.localPosition = new Vector3(0, -0.75f, 0);
                break;
              }
              case Direction.Up:
              {
                _attackCollider.transform.localPosition = new Vector3(0, 0.75f, 0);
                break;
              }
            }
          }
          yield return null;
        }
      }
      _attackCollider.Unregister();
      {
        // Waits for the attack animation to finish, but at most about one second.
        float counter = 1;
        while (!sprite.IsDone && counter > 0)
        {
          counter -= Constants.Elapsed;
          yield return null;
        }
      }
      _attackCollider.Unregister();
      if (Direction == Direction.Center)
      {
        Direction = Direction.Down;
      }
      sprite.Play(Direction.ToString());
      // Rests two seconds before the next wander.
      yield return Core.Utility.Coroutines.WaitForTime(2f);
    }
  }
  private IEnumerator RemoveFireTrail()
  {
    while (true)
    {
      if (removeFireTrailCounter > 0)
      {
        removeFireTrailCounter -= Constants.Elapsed;
        // When the countdown crosses below zero, the current list is captured and the index
        // flipped, so new segments go into the other list during the one-second fade.
        if (removeFireTrailCounter < 0)
        {
          List<Transform> trailParticles = TrailParticles;
          _trailParticleIndex = (_trailParticleIndex == 1 ? 0 : 1);
          foreach (Transform particles in trailParticles)
          {
            // Stop(true) also halts child particle systems. The colliders are unregistered at
            // once, so a fading trail no longer hurts.
            particles.GetComponent<UnityEngine.ParticleSystem>().Stop(true);
            particles.GetComponentInChildren<RectCollider>().Unregister();
          }
          yield return Core.Utility.Coroutines.WaitForTime(1f);
          foreach (Transform particles in trailParticles)
          {
            Destroy(particles.gameObject);
          }
          trailParticles.Clear();
        }
      }
      yield return null;
    }
  }
  private void OnBombExplode(Bomb bomb)
  {
    // The exploded bomb is destroyed after 6 s. The handle is set here, so IsJumping turns true
    // immediately.
    Destroy(bomb.gameObject, 6f);
    jumpCoroutine = Services.CoroutineManager.StartCoroutine(Jumping());
  }
  public void Block()
  {
    // Parries are ignored during the leap and minion phase.
    if (IsJumping)
    {
      return;
    }
    // The spark check keeps a new parry from starting while the last spark is still alive. The
    // parry ends the walk or charge and removes the attack hit box; Blocking restarts Move
    // afterwards.
    if (blockTransform == null)
    {
      blockingCoroutine.Stop();
      blockingCoroutine = Services.CoroutineManager.StartCoroutine(Blocking());
      moveCoroutine.Stop();
      _attackCollider.Unregister();
    }
  }
  private IEnumerator Blocking()
  {
    blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", transform);
    Destroy(blockTransform.gameObject, 0.3f);
    Services.AudioManager.PlayOneShot(_parrySound, transform.position);
    // Faces the player, with y negated as in every direction lookup here.
    Vector2 dir = (Vector2)Services.Player.transform.position - (Vector2)transform.position;
    dir.y = -dir.y;
    Direction = Position.GeneralDirectionFromVector(dir);
    if (Direction == Direction.Center)
    {
      Direction = Direction.Down;
    }
    sprite.Play("Defense" + Direction);
    while (!sprite.IsDone)
    {
      yield return null;
    }
    yield return null;
    yield return null;
    sprite.Play(Direction.ToString());
    yield return Core.Utility.Coroutines.WaitForTime(2.75f);
    // Move restarts from the beginning, including its one-second opening pause.
    moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
  }
  private IEnumerator Jumping()
  {
    yield return null;
    // Waits one frame and gives up if the boss has died meanwhile.
    if (!Character.IsAlive)
    {
      yield break;
    }
    // Every coroutine except this one and RemoveFireTrail is stopped. Clearing moveCoroutine also
    // makes PauseForAWhile return early during the leap.
    bobbingCoroutine.Stop();
    bobbingCoroutine = null;
    moveCoroutine.Stop();
    moveCoroutine = null;
    blockingCoroutine.Stop();
    blockingCoroutine = null;
    pauseCoroutine.Stop();
    pauseCoroutine = null;
    sprite.Play("Down");
    yield return Core.Utility.Coroutines.WaitForTime(0.5f);
    Vector3 shadowBeginScale = Character.ShadowSprite.Transform.localScale;
    {
      float counter = 0;
      Character.ShadowSprite.Visible = true;
      Vector3 startPosition = transform.position;
      // Since spawnPosition was offset by (0.5, -0.5), this end point is 9 units above the
      // position the boss had in OnSpawn.
      Vector3 endPosition = (Vector3)spawnPosition + new Vector3(-0.5f, 9.5f, 0);
      while (counter < 1.2f)
      {
        counter += Constants.Elapsed;
        float t = counter / 1.2f;
        transform.position = Misc.QubicEaseOut(startPosition, endPosition, t);
        Character.ShadowSprite.Transform.localScale = Misc.QubicEaseIn(shadowBeginScale, Vector3.zero, t);
        Character.ShadowSprite.Transform.localPosition = Misc.QubicEaseOut(shadowPosition, new Vector3(Constants.TheRuby.ShadowOffset.x, -10f - Constants.TheRuby.ShadowOffset.y, 0f), t);
        yield return null;
      }
    }
    yield return Core.Utility.Coroutines.WaitForTime(1.5f);
    // Remaining health picks the minion layout; the Points are tile offsets from the arena centre.
    // No branch handles other health values.
    switch (Character.Health)
    {
      case 3:
      {
        SpawnEnemy(0, _fishbunPrefab, new Point(4, 3));
        SpawnEnemy(1, _fishbunPrefab, new Point(-4, 3));
        SpawnEnemy(2, _fishbunPrefab, new Point(0, 0));
        break;
      }
      case 2:
      {
        SpawnEnemy(0, _fishbunPrefab, new Point(4, -3));
        SpawnEnemy(1, _fishbunPrefab, new Point(-4, -3));
        SpawnEnemy(2, _pancakePrefab, new Point(0, 0));
        break;
      }
      case 1:
      {
        SpawnEnemy(0, _pancakePrefab, new Point(-4, -3));
        SpawnEnemy(1, _pancakePrefab, new Point(4, 3));
        SpawnEnemy(2, _fishbunPrefab, new Point(0, 0));
        break;
      }
    }
    Services.AudioManager.PlayOneShot(_enemiesLandSound, AudioManager.AudioLayer.World, 0.2f);
    {
      float counter = 0;
      // Each minion drops 10 units onto its placed tile over 1 s, while its shadow grows from zero
      // to its configured ShadowScale.
      var startPosition = new Vector3[] { enemies[0].transform.position, enemies[1].transform.position, enemies[2].transform.position };
      var endPosition = new Vector3[] { startPosition[0] + new Vector3(0f, 10f), startPosition[1] + new Vector3(0f, 10f), startPosition[2] + new Vector3(0f, 10f) };
      var shadowPosition = new Vector3[] { enemies[0].Character.ShadowSprite.Transform.localPosition, enemies[1].Character.ShadowSprite.Transform.localPosition, enemies[2].Character.ShadowSprite.Transform.localPosition };
      for (int i = 0; i < 3; ++i)
      {
        enemies[i].Character.ShadowSprite.GameObject.SetActiveRecursively(true);
      }
      while (counter < 1f)
      {
        counter += Constants.Elapsed;
        float t = counter / 1f;
        for (int i = 0; i < 3; ++i)
        {
          enemies[i].transform.position = Misc.QubicEaseIn(endPosition[i], startPosition[i], t);
          enemies[i].Character.ShadowSprite.Transform.localScale = Misc.QubicEaseIn(Vector3.zero, enemies[i].Character.Data.ShadowScale, t);
          enemies[i].Character.ShadowSprite.Transform.localPosition = Misc.QubicEaseIn(new Vector3(shadowPosition[i].x, shadowPosition[i].y - 10f, 0), shadowPosition[i], t);
        }
        yield return null;
      }
    }
    Services.CameraEffects.Impact(1.25f, 1.8f);
    for (int i = 0; i < 3; ++i)
    {
      ParticleSystem particles = new ParticleSystem("TitanFallImpact");
      Vector3 newPosition = enemies[i].Character.Center;
      newPosition.z = enemies[i].transform.position.z + 1;
      newPosition.y *= -1;
      particles.Transform.position = newPosition;
    }
    for (int i = 0; i < 3; ++i)
    {
      // Minions are only activated after they have landed.
      enemies[i].EnterTransitionEnd();
    }
    yield return null;
    bool anyAlive = true;
    // Loops once per frame until every slot is empty or holds a dead minion.
    while (anyAlive)
    {
      anyAlive = false;
      for (int i = 0; i < enemies.Length; ++i)
      { 
        if (enemies[i] != null && enemies[i].IsAlive)
        {
          anyAlive = true;
          break;
        }
      }
      if (anyAlive)
      {
        yield return null;
      }
    }
    Services.AudioManager.PlayOneShot(_landsSound, AudioManager.AudioLayer.World, 0.85f);
    {
      float counter = 0;
      Character.ShadowSprite.Visible = true;
      // Lands back on the position the boss had in OnSpawn. The shadow regains the scale it had
      // before the leap.
      Vector3 startPosition = (Vector3)spawnPosition + new Vector3(-0.5f, 0.5f, 0); // Center, + half tile
      Vector3 endPosition = startPosition + new Vector3(0, 10f, 0);
      transform.position = endPosition;
      while (counter < 1.6f)
      {
        counter += Constants.Elapsed;
        float t = counter / 1.6f;
        transform.position = Misc.QubicEaseIn(endPosition, startPosition, t);
        Character.ShadowSprite.Transform.localScale = Misc.QubicEaseIn(Vector3.zero, shadowBeginScale, t);
        Character.ShadowSprite.Transform.localPosition = Misc.QubicEaseIn(new Vector3(Constants.TheRuby.ShadowOffset.x, -10f - Constants.TheRuby.ShadowOffset.y, 0f), shadowPosition, t);
        yield return null;
      }
      Services.CameraEffects.Impact(1.25f, 1.8f);
      ParticleSystem particles = new ParticleSystem("TitanFallImpact");
      Vector3 newPosition = Character.Collider.Center;
      newPosition.z = gameObject.transform.position.z + 1;
      newPosition.y *= -1;
      particles.Transform.position = newPosition;
    }
    // Resets the trigger group stored by Execute.
    triggerGroup.Reset();
    yield return Core.Utility.Coroutines.WaitForTime(1f);
    bobbingCoroutine = Services.CoroutineManager.StartCoroutine(Bobbing());
    moveCoroutine = Services.CoroutineManager.StartCoroutine(Move());
    // Cleared last, so Block keeps ignoring parries until the boss is fully back in its normal
    // phase.
    jumpCoroutine = null;
  }
  private void SpawnEnemy(int index, Enemy enemyPrefab, Point offset)
  {
    // Any minion still in the slot is told to exit and destroyed after 0.2 s before the slot is
    // filled again.
    if (enemies[index] != null)
    {
      enemies[index].PreExitBegin();
      Destroy(enemies[index].gameObject, 0.2f);
      enemies[index] = null;
    }
    enemies[index] = Instantiate(enemyPrefab);
    Point tilePosition = Position.ToTilePosition(spawnPosition) + offset;
    // The tile Y is flipped with -Y - 1, as in Execute. Example: a sum of (14, -5) becomes (14,
    // 4).
    tilePosition.Y = -tilePosition.Y - 1;
    enemies[index].CreateVisuals(tilePosition, Services.World.ActiveRoom);
    if (enemyPrefab is Pancake)
    {
      // Pancakes play "Move"; every other prefab plays "WalkRight".
      enemies[index].Sprite.Play("Move");
    }
    else
    {
      enemies[index].Sprite.Play("WalkRight");
    }
    enemies[index].SpawnedByBoss = true;
  }
  protected override void OnTakeDamage(int damage, Vector2 knockForce, DamageType damageType)
  {
    base.OnTakeDamage(damage, knockForce, damageType);
    // While alive, a hit pauses the wander or charge for 1.5 s. The attack hit box is removed on
    // every hit.
    if (Character.IsAlive)
    {
      pauseCoroutine = Services.CoroutineManager.StartCoroutine(PauseForAWhile());
    }
    _attackCollider.Unregister();
  }
  private IEnumerator PauseForAWhile()
  {
    // The handle is also null during the leap, so hits taken then cause no pause.
    if (moveCoroutine == null)
    {
      // dead
      yield break;
    }
    moveCoroutine.Pause();
    yield return Core.Utility.Coroutines.WaitForTime(1.5f);
    moveCoroutine.Resume();
  }
  protected override void OnBodyCollision(RectCollider self, RectCollider other)
  {
    // Only a collider whose parent carries a Bomb hurts the boss through its hurt box: 1 damage of
    // type Explosion.
    if (self == _hurtBox && other.transform.parent.GetComponent<Bomb>() != null)
    {
      Character.TakeDamage(1, Vector2.zero, DamageType.Explosion);
    }
  }
  protected override IEnumerator NormalDieEffect()
  {
    Enemy.CurrentBoss = null;
    Services.AudioManager.MusicPlayer.BossDied("FIREBOSS");
    // Holds the first death frame while the camera moves.
    sprite.PlaySingleFrame("Death", 0);
    deathAnimationRunning = false;
    if (Services.Player.IsDying)
    {
      Debug.Log("Player is dying. Aborting boss death");
      yield break;
    }
    Services.Player.BossDied = true;
    Services.WorldCamera.BossDeathCutscene(this);
    // The camera callback OnDeathCameraMovementDone releases this wait.
    while (!deathAnimationRunning)
    {
      yield return null;
    }
    Character.ShadowSprite.Visible = false;
    sprite.Play("Death");
    bool hasPlayedParticles = false;
    while (!sprite.IsDone)
    {
      // Sound and confetti fire once, when the death animation reaches frame 6.
      if (!hasPlayedParticles && sprite.GetAnimation("Death").CurrentFrame == 6)
      {
        Services.AudioManager.PlayOneShot(_diesSound);
        Transform particles = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", transform);
        particles.position += new Vector3(0.5f, -0.4f);
        Destroy(particles.gameObject, 10f);
        hasPlayedParticles = true;
      }
      yield return null;
    }
    yield return base.NormalDieEffect();
    deathAnimationRunning = false;
    // After the base effect, the flag is reset and the body is moved to the dead-enemy depth.
    Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.DeadEnemies);
  }
  public Vector2 CameraPosition
  {
    get
    {
      // The point the boss cutscenes frame, offset from the boss's position by (0.25, 0.5).
      return Position2D.Position + new Vector2(0.25f, 0.5f);
    }
  }
  public bool DeathAnimationIsRunning
  {
    get { return deathAnimationRunning; }
  }
  public bool IntroCutsceneDone
  {
    get; private set;
  }
  public void OnDeathCameraMovementDone()
  {
    deathAnimationRunning = true;
  }
  public void OnDeathCameraArrived()
  {
  }
  public void Execute(string command, World.Interfaces.ITriggerGroup triggerGroup)
  {
    if (command == "ruby_spawn_bomb")
    {
      // The bomb is placed three tiles from the arena centre's tile, with the same Y flip as
      // SpawnEnemy.
      Point tilePosition = Position.ToTilePosition(spawnPosition) + new Point(0, 3);
      tilePosition.Y = -tilePosition.Y - 1;
      bomb = Instantiate(_bombPrefab);
      bomb.CreateVisuals(tilePosition, Services.World.ActiveRoom);
      bomb.EnterTransitionEnd();
      // Its explosion starts the leap through OnBombExplode.
      bomb.OnExplode += OnBombExplode;
      Services.AudioManager.PlayOneShot(_bombAppearsSound, transform.position);
      Transform particles = Services.ParticleSystemManager.CreateParticleSystem("EnemySpawn");
      particles.localPosition = bomb.transform.position + new Vector3(0.5f, -0.5f, 0);
      Destroy(particles.gameObject, 2f);
      // Stored so that Jumping and ExitTransitionBegin can reset it.
      this.triggerGroup = triggerGroup;
    }
  }
  public override void ExitTransitionBegin()
  {
    base.ExitTransitionBegin();
    // Leaving the room resets the trigger, removes the minions and the bomb, restores the room
    // restart, cancels boss cutscenes and, if the boss is alive, stops the boss music.
    if (triggerGroup != null)
    {
      triggerGroup.Reset();
    }
    for (int i = 0; i < 3; ++i)
    {
      if (enemies[i] != null)
      {
        enemies[i].PreExitBegin();
        Destroy(enemies[i].gameObject, 0.1f);
        enemies[i] = null;
      }
    }
    if (bomb != null)
    {
      bomb.PreExitBegin();
      Destroy(bomb.gameObject, 0.1f);
    }
    Services.Player.IgnoreRestartRoom = false;
    Services.WorldCamera.CancelAllBossCutscenes();
    if (IsAlive)
    {
      Services.AudioManager.MusicPlayer.BossDied("FIREBOSS");
    }
  }
}
