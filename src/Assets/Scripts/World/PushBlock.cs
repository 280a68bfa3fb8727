/*
 * A pushable block that can be plain or ice. Pushable does the movement and reports back through
 * four callbacks. Spawn and Despawn hook and unhook those callbacks and the collider as a pair;
 * CreateVisuals calls Spawn at once, while the boss path splits this into BossCreate followed
 * later by BossActivate. A freeze collider turns the block to ice. A melt on an ice block waits
 * for it to stop, then removes it, and it may drop a heart.
 */
using System.Collections;
using Core;
using Core.Collision;
using Core.Utility;
using Coroutines;
using UnityEngine;
using World;
using World.Interfaces;

[RequireComponent(typeof(Position2D))]
public class PushBlock : World.Settings.PrefabListItem, IRoomObject
{
	[SerializeField]
	private RectCollider _collider;
	[SerializeField]
	private Pushable _pushable;
	[SerializeField]
	private bool _isIce;
	/// <summary>
	/// Percent chance, on the 0–100 scale used in Melting, that a melted block drops a heart; 50
	/// drops a heart about half the time.
	/// </summary>
	[SerializeField]
	private float _percentageOfHeartDrop = 50;
	[SerializeField]
	private Heart _heartPrefab;
	[SerializeField]
	private AudioSource[] _iceBreakSound;
	[SerializeField]
	private AudioSource[] _freezeSound;
	[SerializeField]
	private AudioSource[] _iceBlockStopSounds;
	[SerializeField]
	private AudioSource[] _icePushSound;
	[SerializeField]
	private AudioSource[] _pushSound;

	private AudioSource icePushLoopSound;

	private ICoroutineID meltCoroutine;
	/// <summary>
	/// The serialized ice state saved at creation; each Spawn restores it, so freezing does not
	/// persist across a despawn and respawn.
	/// </summary>
	private bool originallyIce;
	private SpriteAnimation sprite;

	public override ObjectType Type { get { return ObjectType.PushBlock; } }
	public Transform Transform { get { return transform; } }
	public Position2D Position2D { get; private set; }

	/// <summary>
	/// Setting this changes both the sprite and the Pushable's freeze state, so sprite must already
	/// exist; CreateVisuals and BossCreate create it before Spawn sets this.
	/// </summary>
	bool IsIce
	{
		get { return _isIce; }
		set
		{
			_isIce = value;

			if(_isIce)
			{
				sprite.Play("IceBlock");
				_pushable.Freeze();
			}
			else
			{
				sprite.Play("PushBlock");
				_pushable.Thaw();
			}
		}
	}

	/// <summary>
	/// Performs the same setup as CreateVisuals but leaves the block inactive until BossActivate
	/// calls Spawn.
	/// </summary>
	public void BossCreate(Point tilePosition)
	{
		Position2D = GetComponent<Position2D>();
		Position2D.AutoDepth = true;
		Position2D.TilePosition = tilePosition;

		originallyIce = _isIce;

		sprite = Services.AnimationManager.CreateAnimation("Blocks", transform);
		sprite.Play(_isIce ? "IceBlock" : "PushBlock");
	}

	public void BossActivate()
	{
		Spawn();
	}

	public void CreateVisuals(Point tilePosition, IRoom owningRoom)
	{
		Position2D = GetComponent<Position2D>();
		Position2D.AutoDepth = true;
		Position2D.TilePosition = tilePosition;

		originallyIce = _isIce;

		sprite = Services.AnimationManager.CreateAnimation("Blocks", transform);
		sprite.Play(_isIce ? "IceBlock" : "PushBlock");


		Spawn();
	}

	void Spawn()
	{
		_pushable.PushedCallback += OnPushed;
		_pushable.MovedCallback += OnMoved;
		_pushable.MeltedCallback += OnMelted;
		_pushable.StoppedCallback += OnStopped;

		// Activates Pushable on the tile under the collider's center, then resets the collider to
		// exactly one tile at the block's origin.
		_pushable.Activate(_collider.Center.ToTilePosition(), Constants.PushBlock);
		_collider.Register();
		_collider.CollisionCallback += Collided;
		_collider.Tag = this;
		_collider.transform.localPosition = Vector3.zero;
		_collider.Width = 1;
		_collider.Height = 1;

		// Assigning through the property re-applies the sprite and Pushable freeze state on each
		// spawn.
		IsIce = originallyIce;
	}

	public void DestroyVisuals(IRoom owningRoom)
	{
		Despawn();

		
		sprite.Destroy();
	}

