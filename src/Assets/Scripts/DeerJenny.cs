/*
 * A boss enemy that fades in during a timed intro cutscene and then repeats one attack cycle. In
 * that cycle it summons a magic orb, charges and fires a magic ball, then sweeps two beams inward
 * onto the player. OnSpawn starts two coroutines, and OnDespawn and Stop end them. Behavior runs
 * the attacks, and Bobbing makes the sprite and staff particle float. Setting Direction moves the
 * sprite and sets the staff particle's base position, which Bobbing reads every frame. Death holds
 * on the first death frame until the camera calls OnDeathCameraArrived, which sets
 * deathAnimationRunning.
 */
using Coroutines;
using Core;
using Core.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using World.Interfaces;

public class DeerJenny : Enemy, IBlockableEnemy, IBoss
{
	[SerializeField]
	private MagicOrb _magicOrbPrefab;

	[SerializeField]
	private DeerJennyMagicBall _magicBulletPrefab;

	[SerializeField]
	private UnityEngine.ParticleSystem _staffParticle;

	[SerializeField]
	private AudioSource[] _stickDeflectSounds;

	[SerializeField]
	private AudioSource[] _swordDeflectSounds;

	[SerializeField]
	private Beam _beamPrefab;

	/// <summary>
	/// Behavior indexes this with Random.Range(0, 7), whose int upper bound is exclusive, so it
	/// needs at least seven entries (indices 0 to 6).
	/// </summary>
	[SerializeField]
	private Vector2[] _magicOffset;

	[SerializeField]
	private UnityEngine.ParticleSystem _ballParticle;

	[SerializeField]
	private AudioSource _introFlashSound;

	[SerializeField]
	private AudioSource _fadingInSound;

	[SerializeField]
	private AudioSource _beamSpawnSound;

	[SerializeField]
	private AudioSource _beamSound;

	[SerializeField]
	private AudioSource _beamDissapearSound;

	[SerializeField]
	private AudioSource[] _summonOrbSound;

	[SerializeField]
	private AudioSource[] _bulletChargeSound;

	[SerializeField]
	private AudioSource[] _shootBulletSound;

	[SerializeField]
	private AudioSource _spawnStaticFireSound;

	[SerializeField]
	private AudioSource _diesSound;

	private SpriteAnimation sprite;

	/// <summary>
	/// Written by OffsetChildren and read every frame by Bobbing, which adds the vertical bob to
	/// it.
	/// </summary>
	private Vector3 staffParticlePosition = Vector3.zero;

	private Transform blockTransform;

	private UnityEngine.ParticleSystem blockParticles;

	private ICoroutineID behaviorCoroutine;

	private ICoroutineID bobbingCoroutine;

	/// <summary>
	/// Each beam phase creates a new looping instance of the beam sound and destroys its GameObject
	/// when the sweep ends.
	/// </summary>
	private AudioSource beamSound;

	private MagicOrb currentMagicOrb;

	/// <summary>
	/// Created in CreateVisuals with exactly two entries; Tick, OnDespawn and Stop index 0 and 1
	/// directly.
	/// </summary>
	private Beam[] beam;

	private Direction _direction;

	private bool deathAnimationRunning;

	public override World.ObjectType Type
	{
		get
		{
			return World.ObjectType.DeerJenny;
		}
	}

	public bool CanBlock
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// The setter also calls OffsetChildren, so every change of facing moves the sprite and staff
	/// particle to match.
	/// </summary>
	private Direction Direction
	{
		get
		{
			return this._direction;
		}
		set
		{
			this._direction = value;
			this.OffsetChildren(this._direction);
		}
	}

