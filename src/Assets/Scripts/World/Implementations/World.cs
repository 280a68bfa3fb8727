/*
 * Moves the player between rooms. Tick watches the player's feet and, when they cross the active
 * room's edge into another room on the floor, builds a linked pair of edge-scroll holders for
 * ChangeRoom. ChangeRoom runs a scrolling RoomTransition for doors and edge scrolls on the same
 * floor, and a fading ZoneTransition for everything else, including restarts and shop visits; each
 * runs as a coroutine while TransitionActive blocks other transitions. Both drive the old room,
 * the new room and every registered world object through matching begin, tick and end calls.
 * Objects added or removed meanwhile join or leave only between passes.
 */
using System.Collections;
using System.Collections.Generic;
using Core;
using UnityEngine;
using World.Interfaces;

namespace World.Implementations
{
	public class World : IWorld
	{
		/// <summary>
		/// Seconds a same-floor scroll lasts; each frame advances by Constants.Elapsed.
		/// </summary>
		private const float RoomScrollTime = 0.5f;
		private const float ZoneFadeTime = 0.5f;
		/// <summary>
		/// Added to the feet position in the crossing direction to place the entry point in the
		/// next room.
		/// </summary>
		private const float EdgeStep = 1.0f;

		private global::Room roomPrefab;
		private IProfile profile;
		/// <summary>
		/// The current room record. ActiveRoom is its loaded instance; Spawn and ZoneTransition set
		/// this record before that instance exists.
		/// </summary>
		private Room activeRoomRecord;
		private List<IWorldObject> worldObjects = new List<IWorldObject>();
		/// <summary>
		/// Adds and removes are queued and applied only by AddRemove, so objects can register or
		/// leave while the list is being iterated.
		/// </summary>
		private List<IWorldObject> worldObjectsToAdd = new List<IWorldObject>();
		private List<IWorldObject> worldObjectsToRemove = new List<IWorldObject>();

		public World(List<Zone> zones, global::Room roomPrefab, IProfile profile)
		{
			Zones = zones;
			TeleportDestinations = new Dictionary<ETeleportDestinations, ITransportationObject>();
			this.roomPrefab = roomPrefab;
			this.profile = profile;
		}

		public List<Zone> Zones { get; private set; }

		public IZone ActiveZone { get { return ActiveFloor == null ? null : ActiveFloor.Zone; } }
		public IFloor ActiveFloor { get; private set; }
		public IRoom ActiveRoom { get; private set; }
		public IRoomID ActiveRoomID { get { return activeRoomRecord; } }
		/// <summary>
		/// The cast gives null with no active floor, and reading TilesetIndex then throws.
		/// </summary>
		public int ActiveTilesetIndex { get { return ((Floor)ActiveFloor).TilesetIndex; } }
		public Texture RoomMeshTileset { get; private set; }
		public float TimeForLoadingPerFrame { get { return 0.005f; } }
		public bool TransitionActive { get; private set; }
		public ITransportationObject LastUsedEntryObject { get; private set; }
		public IItansShoppe ItansShoppe { get; set; }

		// Where Itan's spring lands Ittle with a tool she bought: the world data's entries named after the destination.
		public Dictionary<ETeleportDestinations, ITransportationObject> TeleportDestinations { get; private set; }

		public Zone GetZone(string name)
		{
			foreach (Zone zone in Zones)
			{
				if (zone.Name == name)
					return zone;
			}
			return null;
		}

		public TileType GetTileTypeAt(Point tile)
		{
			return ((Floor)ActiveFloor).GetTileType(tile);
		}

		public void AddObject(IWorldObject worldObject)
		{
			worldObjectsToAdd.Add(worldObject);
		}

		public void RemoveObject(IWorldObject worldObject)
		{
			worldObjectsToRemove.Add(worldObject);
		}

		private void AddRemove()
		{
			// Skips objects already present, so queuing one object twice adds it once. Removals
			// run after adds, so an object both added and removed in one batch ends up absent.
			foreach (IWorldObject worldObject in worldObjectsToAdd)
			{
				if (!worldObjects.Contains(worldObject))
					worldObjects.Add(worldObject);
			}
			foreach (IWorldObject worldObject in worldObjectsToRemove)
				worldObjects.Remove(worldObject);

			worldObjectsToAdd.Clear();
			worldObjectsToRemove.Clear();
		}

