/*
 * Runs a heart pickup that pops out, falls and heals when touched. Create launches it with a
 * random velocity, builds its sprite and shadow, starts the Behaviour coroutine and adds it to the
 * active room. Behaviour animates the hop and landing, and only then registers the collider. A
 * touch from the player or a melee weapon, or leaving the room, calls Destroy, which unhooks
 * everything and stops the coroutine. The GameObject itself is removed by ActualDestroy, the
 * callback given to StartCoroutine.
 */
using System.Collections;
using Core;
using Core.Collision;
using Core.Utility;
using UnityEngine;
using Coroutines;
using World;
using World.Interfaces;

/// <summary>
/// The heart scripts execute the behaviour of a heart pickup.
/// Like an item, the object is created dynamically.
/// </summary>
internal class Heart : MonoBehaviour, IRoomObjectTransitions
{
    [SerializeField]
    private RectCollider _collider;

    [SerializeField]
    private AudioSource[] _pickupSounds;
    [SerializeField]
    private AudioSource[] _dropSounds;

    private ICoroutineID coroutine;

    private SpriteAnimation sprite, shadowSprite;

    private Vector2 velocity;

    private Vector3 shadowScale;

    public void Create(Vector3 position, float spreadFactor = 1f)
    {
        transform.position = position;

        // Example: a unit-circle sample of (0.4, -0.6) times 2.5 gives (1.0, -1.5). Y is flipped
        // to 1.5 so the heart always pops upward, and x is cut to 0.2.
        velocity = UnityEngine.Random.insideUnitCircle * 2.5f * spreadFactor;
        if (velocity.y < 0)
        {
            velocity.y = -velocity.y;
        }
        velocity.x *= 0.2f;

        sprite = Services.AnimationManager.CreateAnimation("Heart", transform);
        sprite.Play("Air");
        // The sprite starts one unit above the root and the shadow at zero scale. The hop moves
        // the sprite's local y, while the root carries the sideways drift.
        sprite.Transform.localPosition = new Vector3(0, 1, 0);

        shadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
        shadowSprite.Play("Character");
        shadowSprite.Alpha = 0.33f;
        shadowScale = new Vector3(0.33f, 0.2f, 0.33f);
        shadowSprite.Transform.localScale = Vector3.zero;
        shadowSprite.Transform.localPosition = new Vector3(0.02f, -0.105f, 0);

        coroutine = Services.CoroutineManager.StartCoroutine(Behaviour(), ActualDestroy);
        _collider.CollisionCallback += Collision;
        Services.World.ActiveRoom.AddObject(this);
    }

    public void Destroy()
    {
        Services.World.ActiveRoom.RemoveObject(this);

        _collider.CollisionCallback -= Collision;
        _collider.Unregister();
        coroutine.Stop();
    }

    public IEnumerator Behaviour()
    {
        while (sprite.Transform.localPosition.y > 0)
        {
            var pos = (Vector2)sprite.Transform.localPosition;
            pos += new Vector2(0, velocity.y) * Constants.Elapsed;
            sprite.Transform.localPosition = pos;

            Vector3 objPos = transform.position;
            objPos += new Vector3(velocity.x, 0, 0) * Constants.Elapsed;
            transform.position = objPos;

            // Gravity is 12 units per second squared, and x loses 5% every frame.
            velocity += new Vector2(0, -12f) * Constants.Elapsed;
            velocity.x *= 0.95f;

            shadowSprite.Transform.localScale = shadowScale.LinearStep(new Vector3(0.1f, 0.1f, 0.1f), sprite.Transform.localPosition.y / 1.2f);

            yield return null;
        }
        var landPos = (Vector2)sprite.Transform.localPosition;
        landPos.y = 0;
        sprite.Transform.localPosition = landPos;
        sprite.Play("Land");

        Services.AudioManager.PlayOneShot(_dropSounds, (Vector2)transform.position);

        Position2D.SetDepth(sprite.GameObject.transform, Constants.DepthOrder.BelowShadow);
        Position2D.SetDepth(shadowSprite.GameObject.transform, Constants.DepthOrder.BelowShadow - 0.005f);

        while (!sprite.IsDone)
        {
            yield return null;
        }

        sprite.Play("Idle");

        yield return null;

        // The collider is registered only after landing plus one more frame, so a heart in the air
        // cannot be picked up.
        _collider.Register();

        // Keeps the coroutine alive until Destroy stops it.
        while (true)
        {
            yield return null;
        }
    }

    private void ActualDestroy(ICoroutineID id)
    {
        // This resolves to UnityEngine.Object.Destroy, not the parameterless Destroy of this
        // class.
        Destroy(gameObject);
    }

    private void Collision(RectCollider self, RectCollider other)
    {
        if (((other.CollisionTags & CollisionTags.Player) != 0) || (other.Tag as MeleeWeapon) != null)
        {
            // Unregistering first stops a second collision from picking it up again. Health then
            // goes up by 4.
            Destroy();
            Services.Player.SetHealth(Services.Player.Health + 4);
            Services.AudioManager.PlayOneShot(_pickupSounds, (Vector2)transform.position);
            Services.CutsceneManager.Trigger(16, null, null, .05f);
        }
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
        Destroy();
    }

    public void ExitTransitionTick(float f)
    {
    }

    public void ExitTransitionEnd()
    {

    }
}
