/*
 * Positions the 2D world camera in one of two modes: while attached it follows the player every
 * LateTick, and while detached it is driven by coroutine cutscenes or by the room-transition
 * callbacks. Every target goes through CalculateCameraPosition, which keeps the view inside the
 * active room, and then through SetPosition, which adds the current shake offset and snaps the
 * result to a fixed grid. Most cutscenes detach the camera, store a coroutine handle that
 * IsInCutscene reports, and clear it on completion. IsDetached starts true in Initialize and turns
 * false once a Player is assigned.
 */
using System.Collections;
using System;
using UnityEngine;

using Core;
using Core.Utility;
using Coroutines;
using World.Interfaces;

[RequireComponent(typeof(Camera))]
public class WorldCamera : MonoBehaviour, IUpdatable, IWorldObject
{
	/// <summary>
	/// Assigning a player also attaches the camera, so LateTick starts following right away; while
	/// attached, player must be non-null.
	/// </summary>
	public Player Player
	{ set { player = value; IsDetached = false; } }

	public bool IsDetached
	{ get; set; }

	public bool IsInCutscene
	{
		// True while a cutscene is being prepared or either coroutine handle is still set; the
		// setter only affects the preparing flag.
		get { return preparingCutscene || bossCutscene != null || moveCutscene != null; }
		set { preparingCutscene = value; }
	}

	public Camera Camera
	{ get { return GetComponent<Camera>(); } }

	public Curtains Curtains
	{ get { return _curtains; } }

	public InfoScreen InfoScreen
	{ get { return _infoScreen; } }

	public MeshRenderer TopLayer
	{ get { return _topLayerPlane; } }

	public float WidthInTiles
	{ get; private set; }

	public float HeightInTiles
	{ get { return 7.5f; } }

	/// <summary>
	/// Places the camera just beyond the deepest layer, leaving twice the near clip distance as a
	/// margin.
	/// </summary>
	public float Depth
	{ get { return Position2D.MaxDepth + GetComponent<Camera>().nearClipPlane * 2; } }

	public int UpdateOrder
	{ get { return Constants.UpdateOrder.WorldCamera; } }

	public int StartOrder
	{ get { return Constants.StartupOrder.WorldCamera; } }

	public Vector2 Position
	{ get { return Position2D.FromVector3(transform.position); } }

	[SerializeField]
	private HUDCamera _hudCamera;

	[SerializeField]
	private Curtains _curtains;

	[SerializeField]
	private InfoScreen _infoScreen;

	[SerializeField]
	private MeshRenderer _topLayerPlane;

	private Vector2 transitionBeginPosition;
	private Vector2 transitionEndPosition;

	ICoroutineID bossCutscene;
	ICoroutineID moveCutscene;

	private Player player;
	private bool preparingCutscene;

	/// <summary>
	/// Shake offset added to every position in SetPosition; Tick only updates it and never moves
	/// the camera.
	/// </summary>
	private Vector3 shake = Vector3.zero;
	private int shakeFrequencyCounter;
	private float shakeStrength;
	private float shakeNegation;

	private bool init;

	private void Awake()
    {
		UpdateManager.Add(this);
    }

    private void Start()
    {
		_curtains.SetPosition(GetComponent<Camera>());
	}

	public void Initialize()
	{
		// Translate to layering depth
		transform.position = Position2D.ToVector3(Vector2.zero, Depth);

		_hudCamera.AspectRatioChanged += AspectRatioChanged;
		// Called once by hand so WidthInTiles is valid before the HUD camera ever raises the
		// event.
		AspectRatioChanged(_hudCamera);

		// Starts detached, so LateTick does not read player before one is assigned.
		IsDetached = true;

		Services.World.AddObject(this);
	}

	public void SetPosition(Vector2 targetPosition, IRoomID targetRoom)
	{
		SetPosition(CalculateCameraPosition(targetPosition, targetRoom));
	}

	void AspectRatioChanged(HUDCamera hudCamera)
	{
		// For example, an aspect of 16/9 gives 7.5 * 1.778, about 13.33 tiles.
		WidthInTiles = HeightInTiles * GetComponent<Camera>().aspect;
	}
	
    public void Cleanup()
    {

    }

	public void Tick()
	{
		// The shake is updated only on every ShakeFrequency-th tick, and the counter is reset so
		// it never grows large.
		if (++shakeFrequencyCounter % Constants.CameraEffects.ShakeFrequency == 0)
		{
			if (shake != Vector3.zero && shakeStrength > 0)
			{
				// Strength decays linearly; once it reaches zero the offset is cleared and later
				// updates stop because of the check above.
				shakeStrength -= shakeNegation * Constants.Elapsed;

				if (shakeStrength <= 0)
				{
					shakeStrength = 0;

					shake = Vector3.zero;
				}

				// Moves the offset halfway toward a new random point in a sphere scaled by
				// strength, which softens the jitter.
				shake += (UnityEngine.Random.insideUnitSphere * shakeStrength - shake) * 0.5f;
			}

			shakeFrequencyCounter = 0;
		}
	}