		private void ForEachObject(System.Action<IWorldObject> action)
		{
			// Applying the queues before and after the pass means changes made by the action
			// itself never touch the list mid-loop and take effect before the next pass.
			AddRemove();
			foreach (IWorldObject worldObject in worldObjects)
				action(worldObject);
			AddRemove();
		}

		// Makes the room the active one without an instance (before the player is spawned).
		public void SetActiveRoom(Room room)
		{
			SetActiveFloor((Floor)room.Data.Floor);
			activeRoomRecord = room;
		}

		private void SetActiveFloor(Floor floor)
		{
			// On the same floor the tileset already loaded is kept.
			if (ActiveFloor == floor)
				return;

			ActiveFloor = floor;
			// Builds the resource folder from the lower-cased zone name and the 1-based floor
			// number: floor index 0 of zone "Cave" loads Rooms/cave1/atlas. The as cast leaves
			// null if no texture loads.
			string zoneAndFloor = floor.Zone.Name.ToLower() + (floor.Index + 1);
			RoomMeshTileset = Resources.Load(string.Format("Rooms/{0}/atlas", zoneAndFloor), typeof(Texture2D)) as Texture2D;
		}

		private global::Room CreateRoom(Room room)
		{
			// Only instantiates and initializes the room; loading its contents is left to the
			// caller, through LoadAll or LoadNextBatch.
			global::Room instance = Object.Instantiate(roomPrefab);
			instance.Initialize(room.Data);
			return instance;
		}

		// withMat: the room's materials go too (when no room that shares them stays).
		private void DestroyRoom(IRoom room, bool withMat)
		{
			// The room releases its contents before its game object goes.
			room.Destroy(withMat);
			Object.Destroy(room.Transform.gameObject);
		}

		/// <summary>
		/// Starts play in a room with no transition. It loads the room fully, places the player at
		/// the tile, and records a drop-port entry at that tile's feet position for later restarts
		/// to return to.
		/// </summary>
		public void Spawn(Room room, Point tile, IPlayerSpawn playerSpawn)
		{
			SetActiveRoom(room);

			global::Room instance = CreateRoom(room);
			instance.LoadAll();
			ActiveRoom = instance;

			playerSpawn.SpawnPlayer(tile, instance);

			TransportationObjectHolder entry = new TransportationObjectHolder(TransportationObjectType.DropPort, room,
				Core.Utility.Position.ToWorldFeetPosition(tile));
			LastUsedEntryObject = entry;

			// Entry begin and end run back to back, with no ticks between them.
			instance.EnterTransitionBegin(entry);
			instance.EnterTransitionEnd();
			profile.ExploreRoom(room.Data);
		}

		public void Tick()
		{
			// No edge checks run during a transition, before a room is loaded, or while the player
			// has no character data.
			if (TransitionActive || ActiveRoom == null || Services.Player == null || Services.Player.Character.Data == null)
				return;

			Vector2 feet = Services.Player.Character.FeetPosition;
			RoomSetupData data = activeRoomRecord.Data;
			Vector2 topLeft = Core.Utility.Position.ToWorldPositionFromRoom(data.Index);

			Vector2 step = Vector2.zero;
			// Only one crossing is taken per frame, x before y. For a room whose top-left x is 34
			// and Width is 17, feet at x 51.1 give a step of (+1, 0).
			if (feet.x < topLeft.x)
				step = new Vector2(-EdgeStep, 0);
			else if (feet.x >= topLeft.x + data.Width)
				step = new Vector2(EdgeStep, 0);
			else if (feet.y < topLeft.y)
				step = new Vector2(0, -EdgeStep);
			else if (feet.y >= topLeft.y + data.Height)
				step = new Vector2(0, EdgeStep);
			else
				return;

			Point index = Core.Utility.Position.ToRoomIndex(feet);
			Room next = ((Floor)ActiveFloor).GetRoom(index.X, index.Y);
			// A missing slot, or a slot holding the same room (one spanning several slots),
			// cancels the scroll; the check repeats each frame while the feet stay outside.
			if (next == null || next == activeRoomRecord)
				return;

			TransportationObjectHolder exit = new TransportationObjectHolder(TransportationObjectType.EdgeScroll, activeRoomRecord, feet);
			TransportationObjectHolder entry = new TransportationObjectHolder(TransportationObjectType.EdgeScroll, next, feet + step);
			// The holders point at each other, so the exit's Target is the entry in the new room,
			// and the entry's Target leads back.
			exit.Target = entry;
			entry.Target = exit;
			ChangeRoom(exit);
		}