	public override void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		base.CreateVisuals(tilePosition, owningRoom);
		this.sprite = Services.AnimationManager.CreateAnimation("DeerJenny", base.transform);
		this.Set(Constants.DeerJenny, this.sprite.GameObject, false);
		// Two beams are parented to the boss at its origin and start pointing along +x with length
		// capped at 10. They collide with the player and with solids.
		this.beam = new Beam[2];
		for (int i = 0; i < 2; i++)
		{
			this.beam[i] = UnityEngine.Object.Instantiate<Beam>(this._beamPrefab);
			this.beam[i].transform.parent = base.transform;
			this.beam[i].transform.localPosition = Vector3.zero;
			this.beam[i].SetDirection(new Vector2(1f, 0f));
			this.beam[i].SetMaxLength(10f);
			this.beam[i].CollisionTags = Core.Collision.CollisionTags.Player | Core.Collision.CollisionTags.Solid;
		}
		// NormalDieEffect clears this again.
		Enemy.CurrentBoss = this;
	}

	public override void Initialize()
	{
		base.Initialize();
		this.sprite.Play("Right");
		this._staffParticle.transform.parent = base.gameObject.transform;
		// The boss starts fully transparent with the staff emission off; Spawn fades it in.
		this._staffParticle.enableEmission = false;
		this.sprite.Alpha = 0f;
	}

	protected override IEnumerator Spawn()
	{
		Services.AudioManager.MusicPlayer.StopAllMusic(false);
		this.IntroCutsceneDone = false;
		Services.WorldCamera.BossIntroCutscene(this);
		// The timeline runs a 3 s wait, then four overlay flashes over about 2 s, then a 4 s
		// fade-in. IntroCutsceneDone is set 2 s after the fade, and OnSpawn runs 1.5 s after that.
		yield return Core.Utility.Coroutines.WaitForTime(3f, UpdateLayer.Core);
		Services.AudioManager.PlayOneShot(this._introFlashSound, AudioManager.AudioLayer.World, 0f, null, 0f);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
		yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Core);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.2f);
		yield return Core.Utility.Coroutines.WaitForTime(1.6f, UpdateLayer.Core);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.1f);
		yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Core);
		Services.PostProcessCamera.Overlay.Flash(2f, 0.3f);
		Services.AudioManager.PlayOneShot(this._fadingInSound, AudioManager.AudioLayer.World, 0f, null, 0f);
		this.Direction = Direction.NorthEast;
		this.sprite.Play(this.Direction.ToString());
		float counter = 0f;
		this.Character.ShadowSprite.Visible = true;
		// The shadow's configured alpha is saved so the fade scales toward it and restores it
		// exactly. At counter 2 the sprite alpha is 0.5 and the shadow alpha is half the saved
		// value.
		float shadowAlpha = this.Character.ShadowSprite.Alpha;
		this.Character.ShadowSprite.Alpha = 0f;
		while (counter < 4f)
		{
			counter += Constants.Elapsed;
			this.sprite.Alpha = counter / 4f;
			this.Character.ShadowSprite.Alpha = this.sprite.Alpha * shadowAlpha;
			yield return null;
		}
		this.Character.ShadowSprite.Alpha = shadowAlpha;
		this.sprite.Alpha = 1f;
		yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.Core);
		Services.CutsceneManager.Trigger(11, this.Character.Collider.Center, string.Empty, 0f, true, true);
		yield return Core.Utility.Coroutines.WaitForTime(0.75f, UpdateLayer.Core);
		Services.AudioManager.MusicPlayer.BossSpawn("PORTALBOSS");
		yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.Core);
		this.IntroCutsceneDone = true;
		yield return Core.Utility.Coroutines.WaitForTime(1.5f, UpdateLayer.Core);
		this.OnSpawn();
		this.spawnCoroutine = null;
		yield break;
	}

	public override void Cleanup()
	{
		base.Cleanup();
		this.sprite.Destroy();
	}

	protected override void OnSpawn()
	{
		base.OnSpawn();
		// OnDespawn and Stop dereference both handles without checks, so they expect this method
		// to have run. IgnoreRestartRoom stays set until ExitTransitionBegin clears it.
		this.behaviorCoroutine = Services.CoroutineManager.StartCoroutine(this.Behavior(), null, CoroutineLayer.Default);
		this.bobbingCoroutine = Services.CoroutineManager.StartCoroutine(this.Bobbing(), null, CoroutineLayer.Default);
		Services.Player.IgnoreRestartRoom = true;
	}

	protected override void OnDespawn()
	{
		base.OnDespawn();
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		this.behaviorCoroutine.Stop();
		this.behaviorCoroutine = null;
		this._staffParticle.Stop();
		if (this.currentMagicOrb != null)
		{
			this.currentMagicOrb.Destroy();
			this.currentMagicOrb = null;
		}
		// This is always true after CreateVisuals, which makes the array length 2.
		if (this.beam.Length > 0)
		{
			this.beam[0].Hide();
			this.beam[1].Hide();
		}
		if (this.beamSound != null)
		{
			this.beamSound.Stop();
		}
	}

	public override void Stop()
	{
		base.Stop();
		this.bobbingCoroutine.Stop();
		this.bobbingCoroutine = null;
		this.behaviorCoroutine.Stop();
		this.behaviorCoroutine = null;
		if (this.currentMagicOrb != null)
		{
			this.currentMagicOrb.Destroy();
			this.currentMagicOrb = null;
		}
		if (this.beam.Length > 0)
		{
			this.beam[0].Hide();
			this.beam[1].Hide();
		}
		if (this.beamSound != null)
		{
			this.beamSound.Stop();
		}
	}

	/// <summary>
	/// Each endless pass waits 2 s, then summons an orb, charges and fires a ball, waits 6 s, and
	/// removes the orb. It then waits 2 s more, sweeps the beams for 3.5 s, and faces NorthEast
	/// again.
	/// </summary>
	private IEnumerator Behavior()
	{
		while (true)
		{
			yield return Core.Utility.Coroutines.WaitForTime(2f, UpdateLayer.Core);
			Services.AudioManager.PlayOneShot(this._summonOrbSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			Services.AudioManager.PlayOneShot(this._spawnStaticFireSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			Vector3 orbPosition = base.transform.position + (Vector3)this._magicOffset[UnityEngine.Random.Range(0, 7)];
			UnityEngine.ParticleSystem loadParticle = Services.ParticleSystemManager.CreateParticleSystem("LoadMagicOrb", null).GetComponent<UnityEngine.ParticleSystem>();
			loadParticle.transform.position = orbPosition;
			loadParticle.Play(true);
			this.sprite.Play("Ultra");
			while (!this.sprite.IsDone)
			{
				yield return null;
			}
			loadParticle.Stop();
			// The load particle GameObject is destroyed after a delay equal to the system's
			// current playback time.
			UnityEngine.Object.Destroy(loadParticle.gameObject, loadParticle.time);
			this.currentMagicOrb = UnityEngine.Object.Instantiate(this._magicOrbPrefab, orbPosition, base.transform.rotation);
			this._ballParticle.transform.localScale = Vector3.zero;
			this._staffParticle.Play(true);
			// Play(true) starts the staff system with its children, and Stop(false) stops only the
			// root system.
			this._staffParticle.Stop(false);
			// Taking the random int modulo 4 gives 0 to 3, so one of the first four Direction
			// values is picked.
			this.Direction = (Direction)(UnityEngine.Random.Range(0, int.MaxValue) % 4);
			this.sprite.Play(this.Direction.ToString());
			yield return null;
			Services.AudioManager.PlayOneShot(this._bulletChargeSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			float time = 3.8f;
			float counter = 0f;
			// The counter is clamped so the last step uses t exactly 1, which leaves the ball at
			// its full 1.8 start size.
			while (counter < time)
			{
				counter += Constants.Elapsed;
				if (counter > time)
				{
					counter = time;
				}
				float t = counter / time;
				this._ballParticle.startSize = Misc.SmoothStep(0f, 1.8f, t);
				yield return null;
			}
			this._staffParticle.Stop(true);
			this._ballParticle.Play(true);
			yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Core);
			this.sprite.Play("Attack" + this.Direction.ToString());
			yield return Core.Utility.Coroutines.WaitForTime(0.2f, UpdateLayer.Core);
			Services.AudioManager.PlayOneShot(this._shootBulletSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			this._ballParticle.Stop(true);
			Vector2 center = this.Character.Collider.Center;
			DeerJennyMagicBall magicBullet = UnityEngine.Object.Instantiate<DeerJennyMagicBall>(this._magicBulletPrefab, center, base.transform.rotation);
			// The ball is instantiated at the collider centre but fired from a point 0.35 above
			// it.
			magicBullet.Fire(this.Direction, new Vector2(center.x, center.y + 0.35f));
			while (!this.sprite.IsDone)
			{
				yield return null;
			}
			this.sprite.Play(this.Direction.ToString());
			yield return Core.Utility.Coroutines.WaitForTime(6f, UpdateLayer.Core);
			if (this.currentMagicOrb != null)
			{
				this.currentMagicOrb.Destroy();
				this.currentMagicOrb = null;
			}
			yield return Core.Utility.Coroutines.WaitForTime(2f, UpdateLayer.Core);
			Services.AudioManager.PlayOneShot(this._beamSpawnSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			this.sprite.Play("BeamStart");
			// These four yields give BeamStart four frames on screen before the looping beam
			// animation starts.
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			this.sprite.Play("Beam");
			// The aim is sampled once here, so the sweep converges on where the player stood at
			// this moment and does not track them.
			Vector2 toPlayer = (Services.Player.transform.position - base.transform.position).normalized;
			// Crossing with +z and -z gives the two perpendiculars. For toPlayer (1,0), right is
			// (0,-1) and left is (0,1), so the beams start at right angles on either side of the
			// player.
			Vector2 right = Vector3.Cross(toPlayer, new Vector3(0f, 0f, 1f));
			Vector2 left = Vector3.Cross(toPlayer, new Vector3(0f, 0f, -1f));
			this.beam[0].SetDirection(right);
			this.beam[1].SetDirection(left);
			this.beam[0].Show();
			this.beam[1].Show();
			this.beamSound = Services.AudioManager.Play(this._beamSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			this.beamSound.loop = true;
			yield return Core.Utility.Coroutines.WaitForTime(0.5f, UpdateLayer.Core);
			counter = 0f;
			time = 3f;
			// Each beam is lerped from its side toward toPlayer and renormalised. In the example
			// above, t = 0.5 gives (0.5,-0.5), which normalises to about (0.707,-0.707), 45
			// degrees from the target.
			while (counter < time)
			{
				counter += Constants.Elapsed;
				float t = counter / time;
				this.beam[0].SetDirection(Vector2.Lerp(right, toPlayer, t).normalized);
				this.beam[1].SetDirection(Vector2.Lerp(left, toPlayer, t).normalized);
				yield return null;
			}
			// This snaps both beams exactly onto the target, because the loop's last step can
			// overshoot t = 1.
			this.beam[0].SetDirection(toPlayer);
			this.beam[1].SetDirection(toPlayer);
			this.beamSound.Stop();
			UnityEngine.Object.Destroy(this.beamSound.gameObject);
			Services.AudioManager.PlayOneShot(this._beamDissapearSound, AudioManager.AudioLayer.World, 0f, null, 0f);
			yield return Core.Utility.Coroutines.WaitForTime(0.1f, UpdateLayer.Core);
			this.sprite.Play("BeamStart");
			yield return null;
			yield return null;
			yield return null;
			yield return null;
			this.beam[0].Hide();
			this.beam[1].Hide();
			this.Direction = Direction.NorthEast;
			this.sprite.Play(this.Direction.ToString());
			yield return null;
		}
	}

	/// <summary>
	/// The beams are not updated on their own; they only advance through these calls.
	/// </summary>
	public override void Tick()
	{
		base.Tick();
		this.beam[0].Tick();
		this.beam[1].Tick();
	}

	/// <summary>
	/// The phase grows by 2 radians per second and wraps at 2π, which gives a bob period of about
	/// 3.14 s and an amplitude of 0.125. The staff particle gets the same offset so it stays on the
	/// staff.
	/// </summary>
	private IEnumerator Bobbing()
	{
		float counter = 0f;
		// The baseline is captured once; this stays valid because OffsetChildren only rewrites x
		// and keeps the current y.
		float startY = this.sprite.Transform.localPosition.y;
		while (true)
		{
			counter += Constants.Elapsed * 2f;
			if (counter > Mathf.PI * 2f)
			{
				counter -= Mathf.PI * 2f;
			}
			Vector3 localPosition = this.sprite.Transform.localPosition;
			float sin = Mathf.Sin(counter) * 0.125f;
			localPosition.y = startY + sin;
			this.sprite.Transform.localPosition = localPosition;
			this._staffParticle.transform.localPosition = new Vector3(this.staffParticlePosition.x, this.staffParticlePosition.y + sin, this.staffParticlePosition.z);
			yield return null;
		}
	}

	public void Block()
	{
		// A new spark is created only when none exists yet or the previous one has finished
		// playing, so rapid hits do not stack effects or sounds.
		if (this.blockTransform == null || (this.blockParticles != null && !this.blockParticles.isPlaying))
		{
			this.blockTransform = Services.ParticleSystemManager.CreateParticleSystem("BlockSpark", base.transform);
			this.blockParticles = this.blockTransform.GetComponentInChildren<UnityEngine.ParticleSystem>();
			// The stick deflect sounds play when the player holds the stick; any other weapon uses
			// the sword sounds.
			Services.AudioManager.PlayOneShot((Services.Player.CurrentWeapon != Services.Player.Stick) ? this._swordDeflectSounds : this._stickDeflectSounds, base.transform.position, AudioManager.AudioLayer.World, 0f, null, 0f);
		}
	}

	private void OffsetChildren(Direction direction)
	{
		// NorthEast uses sprite x 0.6 and the other three cases use 0.5. Any Direction value not
		// listed leaves both positions unchanged.
		switch (direction)
		{
		case Direction.NorthEast:
			this.sprite.Transform.localPosition = new Vector2(0.6f, this.sprite.Transform.localPosition.y);
			this.staffParticlePosition = new Vector3(1.24f, 1.12f, -0.1f);
			break;
		case Direction.SouthEast:
			this.sprite.Transform.localPosition = new Vector2(0.5f, this.sprite.Transform.localPosition.y);
			this.staffParticlePosition = new Vector3(0.82f, 0.98f, -0.1f);
			break;
		case Direction.NorthWest:
			this.sprite.Transform.localPosition = new Vector2(0.5f, this.sprite.Transform.localPosition.y);
			this.staffParticlePosition = new Vector3(0.078f, 0.98f, -0.1f);
			break;
		case Direction.SouthWest:
			this.sprite.Transform.localPosition = new Vector2(0.5f, this.sprite.Transform.localPosition.y);
			this.staffParticlePosition = new Vector3(-0.12f, 1.15f, -0.1f);
			break;
		}
	}

	protected override IEnumerator NormalDieEffect()
	{
		Enemy.CurrentBoss = null;
		Services.AudioManager.MusicPlayer.BossDied("PORTALBOSS");
		this.sprite.PlaySingleFrame("Death", 0);
		this.Character.ShadowSprite.Visible = false;
		// The flag is reset here so the loop below waits for a fresh OnDeathCameraArrived call
		// from the camera's death cutscene.
		this.deathAnimationRunning = false;
		if (Services.Player.IsDying)
		{
			Debug.Log("Player is dying. Aborting boss death");
			// In this case the early exit skips the death animation and the base death effect.
			yield break;
		}
		Services.Player.BossDied = true;
		Services.WorldCamera.BossDeathCutscene(this);
		while (!this.deathAnimationRunning)
		{
			yield return null;
		}
		this.sprite.Play("Death");
		bool hasPlayedParticles = false;
		Services.AudioManager.PlayOneShot(this._diesSound, AudioManager.AudioLayer.World, 0.325f, null, 0f);
		while (!this.sprite.IsDone)
		{
			// The flag makes the confetti spawn only once, even if frame 9 lasts several ticks.
			// The confetti is destroyed 10 s later.
			if (!hasPlayedParticles && this.sprite.GetAnimation("Death").CurrentFrame == 9)
			{
				Transform particle = Services.ParticleSystemManager.CreateParticleSystem("BossConfetti", base.transform);
				particle.position += new Vector3(0.5f, -0.4f);
				UnityEngine.Object.Destroy(particle.gameObject, 10f);
				hasPlayedParticles = true;
			}
			yield return null;
		}
		// The base death effect runs only after the full death animation. The sprite is then
		// hidden and the flag cleared, so DeathAnimationIsRunning reads false afterwards.
		yield return base.NormalDieEffect();
		this.deathAnimationRunning = false;
		this.sprite.Alpha = 0f;
		yield break;
	}

	public Vector2 CameraPosition
	{
		get
		{
			// The camera is aimed 0.25 right of and 0.25 above the boss's position.
			return this.Position2D.Position + new Vector2(0.25f, 0.25f);
		}
	}

	public bool IntroCutsceneDone { get; private set; }

	public bool DeathAnimationIsRunning
	{
		get
		{
			return this.deathAnimationRunning;
		}
	}

	public void OnDeathCameraMovementDone()
	{
	}

	public void OnDeathCameraArrived()
	{
		// This releases the wait loop in NormalDieEffect.
		this.deathAnimationRunning = true;
	}

	public override void ExitTransitionBegin()
	{
		// Leaving the room undoes OnSpawn's IgnoreRestartRoom and cancels any running boss
		// cutscene. If the boss is still alive, the music player is also told the boss died.
		Services.Player.IgnoreRestartRoom = false;
		Services.WorldCamera.CancelAllBossCutscenes();
		if (this.IsAlive)
		{
			Services.AudioManager.MusicPlayer.BossDied("PORTALBOSS");
		}
	}
}