	public void Impact(float strength, float negation)
	{
		shakeStrength = strength;
		shakeNegation = negation;

		// A new impact replaces any shake still running instead of adding to it.
		shake = UnityEngine.Random.insideUnitSphere * shakeStrength;
	}

	bool IsPointWithin(int px, int py, Core.Point topLeft, Core.Point bottomRight)
	{
		return px >= topLeft.X && px < bottomRight.X &&
			   py >= topLeft.Y && py < bottomRight.Y;
	}

	void HideTopLayer()
    {
		TopLayer.GetComponent<Renderer>().enabled = false;
	}

	public void LateTick()
	{
		// The first LateTick runs this one-time setup, which needs the world's active zone and
		// room to exist.
		if(!init)
        {
			HideTopLayer();
			SpecialCaseForWaterEffect();
			init = true;
		}

		if (!IsDetached)
		{
			// The target is clamped to the active room every frame, so the follow view never shows
			// space outside it.
			SetPosition(player.Position + Constants.Camera.PlayerFollowOffset, 
				Services.World.ActiveRoomID);
		}
	}

	public void MoveCameraTo(Vector3 position, float time)
    {
		IsDetached = true;

		moveCutscene = Services.CoroutineManager.StartCoroutine(
			CameraMovementTo(position, time));

		player.Animator.State = PlayerAnimation.Standing;
	}

	public IEnumerator CameraMovementTo(Vector3? position = null, float time = 1)
    {
        if (position.HasValue)
        {
			Vector2 startPosition = CalculateCameraPosition(
				player.Position + Constants.Camera.PlayerFollowOffset, 
				Services.World.ActiveRoomID);

			// The target gets the same follow offset as the player so it lines up with normal
			// following.
			Vector2 targetPosition = (Vector2)position.GetValueOrDefault() + 
				Constants.Camera.PlayerFollowOffset;

			// Skips the motion when start and target are within 0.05 units; moveCutscene is still
			// cleared below.
			if ((startPosition - targetPosition).magnitude > 0.05f)
			{
				// Time advances by a fixed Constants.Elapsed per frame, so the duration is counted
				// in ticks rather than real time.
				for (float t = 0; t < time; t += Constants.Elapsed)
				{
					SetPosition(Misc.SmoothStep(startPosition, 
						targetPosition, t / time), Services.World.ActiveRoomID);

					yield return null;
				}
			}

		}

		moveCutscene = null;
		yield return null;
	}

	public void BossIntroCutscene(IBoss boss)
	{
		CancelAllBossCutscenes();

		IsDetached = true;

		bossCutscene = Services.CoroutineManager.StartCoroutine(
			BossIntroCameraMovement(boss));

		player.Animator.State = PlayerAnimation.Standing;
	}

	public void CancelAllBossCutscenes()
	{
		// The field is cleared before Stop is called, so IsInCutscene no longer counts this handle
		// while it is stopping.
		ICoroutineID cutscene = bossCutscene;
		bossCutscene = null;
		cutscene?.Stop();
	}

	IEnumerator BossIntroCameraMovement(IBoss boss)
	{
		Vector2 startPosition = CalculateCameraPosition(
			player.Position + Constants.Camera.PlayerFollowOffset, 
			Services.World.ActiveRoomID);
		
		Vector2 targetPosition = boss.CameraPosition + 
			Constants.Camera.PlayerFollowOffset;

		// This is a 2-second pan to the boss; because t stays below 2, the snap after the loop
		// lands exactly on the target.
		for (float t = 0; t < 2; t += Constants.Elapsed)
		{
			SetPosition(Misc.SmoothStep(startPosition, targetPosition, t / 2), 
				Services.World.ActiveRoomID);

			yield return null;
		}
		SetPosition(targetPosition, Services.World.ActiveRoomID);

		// Holds on the boss until it reports its intro finished, setting the position each frame
		// so shake stays applied.
		while (!boss.IntroCutsceneDone)
		{
			SetPosition(targetPosition, Services.World.ActiveRoomID);
		
			yield return null;
		}

		for (float t = 0; t < 1; t += Constants.Elapsed)
		{
			SetPosition(Misc.SmoothStep(targetPosition, startPosition, t / 1),
				Services.World.ActiveRoomID);

			yield return null;
		}
		SetPosition(startPosition, Services.World.ActiveRoomID);
		
		// Waits one more frame before reattaching, so following resumes on the frame after the
		// final snap.
		yield return null;

		IsDetached = false;

		bossCutscene = null;
	}