		/// <summary>
		/// Ignored while a transition runs. A target on the active floor reached by edge scroll or
		/// door scrolls; any other type, or a target on another floor, fades.
		/// </summary>
		public void ChangeRoom(ITransportationObject triggeredObject)
		{
			if (TransitionActive)
				return;

			ITransportationObject target = triggeredObject.Target;
			// Set before the coroutine starts; RoomTransition and ZoneTransition clear it when
			// they finish, and until then Tick, ChangeRoom and RestartRoom do nothing.
			TransitionActive = true;
			if (target == null)
				// Itan's shop: for the world a restart of the room (the shop fades itself), with the shop in between.
				Services.CoroutineManager.StartCoroutine(ZoneTransition(triggeredObject, null, true, false));
			else if (target.RoomID.Data.Floor == ActiveFloor && (triggeredObject.TransportationType == TransportationObjectType.EdgeScroll || triggeredObject.TransportationType == TransportationObjectType.Door))
				Services.CoroutineManager.StartCoroutine(RoomTransition(triggeredObject, target));
			else
				Services.CoroutineManager.StartCoroutine(ZoneTransition(triggeredObject, target, false, false));
		}

		/// <summary>
		/// Waits one frame at a time for Tick to return true, then for the outro animation to
		/// finish, and only then cleans up. ItansShoppe must be set before a target-less ChangeRoom
		/// reaches this.
		/// </summary>
		private IEnumerator VisitItansShoppe()
		{
			ItansShoppe.Initialize();
			ItansShoppe.Intro();
			while (!ItansShoppe.Tick())
				yield return null;

			ItansShoppe.Outro();
			while (ItansShoppe.IsAnimating)
				yield return null;
			ItansShoppe.Cleanup();
		}

		/// <summary>
		/// Replays the last entry through a ZoneTransition with a reload copy as the trigger. The
		/// cast requires that entry to be a TransportationObjectHolder, as Spawn and Tick create;
		/// instant skips only the fade-out ticks.
		/// </summary>
		public void RestartRoom(bool instant = false)
		{
			if (TransitionActive)
				return;

			TransitionActive = true;
			TransportationObjectHolder reload = ((TransportationObjectHolder)LastUsedEntryObject).CreateReload();
			Services.CoroutineManager.StartCoroutine(ZoneTransition(reload, LastUsedEntryObject, true, instant));
		}

		/// <summary>
		/// The shared first phase: world objects and the old room get begin, ticks and end while
		/// the new room loads batch by batch. f is the progress LoadNextBatch returns, and the loop
		/// stops once it reaches 1. With no new room, exactly one tick runs, with f = 1.
		/// </summary>
		private IEnumerator PreTransition(ITransportationObject triggeredObject, bool restartingRoom, global::Room newRoom)
		{
			IRoom oldRoom = ActiveRoom;

			ForEachObject(o => o.PreRoomTransitionBegin(triggeredObject, restartingRoom));
			oldRoom.PreExitBegin(triggeredObject);

			float f = 0;
			while (f < 1)
			{
				f = newRoom == null ? 1 : newRoom.LoadNextBatch();
				ForEachObject(o => o.PreRoomTransitionTick(f));
				oldRoom.PreExitTick(f);
				yield return null;
			}

			ForEachObject(o => o.PreRoomTransitionEnd());
			oldRoom.PreExitEnd();
		}

		private IEnumerator RoomTransition(ITransportationObject triggeredObject, ITransportationObject target)
		{
			IRoom oldRoom = ActiveRoom;
			Room targetRoom = (Room)target.RoomID;
			global::Room newRoom = CreateRoom(targetRoom);

			// Scrolling starts only after the new room has fully loaded through these batches.
			yield return PreTransition(triggeredObject, false, newRoom);

			ForEachObject(o => o.RoomTransitionBegin(triggeredObject));
			oldRoom.ExitTransitionBegin(triggeredObject);

			// The records switch between the old room's exit begin and the new room's entry begin,
			// so ActiveRoom is already the new room during the scroll ticks.
			activeRoomRecord = targetRoom;
			ActiveRoom = newRoom;
			LastUsedEntryObject = target;
			newRoom.EnterTransitionBegin(target);

			// f rises from 0 toward 1 but never reaches it: with a step of 0.1 the ticks get about
			// 0, 0.2, 0.4, 0.6 and 0.8, and the End calls stand for 1.
			for (float t = 0; t < RoomScrollTime; t += Constants.Elapsed)
			{
				float f = t / RoomScrollTime;
				ForEachObject(o => o.RoomTransitionTick(f));
				oldRoom.ExitTransitionTick(f);
				newRoom.EnterTransitionTick(f);
				yield return null;
			}

			ForEachObject(o => o.RoomTransitionEnd());
			oldRoom.ExitTransitionEnd();
			// The old room's materials stay, as the new room on this floor remains.
			DestroyRoom(oldRoom, false);
			newRoom.EnterTransitionEnd();

			// The room counts as explored only once the scroll has finished.
			profile.ExploreRoom(targetRoom.Data);
			TransitionActive = false;
		}