	void Despawn()
	{
		_pushable.PushedCallback -= OnPushed;
		_pushable.MovedCallback -= OnMoved;
		_pushable.MeltedCallback -= OnMelted;
		_pushable.StoppedCallback -= OnStopped;

		_pushable.Deactivate();
		_collider.Unregister();
		_collider.CollisionCallback -= Collided;
		_collider.Tag = null;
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

	// Nothing for puzzle blocks
	public void PreExitBegin()
	{
	}

	// Nothing for puzzle blocks
	public void PreExitTick(float f)
	{
	}

	// Nothing for puzzle blocks
	public void PreExitEnd()
	{
	}

	public void ExitTransitionBegin()
	{
		_pushable.ForceStop();
	}

	public void ExitTransitionTick(float f)
	{
	}

	public void ExitTransitionEnd()
	{
	}

	void Collided(RectCollider self, RectCollider other)
	{
		// Requires every bit of CollisionTags.Freeze, unlike OldMan, which accepts any overlapping
		// bit.
		if((other.CollisionTags & CollisionTags.Freeze) == CollisionTags.Freeze)
			Freeze();
	}

	void Freeze()
	{
		if(!IsIce)
		{
			IsIce = true;
			// The sound is placed at the block's center, half a tile right of and half a tile
			// below its corner.
			Services.AudioManager.PlayOneShot(_freezeSound, transform.position + new Vector3(0.5f, -0.5f), AudioManager.AudioLayer.World);
		}
	}

	//Never used.
	void Thaw()
	{
		if(IsIce)
		{
			IsIce = false;
		}
	}

	void OnMelted()
	{
		// Plain blocks ignore melt events, and a melt already in progress is not started twice.
		if(IsIce && meltCoroutine == null)
		{
			_pushable.Stop();

			meltCoroutine = Services.CoroutineManager.StartCoroutine(Melting());
		}
	}

	/// <summary>
	/// Shows the last melt frame and drops the block below shadows, then waits until Pushable stops
	/// moving. Only then does it despawn, spawn particles, shake the camera and roll for a heart.
	/// meltCoroutine stays set until the end, so OnMelted cannot start a second melt.
	/// </summary>
	IEnumerator Melting()
	{
		sprite.PlaySingleFrame("MeltIceBlock", sprite.GetAnimation("MeltIceBlock").FrameCount - 1);

		Position2D.AutoDepth = false;
		Position2D.Depth = Constants.DepthOrder.BelowShadow;

		while(_pushable.IsMoving)
		{
			yield return null;
		}

		Services.AudioManager.PlayOneShot(_iceBreakSound, transform.position);
		Despawn();

		var particles = Services.ParticleSystemManager.CreateParticleSystem("EnemyMelt", transform);
		Position2D.Set2DPosition(particles, Position2D.Position + Constants.PushBlock.MeltOffset, Position2D.Position.y);

		Services.CameraEffects.Impact(Constants.PushBlock.DestroyShakeStrength, Constants.PushBlock.DestroyShakeNegation);

		// A roll in [0, 100) below _percentageOfHeartDrop spawns one heart at the block's center.
		var rand = Random.Range(0f, 100f);
		if(rand < _percentageOfHeartDrop)
		{
			var heart = Object.Instantiate(_heartPrefab);

			Vector3 offset = new Vector3(0.5f, -0.5f);

			heart.Create(transform.position + offset, 1);
		}

		meltCoroutine = null;
	}

	void OnPushed(Direction direction)
	{
		if(IsIce)
		{
			icePushLoopSound = Services.AudioManager.Play(_icePushSound, transform.position);

			icePushLoopSound.transform.parent = gameObject.transform;
			icePushLoopSound.transform.localPosition = new Vector3(0.5f, -0.5f, 0) + Vector3.zero;
			icePushLoopSound.loop = true;
		}
		else
		{
			// The direction vector's y is flipped to match the negated y of transform space, so
			// the sound sits one step from the center in the push direction.
			Vector3 offset = direction.GetVectorFromDirection();
			offset.y = -offset.y;
			Services.AudioManager.PlayOneShot(_pushSound, transform.position + new Vector3(0.5f, -0.5f, 0) + offset);
		}

		// While moving, the collider is inset by 0.02 on every side, making it 0.96 × 0.96;
		// OnStopped restores the full 1 × 1.
		_collider.transform.localPosition = new Vector3(0.02f, -0.02f);
		_collider.Width = 1 - 0.04f;
		_collider.Height = 1 - 0.04f;
	}

	void OnMoved(Vector2 movement)
	{
		// Pushable reports movement as deltas, which are accumulated into Position2D.
		Position2D.Position += movement;
	}

	void OnStopped(Direction direction)
	{
		if(IsIce)
		{
			// The loop sound exists only if the push started while the block was ice; it is
			// stopped and its GameObject destroyed here.
			if(icePushLoopSound != null)
			{
				icePushLoopSound.Stop();
				Destroy(icePushLoopSound.gameObject);
				icePushLoopSound = null;
			}

			Services.AudioManager.PlayOneShot(_iceBlockStopSounds, transform.position + new Vector3(0.5f, -0.5f));

		}
		_collider.transform.localPosition = Vector3.zero;
		_collider.Width = 1;
		_collider.Height = 1;
	}

	void LateUpdate()
	{
		if(icePushLoopSound != null)
		{
			icePushLoopSound.transform.position = AudioManager.ToAudioPosition(icePushLoopSound.transform.position);
		}
	}
}