	public void BossDeathCutscene(IBoss boss)
	{
		CancelAllBossCutscenes();

		IsDetached = true;

		bossCutscene = Services.CoroutineManager.StartCoroutine(
			BossDeathCameraMovement(boss));

		player.Animator.State = PlayerAnimation.Standing;
	}

	IEnumerator BossDeathCameraMovement(IBoss boss)
	{
		Vector2 startPosition = CalculateCameraPosition(
			player.Position + Constants.Camera.PlayerFollowOffset, 
			Services.World.ActiveRoomID);
		
		Vector2 targetPosition = boss.CameraPosition + 
			Constants.Camera.PlayerFollowOffset;

		float time = 1;
		for (float t = 0; t < time; t += Constants.Elapsed)
		{
			SetPosition(Misc.SmoothStep(
				startPosition, targetPosition, t / time), 
				Services.World.ActiveRoomID);
			
			yield return null;
		}
		SetPosition(targetPosition, Services.World.ActiveRoomID);

		// Runs the boss callbacks in order: it is notified on arrival, then about 1 second later,
		// and then the coroutine waits for its death animation to end.
		boss.OnDeathCameraArrived();

		yield return Core.Utility.Coroutines.WaitForTime(1);

		boss.OnDeathCameraMovementDone();

		while (boss.DeathAnimationIsRunning)
		{
			yield return null;
		}

		yield return Core.Utility.Coroutines.WaitForTime(0.33f);

		time = 0.5f;
		for (float t = 0; t < time; t += Constants.Elapsed)
		{
			SetPosition(Misc.SmoothStep(
				targetPosition, startPosition, t / time), 
				Services.World.ActiveRoomID);

			yield return null;
		}
		SetPosition(startPosition, Services.World.ActiveRoomID);
		
		yield return null;

		IsDetached = false;

		bossCutscene = null;
	}

	public delegate void returnFunc();
	/// <summary>
	/// Pans from wherever the camera is back to the player over the given time, then invokes the
	/// optional callback and reattaches.
	/// </summary>
	public void ReturnFromCutscene(float time = 2, returnFunc onReturned = null)
	{
		IsDetached = true;

		moveCutscene = Services.CoroutineManager.StartCoroutine(
			ReturnCameraMovement(time, onReturned), layer: Coroutines.CoroutineLayer.PostUpdate);
	}

	IEnumerator ReturnCameraMovement(float time, returnFunc onReturned)
	{
		Vector2 startPosition = Position2D.FromVector3(transform.position);

		for (float t = 0; t < time; t += Constants.Elapsed)
		{
			// The target is recomputed every frame because the player may keep moving during the
			// return.
			Vector2 playerPosition = CalculateCameraPosition(
				player.Position + Constants.Camera.PlayerFollowOffset, 
				Services.World.ActiveRoomID);

			SetPosition(Misc.SmoothStep(startPosition, 
				playerPosition, t / time), Services.World.ActiveRoomID);

			// Stops early when the starting point is already within 0.05 units of the player's
			// camera position.
			if ((startPosition - playerPosition).magnitude < 0.05f)
				break;

			yield return null;
		}

		onReturned?.Invoke();

		IsDetached = false;
		moveCutscene = null;
	}

	Vector2 CalculateCameraPosition(Vector2 position, IRoomID room)
	{
		// Room bounds in world space, from the room's world origin to origin plus its width and
		// height.
		Vector2 worldPosition = Core.Utility.Position.ToWorldPositionFromRoom(
			room.Data.Index);
		Vector2 roomEnd = worldPosition + new Vector2(
			room.Data.Width, room.Data.Height);

		float cameraHeight = HeightInTiles / 2;
		float cameraWidth = cameraHeight * GetComponent<Camera>().aspect;

		// The camera centre is clamped half a view inside each edge. For example, with aspect 16/9
		// and a 20x15 room at the origin, x stays in [6.67, 13.33] and y stays in [3.75, 11.25].
		float px = Mathf.Clamp(position.x, worldPosition.x + cameraWidth, 
			roomEnd.x - cameraWidth);
		float py = Mathf.Clamp(position.y, worldPosition.y + cameraHeight, 
			roomEnd.y - cameraHeight);

		return new Vector2(px, py);
	}