		// A change of zone or floor fades the post-process overlay out and in again with the curtains; a restart of the
		// room leaves the fade to what restarts it (Ittle's death fades on its own). No target: Itan's shop is visited
		// between the rooms, and where Ittle leaves it decides the room she comes back to.
		private IEnumerator ZoneTransition(ITransportationObject triggeredObject, ITransportationObject target, bool restartingRoom, bool instant)
		{
			IRoom oldRoom = ActiveRoom;

			// No new room is loading yet, so the pre-exit phase is a single tick.
			yield return PreTransition(triggeredObject, restartingRoom, null);

			ForEachObject(o => o.ZoneTransitionBegin(triggeredObject, restartingRoom));
			oldRoom.ExitTransitionBegin(triggeredObject);
			if (!restartingRoom)
				Services.PostProcessCamera.FadeOut(ZoneFadeTime);

			// instant skips only these fade-out ticks; the fade-in below always runs its full
			// time.
			if (!instant)
			{
				for (float t = 0; t < ZoneFadeTime; t += Constants.Elapsed)
				{
					float f = t / ZoneFadeTime;
					ForEachObject(o => o.ZoneTransitionFadeOutTick(f));
					oldRoom.ExitTransitionTick(f);
					yield return null;
				}
			}

			ForEachObject(o => o.ZoneTransitionFadeOutEnd());
			oldRoom.ExitTransitionEnd();

			if (target == null)
			{
				yield return VisitItansShoppe();
				// Quitting to the outro ends here: no new room is built, and TransitionActive
				// stays set, which keeps Tick, ChangeRoom and RestartRoom inert.
				if (ItansShoppe.QuitToOutro)
					yield break;

				// A destination with no entry falls back to the holder that opened the shop, so
				// Ittle comes back where she entered.
				if (!TeleportDestinations.TryGetValue(ItansShoppe.TeleportDestination, out target))
					target = triggeredObject;
				// The fly cutscene turns the HUD camera off for its flight.
				Services.HUDCamera.gameObject.active = true;
				RoomSetupData data = target.RoomID.Data;
				// The player is placed, and music restarted for the destination's zone, floor and
				// room, before the room is built.
				Services.Player.Character.SetFeetPosition(target.PlayerPosition);
				Services.AudioManager.MusicPlayer.PlayerStart(data.Floor.Zone.Name, data.Floor.Index, data.Index);
			}

			Room targetRoom = (Room)target.RoomID;
			// The old room goes only now, after the fade-out and any shop visit, and takes its
			// materials with it.
			DestroyRoom(oldRoom, true);

			// Floor, tileset and room record switch before the new instance is created and loaded.
			SetActiveRoom(targetRoom);
			// The map shows the zone and floor Ittle comes to.
			if (!restartingRoom)
				Services.HUD.Map.ChangeZone(triggeredObject);
			global::Room newRoom = CreateRoom(targetRoom);
			// Loaded in one go, unlike the batched load of a same-floor scroll.
			newRoom.LoadAll();
			ActiveRoom = newRoom;
			LastUsedEntryObject = target;

			ForEachObject(o => o.ZoneTransitionFadeInBegin());
			newRoom.EnterTransitionBegin(target);
			if (!restartingRoom)
				Services.PostProcessCamera.FadeIn(ZoneFadeTime);

			for (float t = 0; t < ZoneFadeTime; t += Constants.Elapsed)
			{
				float f = t / ZoneFadeTime;
				ForEachObject(o => o.ZoneTransitionFadeInTick(f));
				newRoom.EnterTransitionTick(f);
				yield return null;
			}

			ForEachObject(o => o.ZoneTransitionEnd());
			newRoom.EnterTransitionEnd();

			profile.ExploreRoom(targetRoom.Data);
			TransitionActive = false;
		}
	}
}
