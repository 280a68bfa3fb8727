/*
 * A 2D actor component that holds per-type data, health, timed invincibility and knockback, moves
 * its body collider through the collision system, and drives a shadow sprite and an alpha flicker
 * on its drawn sprites. Set must run before ticking, moving or taking damage, since it binds the
 * data, drawer object and sprite list those paths read; Cleanup tears down what Set and
 * CreateShadow built. A move goes from Move to MoveStep, which on a blocked step slides per axis
 * with SnapToEdges and, for gliding characters, recurses through GlideAroundCorner. TakeDamage can
 * start the Knock coroutine, which also moves through MoveStep, and the flicker coroutine; Tick
 * counts invincibility down and stops the flicker once it runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Input;
using Core;
using Core.ConstantTypes;
using Core.Collision;
using Core.Utility;
using World;
using Coroutines;


/// <summary>
/// Position2D is required because Awake fetches it and Position, depth and feet conversions all go
/// through it.
/// </summary>
[RequireComponent(typeof(Position2D))]
public class Character : MonoBehaviour, IUpdatable, ITeleportable {
	[SerializeField] private RectCollider _bodyCollider = null;
	[SerializeField] private bool _canBeTeleported = true;

	/// <summary>
	/// Assigned by Set; every data-backed property below reads it, so they are only meaningful
	/// after Set.
	/// </summary>
	public Core.ConstantTypes.Character Data { get; protected set; }
    public int StartingHealth { get { return Data.StartingHealth; } }
    public bool IsKnockable { get { return Data.IsKnockable; } }
    public bool CanGlide { get { return Data.CanGlide; } }
	public float KnockTime { get { return Data.KnockTime; } }
	public float MoveSpeed { get { return Data.MoveSpeed; } }
	public Vector2 FeetOffset { get { return Data.FeetOffset; } }
	public float InvincibleTime { get { return Data.InvincibleTime; } }
	public Vector2 ShadowOffset { get { return Data.ShadowOffset; } }
	public bool ShouldDieOverSpikes { get { return Data.ShouldDieOverSpikes; } }
    public bool CanBeTeleported { get { return _canBeTeleported; } }

	public SpriteAnimation ShadowSprite { get; private set; }
	public Vector2 Position {
        get { return position2D.Position; }
        set { position2D.Position = value; }
    }

    /// <summary>
    /// Plain offset from Position, without the 1/96 adjustment GetFeetPosition applies to
    /// non-tile-based characters; LateTick uses this one for depth sorting.
    /// </summary>
    public Vector2 FeetPosition {
        get { return new Vector2(position2D.Position.x + FeetOffset.x, position2D.Position.y + FeetOffset.y); }
    }

    /// <summary>
    /// Uses the collider's size, not tile size, to find the middle of the body.
    /// </summary>
    public Vector2 Center { get { return Position + new Vector2(Collider.Width / 2f, Collider.Height / 2f); } }
    public int UpdateOrder { get{return Constants.UpdateOrder.Character;} }
    public int StartOrder { get{return Constants.StartupOrder.Character;} }
    public int Health { get; set; }
    public bool IsAlive { get { return Health > 0; } }
	/// <summary>
	/// Toggles the drawer object and the shadow together, so it needs both Set and a created
	/// shadow.
	/// </summary>
	public bool IsVisible
	{
		get
		{
			return drawerGameObject.active;
		}
		set
		{
			drawerGameObject.active = value;
			ShadowSprite.Visible = value;
		}
	}
    public RectCollider Collider { get { return _bodyCollider;} }
	/// <summary>
	/// This is only the timed window after a hit; the permanent Data.IsInvincible flag is checked
	/// separately in TakeDamage.
	/// </summary>
	public bool IsInvincible { get { return invincibleCounter > 0; } }
	/// <summary>
	/// Relies on the completion callback passed in TakeDamage clearing knockCoroutine when the
	/// knockback ends.
	/// </summary>
	public bool IsKnocked { get { return knockCoroutine != null; } }
    public object Owner { get; private set; }

    public float ShadowDefaultAlpha { get; private set; }

	public event DeathCallback DeathCallback;
	public event TakeDamageCallback TakeDamageCallback;
	public event KnockbackStartCallback KnockbackStartCallback;
	public event KnockbackEndCallback KnockbackEndCallback;
	public event InvincibleStartCallback InvincibleStartCallback;
	public event InvincibleEndCallback InvincibleEndCallback;
	public event TeleportCallback TeleportCallback;
	public event BurnedCallback BurnedCallback;
	
	private void Awake() {
		position2D = GetComponent<Position2D>();
    }

	/// <summary>
	/// The shadow is parented to this transform and its starting alpha is stored before it is
	/// hidden; Set calls this whenever no shadow exists, so a Set after Cleanup rebuilds it.
	/// </summary>
	public void CreateShadow() {
		ShadowSprite = Services.AnimationManager.CreateAnimation("ShadowBlob", transform);
		ShadowSprite.Play("Character");
        ShadowDefaultAlpha = ShadowSprite.Alpha;
		ShadowSprite.Visible = false;
	}

	public void Initialize() {
	}

    public void Cleanup()
    {
        ShadowSprite.Destroy();
		ShadowSprite = null;

		// Cancelled with the callback so listeners see invincibility end before the handles and
		// sprite list are cleared.
		CancelFlickering(true);

		knockCoroutine.Stop();

		flickerCoroutine = null;	
		knockCoroutine = null;	

		// Destroys the materials Set collected from the drawer's renderers, then empties the list.
		foreach (var flickerCollection in sprites)
			Destroy(flickerCollection.FlickerMaterial);
		sprites.Clear();
    }

    /// <summary>
    /// Invincibility counts down by one frame of Constants.Elapsed per call; with InvincibleTime 1
    /// and Elapsed 1/60 that is about 60 ticks. Once the counter reaches zero, a flicker still
    /// running is cancelled with the end callback.
    /// </summary>
    public void Tick()
    {
		//update counters
		if (IsInvincible) {
			invincibleCounter -= Constants.Elapsed;
		}
		else if (flickerCoroutine != null)
		{
			CancelFlickering(true);
		}
	}

	/// <summary>
	/// Binds data, drawer and owner, and gathers PackedSprites from the drawer and its direct
	/// children only (grandchildren are not scanned), recording each material's current alpha as
	/// the base value flicker scales.
	/// </summary>
	public void Set(Core.ConstantTypes.Character characterData, GameObject drawerObject, object owner, bool isTileBased = false) {
        this.isTileBased = isTileBased;

		if (ShadowSprite == null)
			CreateShadow();

        Owner = owner;
        Data = characterData;
		drawerGameObject = drawerObject;

		sprites = new List<FlickerCollection>();
		foreach (var spr in drawerObject.GetComponents<PackedSprite>()) {
			FlickerCollection collection = new FlickerCollection();
			collection.PackedSprite = spr;
			collection.FlickerMaterial = spr.gameObject.GetComponent<Renderer>().material;
			collection.Alpha = collection.FlickerMaterial.color.a;
			sprites.Add(collection);
		}
		for (int i=0; i<drawerObject.transform.childCount; i++) {
			foreach (var spr in drawerObject.transform.GetChild(i).GetComponents<PackedSprite>()) {
				FlickerCollection collection = new FlickerCollection();
				collection.PackedSprite = spr;
				collection.FlickerMaterial = spr.gameObject.GetComponent<Renderer>().material;
				collection.Alpha = collection.FlickerMaterial.color.a;
				sprites.Add(collection);
			}
		}

		ShadowSprite.GameObject.transform.localPosition = ShadowOffset;
		ShadowSprite.GameObject.transform.localScale = characterData.ShadowScale;
		Position2D.SetDepth(ShadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);

		// Re-anchors the character so its feet land half a tile right and up from the current
		// Position.
		Vector2 center = Position + new Vector2(Constants.Tile.Width / 2f, Constants.Tile.Height / 2f);
		SetFeetPosition(center);

		// Health is reset on every Set, and the collider is tagged with this character.
		Health = StartingHealth;
		_bodyCollider.Tag = this;
    }

	/// <summary>
	/// The IsAlive guard keeps Die and its callback from firing twice.
	/// </summary>
	public void Kill() {
		if (IsAlive) {
			Health = 0;
			Die();
			CancelFlickering(true);
			knockCoroutine.Stop();
		}
	}
	
	/// <summary>
	/// Fire damage is dropped entirely when BurnedCallback returns true; with several handlers, C#
	/// uses the last handler's result.
	/// </summary>
	public void TakeDamage(int amount, Vector2 force, DamageType damageType) {
		if (damageType == DamageType.Fire && BurnedCallback != null && BurnedCallback())
			return;

	    // Damage is ignored while timed-invincible, data-invincible or already dead.
	    if (!IsInvincible && !Data.IsInvincible && IsAlive) {
			Health -= amount;

			if (TakeDamageCallback != null)
				TakeDamageCallback(amount, force, damageType);

			if (IsKnockable) {
				// Any running knockback is stopped and replaced; the completion lambda clears the
				// handle so IsKnocked turns false.
				knockCoroutine.Stop();
                knockCoroutine = Services.CoroutineManager.StartCoroutine(Knock(force), id => knockCoroutine = null);
			}

			if (Health <= 0) {
				Die();
			}
			else {
			    // Survivors get a fresh invincibility window, e.g. health 3 hit for 1 leaves 2 and
			    // resets the counter to InvincibleTime. The flicker and InvincibleStartCallback
			    // start only when no flicker is running.
			    invincibleCounter = InvincibleTime;
                if(flickerCoroutine == null)
                {
                    flickerCoroutine = Services.CoroutineManager.StartCoroutine(InvincibleFlicker(), EndInvincibleFlicker);
                    if(InvincibleStartCallback != null)
                        InvincibleStartCallback();
                }
            }
		}
	}

	public void LateTick() {
		// Depth is derived from the feet each frame; an exception here is logged with the object's
		// name and swallowed so the frame continues.
		if (position2D.AutoDepth) {
            try
            {
                position2D.Depth = Position2D.GetDepth(FeetPosition);
            }
            catch
            {
                Debug.Log(gameObject.name);
            }   //This is a hack
        }
        // The shadow's depth is reapplied every frame so it stays at the shadow layer as the
        // body's depth changes.
        Position2D.SetDepth(ShadowSprite.GameObject.transform, Constants.DepthOrder.Shadow);
    }

	/// <summary>
	/// Inverse of FeetPosition, without the 1/96 adjustment.
	/// </summary>
	public Vector2 CalculatePosition(Vector2 feetPosition) {
		return feetPosition - FeetOffset;
	}

	/// <summary>
	/// Non-tile-based characters subtract an extra 1/96 in y, which GetFeetPosition adds back so
	/// the two round-trip. Example: feet (5,5) with FeetOffset (0.5,1) gives Position (4.5, 4 -
	/// 1/96).
	/// </summary>
	public void SetFeetPosition(Vector2 position) {
        if (isTileBased)
            Position = position - FeetOffset;
        else
            Position = position - FeetOffset - new Vector2(0, 1f / 96);
	}

	public Vector2 GetFeetPosition() {
        if (!isTileBased)
            return Position + FeetOffset + new Vector2(0, 1f / 96);

		return Position + FeetOffset;
	}

	/// <summary>
	/// A speed of 0 means use MoveSpeed, so an explicit zero speed cannot be requested.
	/// </summary>
	public bool Move(Direction direction, float moveSpeed = 0) {
		if (moveSpeed == 0)
			moveSpeed = MoveSpeed;

		return Move(direction.GetVectorFromDirection(), moveSpeed);
	}

    /// <summary>
    /// The direction is not normalized here, so its length scales the step.
    /// </summary>
    public bool Move(Vector2 direction, float moveSpeed = 0) {
        if (moveSpeed == 0)
            moveSpeed = MoveSpeed;

        return MoveStep(direction * moveSpeed * Constants.Elapsed);
    }

	/// <summary>
	/// A zero step counts as success. A blocked step is slid per axis, x first and then y from the
	/// updated position, so a diagonal into a wall keeps its free component. maxRecursion bounds
	/// the MoveStep/GlideAroundCorner chain: starting at 8, gliding is tried at levels 8 down to 0,
	/// nine times at most.
	/// </summary>
	private bool MoveStep(Vector2 step, int maxRecursion = 8) {
		if (step == Vector2.zero)
			return true;
		Vector2 movementVector = step;
		Vector2 nextPosition = Position + movementVector;
		bool result = false;
		// Handed to the collision query and then to GlideAroundCorner as the candidate blockers.
		List<RectCollider> collidedAgainst = new List<RectCollider>();
		if (CollisionManager.CanColliderBeHere(_bodyCollider, nextPosition, true, collidedAgainst)) {
			Position = nextPosition;
			result = true;
		}
		else {
			result = SnapToEdges(new Vector2(movementVector.x, 0));
			result |= SnapToEdges(new Vector2(0, movementVector.y));
			
			if(CanGlide && maxRecursion >= 0)
            {
				// The glide runs before the OR so it is attempted even when a snap already
				// succeeded.
				result = GlideAroundCorner(step, collidedAgainst, maxRecursion) || result;
			}
		}
        return result;
	}

	/// <summary>
	/// Re-reads each material's alpha as its base; FlickerCollection is a struct, so each modified
	/// copy is written back into the list. The loop then runs until stopped: alpha 1, 2/3, 1/3, 0
	/// over four frames, then 0 to 1 in fifths over six, a ten-frame cycle.
	/// </summary>
	private IEnumerator InvincibleFlicker() {
		float alpha = 1;

		for (int i=0; i<sprites.Count; i++){
			FlickerCollection c = sprites[i];
			c.Alpha = c.FlickerMaterial.color.a;
			sprites[i] = c;
		}

		while (true) {
			for (int i = 3; i >= 0; i--) {
				alpha = i / 3f;

				foreach (var flickers in sprites) {
					Color color = flickers.FlickerMaterial.color;
					color.a = flickers.Alpha * alpha;
					flickers.FlickerMaterial.color = color;
				}

				yield return null;
			}
			for (int i = 0; i < 6; i++) {
				alpha = i/5f;

				foreach (var flickers in sprites) {
					Color color = flickers.FlickerMaterial.color;
					color.a = flickers.Alpha * alpha;
					flickers.FlickerMaterial.color = color;
				}

				yield return null;
			}
		}
	}

	/// <summary>
	/// Completion callback for the flicker: restores every sprite's base alpha and clears the
	/// handle so a new flicker can start.
	/// </summary>
	private void EndInvincibleFlicker(ICoroutineID id) 
	{
		foreach (var flickers in sprites) 
		{
			Color color = flickers.FlickerMaterial.color;
			color.a = flickers.Alpha;
			flickers.FlickerMaterial.color = color;
		}
		flickerCoroutine = null;
	}

	/// <summary>
	/// Eases from the start position to start plus force over KnockTime with SmoothStep on each
	/// axis, moving each frame by the gap between the eased target and the current Position through
	/// MoveStep so walls stop it. With KnockTime 0.2 and Elapsed 1/60 this is 12 frames; SmoothStep
	/// clamps a final fraction above 1.
	/// </summary>
	private IEnumerator Knock(Vector2 force) {
		if (KnockbackStartCallback != null)
			KnockbackStartCallback();

		Vector2 startPosition = Position;
		Vector2 endPosition = startPosition + force;
		float knockCounter = 0;
		while (knockCounter < KnockTime) {
			knockCounter += Constants.Elapsed;
			float fraction = knockCounter / KnockTime;
			Vector2 nextPosition;
			nextPosition.x = Mathf.SmoothStep(startPosition.x, endPosition.x, fraction);
			nextPosition.y = Mathf.SmoothStep(startPosition.y, endPosition.y, fraction);
			MoveStep(nextPosition - Position + new Vector2(Collider.transform.localPosition.x, -Collider.transform.localPosition.y));

			yield return null;
		}
		if (KnockbackEndCallback != null)
			KnockbackEndCallback();
	}

	/// <summary>
	/// With no death listener the character is simply hidden; a listener takes over all death
	/// handling.
	/// </summary>
	private void Die() {
		if (DeathCallback != null)
			DeathCallback();
		else
			IsVisible = false;
	}
	
	/// <summary>
	/// Binary-searches along the vector for the furthest free distance with a 0.008 step. For a 0.1
	/// move the first probe is 0.058; if free, low becomes 0.066 and the next probe is 0.087. A
	/// zero vector never enters the loop and returns false.
	/// </summary>
	private bool SnapToEdges(Vector2 distanceToMove) {
		float startingMagnitude = distanceToMove.magnitude;
		float low = 0.008f;
		float high = startingMagnitude + 0.008f;
		float lastSafeMeasurement = 0;
		while (low < high) {
			float measurement = low + (high - low) / 2f;
            if (CollisionManager.CanColliderBeHere(_bodyCollider, Position + distanceToMove * (measurement / startingMagnitude))) {
				lastSafeMeasurement = System.Math.Max(lastSafeMeasurement, measurement);
				
				low = measurement + 0.008f;
			}
			else {
				high = measurement - 0.008f;
			}
		}
		// The final high bound is tried first; if it is blocked or not shorter than the full move,
		// the best probe that passed is used.
		low = high;
        bool result = false;
		
		if (low < startingMagnitude)
        {
			Vector2 nextPosition = Position + distanceToMove * (low / startingMagnitude);
			
			
			if (CollisionManager.CanColliderBeHere(_bodyCollider, nextPosition))
            {
				Position = nextPosition;
                result = true;
			}
		}

		if (!result && lastSafeMeasurement > 0)
        {
			Position += distanceToMove  * (lastSafeMeasurement / startingMagnitude);
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Only axis-aligned steps glide. For each glide-able blocker, the body's side is judged on the
	/// perpendicular axis, and the blocker is skipped unless the overlap on that side is within the
	/// data's glide offset, i.e. only a corner is clipped.
	/// </summary>
	private bool GlideAroundCorner(Vector2 moveDirection, List<RectCollider> collidedAgainstColliders, int maxRecursion = 5) {
		if (moveDirection.x != 0 && moveDirection.y != 0) {
			return false;
		}

        bool XDir = moveDirection.y == 0;

        Rectangle bodyRect = _bodyCollider.GetHitBox();

		foreach (var collider in collidedAgainstColliders) {
            if (!collider.CanGlideAround)
                continue;
			Rectangle box = collider.GetHitBox();

            Direction quadrant;
            if (XDir)
            {
                if (bodyRect.Center.y > box.Center.y)
                {
                    quadrant = Direction.Down;
                    if (box.Bottom - bodyRect.Top > Data.GlideOffsetBottom)
                        continue;
                }
                else if (bodyRect.Center.y < box.Center.y)
                {
                    quadrant = Direction.Up;
                    if (bodyRect.Bottom - box.Top > Data.GlideOffsetTop)
                        continue;
                }
                else continue;
            }
            else
            {
                if (bodyRect.Center.x > box.Center.x)
                {
                    quadrant = Direction.Right;
                    if (box.Right - bodyRect.Left > Data.GlideOffsetRight)
                        continue;
                }
                else if (bodyRect.Center.x < box.Center.x)
                {
                    quadrant = Direction.Left;
                    if (bodyRect.Right - box.Left > Data.GlideOffsetLeft)
                        continue;
                }
                else continue;
            }

            // The sign pushes the body away from the blocker's centre on the perpendicular axis.
            float glideAmount = (quadrant == Direction.Right || quadrant == Direction.Down) ? 1 : -1;
            Vector2 nextPosition, nextPosition2;
            // nextPosition is just past the blocker's corner with a 1/96 gap, and nextPosition2 is
            // one body length plus 1/96 back along the movement axis; both must be free to glide.
            if (XDir)
            {
                if (moveDirection.x > 0)
                {
                    if(quadrant == Direction.Up)
                    {
                        nextPosition.x = box.Left;
                        nextPosition.y = box.Top - (1f / 96 + (bodyRect.Height));
                    }
                    else if (quadrant == Direction.Down)
                    {
                        nextPosition.x = box.Left;
                        nextPosition.y = box.Bottom + 1f / 96;
                    }
                    else continue;
                    nextPosition2.x = nextPosition.x - (1f / 96 + bodyRect.Width);
                    nextPosition2.y = nextPosition.y;
                }
                else
                {
                    if(quadrant == Direction.Up)
                    {
                        nextPosition.x = box.Right - (1f / 96 + bodyRect.Width);
                        nextPosition.y = box.Top - (1f / 96 + bodyRect.Height);
                    }
                    else if (quadrant == Direction.Down)
                    {
                        nextPosition.x = box.Right - (1f / 96 + bodyRect.Width);
                        nextPosition.y = box.Bottom + 1f / 96;
                    }
                    else continue;
                    nextPosition2.x = nextPosition.x + (1f / 96 + bodyRect.Width);
                    nextPosition2.y = nextPosition.y;
                }
            }
            else
            {
                if(moveDirection.y > 0)
                {
                    if(quadrant == Direction.Left)
                    {
                        nextPosition.x = box.Left - (1f / 96 + bodyRect.Width);
                        nextPosition.y = box.Top;
                    }
                    else if (quadrant == Direction.Right)
                    {
                        nextPosition.x = box.Right + 1f / 96;
                        nextPosition.y = box.Top;
                    }
                    else continue;

                    nextPosition2.x = nextPosition.x;
                    nextPosition2.y = nextPosition.y - (1f / 96 + bodyRect.Height);
                }
                else
                {
                    if (quadrant == Direction.Left)
                    {
                        nextPosition.x = box.Left - (1f / 96 + bodyRect.Width);
                        nextPosition.y = box.Bottom - (1f / 96 + bodyRect.Height);
                    }
                    else if(quadrant == Direction.Right)
                    {
                        nextPosition.x = box.Right + 1f / 96;
                        nextPosition.y = box.Bottom - (1f / 96 + bodyRect.Height);
                    }
                    else continue;

                    nextPosition2.x = nextPosition.x;
                    nextPosition2.y = nextPosition.y + (1f / 96 + bodyRect.Height);
                }
            }

            if (CollisionManager.CanColliderBeHere(_bodyCollider, nextPosition) && CollisionManager.CanColliderBeHere(_bodyCollider, nextPosition2))
            {
                // The nudge is one frame of MoveSpeed, whatever the step's length, and the first
                // blocker that allows a glide ends the loop.
                float newMoveSpeed = MoveSpeed * Constants.Elapsed * glideAmount;
				return MoveStep(new Vector2(XDir ? 0 : newMoveSpeed, XDir ? newMoveSpeed : 0), maxRecursion - 1);
			}
		}

		return false;
	}


    /// <summary>
    /// Stops the flicker and clears its handle but leaves invincibleCounter, so invincibility
    /// continues without the visual; InvincibleEndCallback fires only on request.
    /// </summary>
    public void CancelFlickering(bool sendInvincibleCallback = false)
    {
        if (flickerCoroutine != null)
        {
            flickerCoroutine.Stop();
            flickerCoroutine = null;

            if (sendInvincibleCallback)
                if (InvincibleEndCallback != null) InvincibleEndCallback();
        }
    }

    /// <summary>
    /// A time of 0 selects InvincibleTime. The counter is always reset, but the flicker and start
    /// callback begin only if no flicker is running.
    /// </summary>
    public void StartFlickering(bool sendInvincibleCallback = false, float time = 0)
    {
        invincibleCounter = time == 0 ? InvincibleTime : time;
        if(flickerCoroutine == null)
        {
            flickerCoroutine = Services.CoroutineManager.StartCoroutine(InvincibleFlicker(), EndInvincibleFlicker);
            if (sendInvincibleCallback)
                if(InvincibleStartCallback != null) InvincibleStartCallback();
        }
    }


    /// <summary>
    /// Both branches move the feet to the tile and fire TeleportCallback; spike tiles then also
    /// kill characters with ShouldDieOverSpikes, after the callback.
    /// </summary>
    public virtual void Teleport(Point tile)
    {
        if (!CanBeTeleported)
            return;

        var tileType = Services.World.GetTileTypeAt(tile);
        if (tileType != TileType.Spikes)
        {
            SetFeetPosition(Core.Utility.Position.ToWorldFeetPosition(tile));

            if (TeleportCallback != null)
                TeleportCallback();
        }
        else
        {
            SetFeetPosition(Core.Utility.Position.ToWorldFeetPosition(tile));

            if (TeleportCallback != null)
                TeleportCallback();

            if (ShouldDieOverSpikes)
            {
                Kill();
            }
        }
    }

	/// <summary>
	/// Alpha is the base opacity the flicker scales and EndInvincibleFlicker restores.
	/// </summary>
	private struct FlickerCollection
	{
		public PackedSprite PackedSprite;
		public Material FlickerMaterial;
		public float Alpha;
	}

	private Position2D position2D = null;
	/// <summary>
	/// Remaining invincible time, in the units of Constants.Elapsed, counted down by Tick.
	/// </summary>
	private float invincibleCounter = 0;
	private GameObject drawerGameObject = null;
    /// <summary>
    /// Chooses whether feet conversions apply the 1/96 adjustment; set by Set.
    /// </summary>
    private bool isTileBased = false;
	
	private ICoroutineID flickerCoroutine = null;
	private ICoroutineID knockCoroutine = null;
	
	private List<FlickerCollection> sprites;
}
