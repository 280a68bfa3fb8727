/*
 * Projectile that flies with a looping sound and a particle trail, damages the player on contact,
 * and can hurt a boss once it has been reflected or teleported. Fire starts the particles and the
 * loop sound. OnCollision damages the first player or boss in the list and then calls Remove in
 * every case. Remove stops emission, lets the emitted particles finish and ends the loop sound.
 */
using Core;
using Core.Collision;
using Core.Utility;
using System.Collections.Generic;
using UnityEngine;

class DeerJennyMagicBall : Projectile
{
    [SerializeField]
    private AudioSource[] _hitPlayerSounds;

    [SerializeField]
    private AudioSource[] _hitBossSounds;

    [SerializeField]
    private AudioSource _despawnSound;

    [SerializeField]
    private AudioSource _loopSound;

    [SerializeField]
    private AudioSource _teleportSound;

    UnityEngine.ParticleSystem particles;

    public override void Fire(Direction direction, Vector2 position)
	{
        base.Fire(direction, position);

        // particles is looked up only here, so Remove needs Fire to have run first.
        particles = GetComponentInChildren<UnityEngine.ParticleSystem>();

        Create(Constants.DeerJennyMagicBall);

        particles.enableEmission = true;
        // Play returns the source that is actually playing; storing it over the serialized field
        // lets Remove stop and destroy that instance.
        _loopSound = Services.AudioManager.Play(_loopSound, AudioManager.AudioLayer.World);
        _loopSound.loop = true;
	}

    protected override void Remove()
    {
        base.Remove();

        particles.enableEmission = false;
        // The object lives on for one particle start lifetime so particles already emitted can
        // fade out.
        Destroy(gameObject, particles.startLifetime);
        Services.AudioManager.PlayOneShot(_despawnSound, AudioManager.AudioLayer.World);

        _loopSound.Stop();
        Destroy(_loopSound.gameObject);
    }

    protected override void OnCollision(List<RectCollider> collidingObjects)
    {
        foreach (var obj in collidingObjects)
        {
            if ((obj.CollisionTags & CollisionTags.Player) > 0)
            {
                Services.Player.Character.TakeDamage(
                    Constants.DeerJennyMagicBall.Damage, 
                    Services.Player.Character.Collider.Center - Collider.Center, 
                    DamageType.Misc);

                Services.AudioManager.PlayOneShot(_hitPlayerSounds, AudioManager.AudioLayer.World);

                break;
            }
            else if ((obj.CollisionTags & CollisionTags.Boss) > 0)
            {
                (obj.Tag as Character).TakeDamage(1, Vector2.zero, DamageType.Bump);
                Services.AudioManager.PlayOneShot(_hitBossSounds, AudioManager.AudioLayer.World);
                break;
            }
        }

        Remove();
    }

    protected override void OnReflect()
    {
        // Boss is added to the tags this collider checks, so after reflection the ball can hit the
        // boss that fired it.
        Collider.CollidesWithTags |= CollisionTags.Boss;
    }

    public override void Teleport(Point tile)
    {
        Vector2 anchor = tile.ToWorldPosition() + new Vector2(0.5f, 0.05f);
        position2D.Position = anchor;

        Collider.CollidesWithTags |= CollisionTags.Boss;

        Services.AudioManager.PlayOneShot(_teleportSound, AudioManager.AudioLayer.World);
    }
}
