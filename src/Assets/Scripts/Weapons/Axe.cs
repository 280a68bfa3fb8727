/*
 * A thrown axe projectile. Fire creates a spinning sprite, a smoke trail and a looping sound that
 * follows the axe. On a collision it damages the player if the player is among the colliders, then
 * Remove takes it out of updates, the room and collision. A coroutine then plays a 0.9 s
 * bounce-and-fade before destroying the object. Teleport marks the axe so that a later hit on the
 * player unlocks an achievement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using Core;
using Core.Collision;
using Core.Utility;


using World.Interfaces;

class Axe : Projectile
{
	[SerializeField]
	AudioSource[] _loopSound;
	[SerializeField]
	AudioSource[] _impactSound;
	[SerializeField]
	AudioSource[] _impactCharacterSound;
	
	SpriteAnimation sprite;
	ParticleSystem particles;
	float spin = 0f;
	AudioSource loopSound;
	bool hitCharacter = false;

	/// <summary>
	/// Up and Right spin one way, Down and Left the other.
	/// </summary>
	bool SpinningRight
	{
		get
		{
			return direction == Direction.Up || direction == Direction.Right;
		}
	}

	public bool HasBeenTeleported
	{
		get; private set;
	}
	
	public override void Fire(Direction direction, Vector2 position)
	{
		base.Fire(direction, position);
		
		sprite = Services.AnimationManager.CreateAnimation("Axe", transform);
		sprite.Play(SpinningRight ? "Right" : "Left");
		
		particles = new ParticleSystem("AirSmokeTrail", transform, true);
		if (this.direction == Direction.Right)
		{
			particles.Transform.localPosition = Vector3.zero;
			sprite.Transform.localPosition = Vector3.zero;
		}
		
		Create(Constants.Axe);
		loopSound = Services.AudioManager.Play(_loopSound, transform.position, AudioManager.AudioLayer.World);
		loopSound.transform.parent = transform;
		loopSound.transform.localPosition = Vector3.zero;
	}
	
	protected override void CustomLateTick()
	{
		spin += (SpinningRight ? -Constants.Axe.SpinSpeed : Constants.Axe.SpinSpeed) * Constants.Elapsed;
		sprite.Transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, spin));
	}
	
	protected override void Remove()
	{
		// Prevents a second removal from replaying the impact sound or restarting the fade.
		if (isAlive == false)
		{
			return;
		}
		
		if (hitCharacter == true)
		{
			Services.AudioManager.PlayOneShot(_impactCharacterSound, transform.position, AudioManager.AudioLayer.World);
		}
		else
		{
			Services.AudioManager.PlayOneShot(_impactSound, transform.position, AudioManager.AudioLayer.World);
		}
		
		// Destroys the AudioSource component that was parented to the axe.
		GameObject.Destroy(loopSound);

		isAlive = false;
		
		UpdateManager.Remove(this, Core.UpdateLayer.World);
		
		Services.World.ActiveRoom.RemoveObject(this);
		
		Collider.Unregister();
		
		Services.CoroutineManager.StartCoroutine(Removing());
	}
	
	IEnumerator Removing()
	{
		// Horizontal travel applies only the y part of this velocity, and vertical travel applies
		// only the x part.
		Vector2 velocity = new Vector2(-directionVector.x, directionVector.y) * 1.25f;
		if (direction == Direction.Down || direction == Direction.Up)
		{
			velocity += new Vector2(0, .5f);
		}
		Vector2 localVelocity = new Vector2(0f, 0.9f);
		
		float counter = 0f;
		
		sprite.Play(SpinningRight ? "Left" : "Right");
		particles.Emit = false;
		
		float shadowStartAlpha = shadowSprite.Alpha;
		
		// `invertedFraction` falls from 1 to 0 over 0.9 s, e.g. at counter 0.45 both the alpha and
		// the spin factor are 0.5.
		while (counter < 0.9f)
		{
			float invertedFraction = 1f - (counter / 0.9f);
			
			// Local velocity.
			Vector2 position = sprite.Transform.localPosition;
			position += new Vector2(0f, localVelocity.y) * Constants.Elapsed;
			sprite.Transform.localPosition = position;
			
			// Velocity.
			Vector2 worldPosition = transform.position;
			if (direction == Direction.Left || direction == Direction.Right)
			{
				worldPosition += new Vector2(0f, velocity.y) * Constants.Elapsed;
			}
			else
			{
				worldPosition += new Vector2(velocity.x, 0f) * Constants.Elapsed;
			}
			transform.position = worldPosition;
			
			// Shadow.
			
			localVelocity += new Vector2(0f, -5f) * Constants.Elapsed;
			
			shadowSprite.GameObject.transform.localPosition = data.ShadowOffset;
			
			// Spinning.
			spin += (SpinningRight ? Constants.Axe.SpinSpeed : -Constants.Axe.SpinSpeed) * Constants.Elapsed * 2f * invertedFraction;
			sprite.Transform.localRotation = Quaternion.Euler(new Vector3(0f, 0f, spin));
			
			// Fade.
			Color color = sprite.Color;
			color.a = invertedFraction;
			sprite.Color = color;
			shadowSprite.Alpha = invertedFraction * shadowStartAlpha;
			
			// Simulate bounce decay.
			if (sprite.Transform.localPosition.y < -.25f)
			{
				// The bounce keeps 75% of the speed, e.g. -1.2 becomes 0.9.
				localVelocity.y = -localVelocity.y * 0.75f;
			}
			
			counter += Constants.Elapsed;

			// Update depth.
			transform.position = new Vector3(transform.position.x, transform.position.y, Position2D.GetDepth(transform.position));

			yield return null;
		}

		if (sprite.IsAlive == true)
		{
			sprite.Visible = false;
			sprite.PackedSprite.Delete();
		}

		if (shadowSprite.IsAlive == true)
		{
			shadowSprite.Destroy();
		}
		
		// The delay gives the already emitted trail particles time to finish.
		GameObject.Destroy(gameObject, particles.MaxEnergy);
	}
	
	protected override void OnCollision (List<RectCollider> collidingObjects)
	{
		// Reset on every collision, so Remove picks its sound from this collision alone.
		hitCharacter = false;
		
		foreach (RectCollider collider in collidingObjects)
		{
			if ((collider.CollisionTags & Core.Collision.CollisionTags.Player) != 0)
			{
				Services.Player.Character.TakeDamage(Constants.Axe.Damage, Services.Player.Character.Collider.Center - Collider.Center, DamageType.Axe);
				
				hitCharacter = true;
				
				// Unlocked only when the axe that hits the player has been teleported.
				if (HasBeenTeleported == true)
				{
					Services.ProfileManager.GlobalProfile.UnlockAchivement(Achivement.MasterfullyExecutedFailure);
				}
				
				break;
			}
		}
		
		
		Remove();
	}

	public override void Teleport (Point tile)
	{
		HasBeenTeleported = true;
		
		Vector2 position = Core.Utility.Position.ToWorldPosition(tile);
		
		// Reuses the ice bullet's teleport offset.
		position2D.Position = position + Constants.TeleportWandTarget.IceBulletTeleportOffset;
	}

	/// <summary>
	/// The looping sound's position is converted through AudioManager.ToAudioPosition every frame
	/// after movement.
	/// </summary>
	void LateUpdate()
	{
		if (loopSound != null)
		{
			loopSound.transform.position = AudioManager.ToAudioPosition(loopSound.transform.position);
		}
	}
}