	void SetPosition(Vector2 newPosition)
	{
		// this is basically rounding down
		const double waterEffectHack = 0.010416666666666666;
		
		// In the editor the snapped value is moved to the middle of the grid step instead of its
		// lower edge.
		double factor = Application.isEditor ? 0.5 : 0.0;
		
		newPosition += (Vector2)shake;

		// Snaps to a multiple of the step. For example, x = 3.7 steps becomes 3 steps, or 3.5
		// steps in the editor.
		float px =
			(float)((Math.Floor(newPosition.x / waterEffectHack) + factor) * waterEffectHack);
		float py =
		(float)((Math.Floor(newPosition.y / waterEffectHack) + factor) * waterEffectHack);

		transform.position = Position2D.ToVector3(new Vector2(px, py), Depth);
	}

	#region IRoomTransition

	public void RoomTransitionBegin(ITransportationObject triggeredObject)
	{
		IsDetached = true;

		// Starts from the current position, which already includes any shake offset.
		transitionBeginPosition = Position;

		// The end point is computed from where the player will stand in the target room, clamped
		// to that room's bounds.
		Vector2 playerTarget = player.Character.CalculatePosition(
			triggeredObject.Target.PlayerPosition);

		transitionEndPosition = CalculateCameraPosition(
			playerTarget + Constants.Camera.PlayerFollowOffset,
			triggeredObject.Target.RoomID);
	}

	public void RoomTransitionTick(float f)
	{
		// f is eased with smoothstep before interpolating; SetPosition is called directly, so no
		// room clamp is applied during the slide.
		float progress = Mathf.SmoothStep(0, 1, f);

		SetPosition(Vector2.Lerp(transitionBeginPosition, 
			transitionEndPosition, progress));
	}

	public void RoomTransitionEnd()
	{
		// Snaps to the exact end, then runs the per-room adjustment for the new room before
		// following resumes.
		SetPosition(transitionEndPosition);

		SpecialCaseForWaterEffect();

		IsDetached = false;
	}
	#endregion

	#region IZoneTransition

	public void ZoneTransitionBegin(ITransportationObject triggeredObject, 
		bool restartingRoom)
	{
	}

	public void ZoneTransitionFadeOutTick(float f)
	{
	}

	public void ZoneTransitionFadeOutEnd()
	{
	}

	public void ZoneTransitionFadeInBegin()
    {
		HideTopLayer();
		SpecialCaseForWaterEffect();
	}

	private void SpecialCaseForWaterEffect()
	{
		// The adjustment is skipped on the excluded platforms.
		if (!Platform.IsOuya && Platform.Current != Platform.Platforms.Wii 
			&& Platform.Current != Platform.Platforms.Wii_HDMI)
		{
			string currentWorld = Services.World.ActiveZone.Name.ToLower();
			// The floor index is shifted by one, so a level key looks like a lowercased zone name
			// followed by a 1-based floor number.
			string currentDungeon = (Services.World.ActiveFloor.Index + 1).ToString();
			string currentLevel = currentWorld + currentDungeon;

			if (currentLevel == "mainpath1")
			{
				if (Services.World.ActiveRoomID.Data.Index.X == 3)
				{
					if (Services.World.ActiveRoomID.Data.Index.Y == 4)
					{
						// Only in this exact room does it look up the named effect mesh by name
						// and move it locally; each call applies the offset again.
						GameObject top = GameObject.Find("FxMesh4-6");
						if (top != null)
							top.transform.localPosition += new Vector3(0, -0.4f, 0);
					}
				}
			}
			else if (currentLevel == "demob1")
			{
				if (Services.World.ActiveRoomID.Data.Index.X == 2)
				{
					if (Services.World.ActiveRoomID.Data.Index.Y == 3)
					{
						GameObject top = GameObject.Find("FxMesh3-5");
						top.transform.localPosition += new Vector3(0, -0.4f, 0);
					}
				}
			}
			else if (currentLevel == "eastern1")
			{
				if (Services.World.ActiveRoomID.Data.Index.X == 6)
				{
					if (Services.World.ActiveRoomID.Data.Index.Y == 3)
					{
						GameObject top = GameObject.Find("FxMesh7-4");
						top.transform.localPosition += new Vector3(0.6f, 0, 
							0);
					}
				}
			}
		}
	}

	public void ZoneTransitionFadeInTick(float f)
    {
    }

	public void ZoneTransitionEnd()
    {
    }
	#endregion

	#region IRoomRestart

	public void PreRoomTransitionBegin(ITransportationObject triggeredObject, 
		bool restartingRoom)
    {
    }

	public void PreRoomTransitionTick(float f)
    {
    }

	public void PreRoomTransitionEnd()
    {
    }
	#endregion
}
