/*
 * Holds every music and ambiance track under a string key and turns world events into track
 * changes. Initialize fills Tracks and registers the player with Services.World, and it must run
 * before any other member because Tracks is null until then. Zone, room and player-start events
 * work out a zone name, floor and room index and pass them to every track, and each track decides
 * for itself whether to begin or end. Boss events begin or end one track by key. StopAllMusic
 * records the tracks it ends so that RestartPreviousTracks can begin them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Coroutines;
using Core;
using Tracks;
using TransportationObjectHolder = World.Implementations.TransportationObjectHolder;
using World.Interfaces;

public class MusicPlayer : IWorldObject
{

    /// <summary>
    /// Keys of the tracks that the last StopAllMusic ended. StopAllMusic replaces this list and
    /// RestartPreviousTracks empties it, so a second stop before a restart loses the first set.
    /// </summary>
    private List<string> previousTracks = new List<string>();

    private static float _musicMultiplier = 1f;

    /// <summary>
    /// The collection of all available tracks
    /// </summary>
    public Dictionary<string, Base> Tracks { get; private set; }
	public static float MusicMultiplier
	{
		get
		{
			return _musicMultiplier;
		}
		set
		{
			// Out-of-range values are clamped before the tracks are refreshed, e.g. 1.5 becomes 1
			// and -0.2 becomes 0.
			_musicMultiplier = Mathf.Clamp(value, 0f, 1f);

			if (Services.AudioManager != null)
			{
				// The property is static, so it refreshes the player held by Services.AudioManager
				// rather than an instance. Zone and Rooms tracks apply the new volume only in the
				// Playing state, so fading tracks are left unchanged here.
				foreach (var track in Services.AudioManager.MusicPlayer.Tracks)
				{
					track.Value.RefreshVolume();
				}
			}
		}
	}


    /// <summary>
    /// Default constructor
    /// </summary>
    public MusicPlayer()
    {

    }

    /// <summary>
    /// Builds the collections of available tracks
    /// </summary>
    public void Initialize()
    {
        // Create the track collection
        this.Tracks = new Dictionary<string, Base>();

        // Create the individual tracks
        this.Tracks.Add("ITAN_AMB", new Zone("ITAN", "Itan Ambiance", 0.7f));
        // Several keys share a zone name, such as ITAN_AMB and ITAN, so one zone change can start
        // an ambiance track and a music track together. The 600 makes this Zone stop looping; once
        // its clip stops, it counts 600 down by Constants.Elapsed each tick and then replays.
        this.Tracks.Add("ITAN", new Zone("ITAN", "Itan", 0.3f, 600));
        this.Tracks.Add("BEACH_AMB", new Mainpath("MAINPATH", "Beach Ambiance", new Point[] { new Point(3, 4) }, true, true));
        this.Tracks.Add("MAINPATH_AMB", new Mainpath("MAINPATH", "Field Ambiance", new Point[] { new Point(3, 2), new Point(3, 3), new Point(3, 4), new Point(4, 2) }, false, true, 0.5f));
        this.Tracks.Add("MAINPATH", new Mainpath("MAINPATH", "Overworld Main", new Point[] { new Point(3, 2), new Point(3, 3), new Point(3, 4) }, false, false, 0.4f));
        this.Tracks.Add("EASTERN_AMB", new Zone("EASTERN", "Field Ambiance", 0.5f));
        // Overworld tracks that leave their zone copy their playback position into the EASTERN,
        // WESTERN, SWAMP and MAINPATH entries by key, so those four keys must stay in this
        // dictionary.
        this.Tracks.Add("EASTERN", new Overworld("EASTERN", "Overworld Forest", 0.4f));
        this.Tracks.Add("WESTERN_AMB", new Zone("WESTERN", "Field Ambiance", 0.5f));
        this.Tracks.Add("WESTERN", new Overworld("WESTERN", "Overworld Mountain", 0.4f));
        this.Tracks.Add("SWAMP_AMB", new Zone("SWAMP", "Swamp Ambiance", 0.5f));
        this.Tracks.Add("SWAMP", new Overworld("SWAMP", "Overworld Swamp", 0.4f));
        this.Tracks.Add("CASTLE_AMB", new Floor("CASTLE1", "Castle Ambiance", 0.8f));
        this.Tracks.Add("CASTLETOP_AMB", new Floor("CASTLE2", "Castle Top Ambiance", 0.8f));
        this.Tracks.Add("CASTLE", new Floor("CASTLE1", "Castle 2", 0.55f));
        this.Tracks.Add("CASTLE2", new Floor("CASTLE2", "Castle", 0.55f));
        // These two extra Zone tracks are added only when this platform check holds and the full
        // game has not been bought.
        if (Platform.IsOuya && !Platform.BoughtFullgame) 
		{
			this.Tracks.Add("DEMOA", new Zone("DEMOA", "Castle", 0.55f));
			this.Tracks.Add("DEMOB", new Zone("DEMOB", "Overworld Main", 0.4f));
		}
        this.Tracks.Add("ICE_AMB", new Zone("ICE", "Temple Ambiance", 0.5f));
        this.Tracks.Add("ICE", new Floor("ICE2", "Ice Tomb", 0.6f));
        this.Tracks.Add("ICE2", new Floor("ICE1", "Ice Tomb 2", 0.6f));
        this.Tracks.Add("VOLCANO_AMB", new Zone("FIRE", "Volcano Ambiance", 0.5f));
        this.Tracks.Add("VOLCANO", new Zone("FIRE", "Volcano", 0.525f));
        this.Tracks.Add("FOREST_AMB", new Zone("PORTAL", "Forest Ambiance", 0.4f));
        this.Tracks.Add("PORTAL", new Zone("PORTAL", "Forest", 0.8f));
        this.Tracks.Add("CAVE_AMB", new Zone("TUTORIAL", "Cave Ambiance", 1f));
        this.Tracks.Add("TUTORIAL", new Zone("TUTORIAL", "Tutorial", 0.83f));
        this.Tracks.Add("CAVE", new Zone("CAVE", "Tutorial", 0.83f));
        this.Tracks.Add("HIDDENWEST", new Zone("HIDDENWEST", "Tutorial", 0.83f));
        this.Tracks.Add("HIDDENEAST", new Zone("HIDDENEAST", "Tutorial", 0.83f));
        this.Tracks.Add("HIDDENSWAMP", new Zone("HIDDENSWAMP", "Tutorial", 0.83f));

        // Bosses
        this.Tracks.Add("ICEBOSS", new Boss("ICEBOSS", "Ice Boss", "ICE", 0.6f));
        this.Tracks.Add("FIREBOSS", new Boss("FIREBOSS", "Fire Boss", "VOLCANO", 0.6f));
        this.Tracks.Add("PORTALBOSS", new Boss("PORTALBOSS", "Portal Boss", "PORTAL", 0.6f));
        this.Tracks.Add("FINALBOSS", new Boss("FINALBOSS", "Final Boss", "CASTLE", 0.525f));
        this.Tracks.Add("MASTERBOSS", new Boss("MASTERBOSS", "Master Boss", "MASTER", 0.85f));

		this.Tracks.Add("MASTER", new Zone("MASTER", "Master Cave", 0.65f));

		// Registers this player with Services.World as an IWorldObject.
		Services.World.AddObject(this);
    }

    public void OnDestroy()
    {
    }

	/// <summary>
	/// Adds 1 to the floor before passing it on, as ZoneTransitionBegin does, so floor index 0
	/// reaches the tracks as 1. The zone name is passed as given and is not upper-cased, unlike in
	/// ZoneChange.
	/// </summary>
	public void PlayerStart(string zone, int floor, Point room)
	{
		foreach ( var track in Tracks )
			track.Value.OnZoneChange(zone, floor + 1, room);
	}

    /// <summary>
    /// Updates the Tracks' state as needed when a boss has spawned
    /// </summary>
    /// <param name="bossID">The track ID of the boss being spawned</param>
    public void BossSpawn(string bossID)
    {
        //Spawn the boss
        if (this.Tracks.ContainsKey(bossID))
        {
			// Begins the boss track only if it is not already ongoing, so a repeated spawn does
			// not start a second fade-in. An unknown ID is only logged.
			if ( !Tracks[bossID].IsOngoing )
				Tracks[bossID].Begin();
        }
        else
        {
            Debug.Log(string.Format("Music player doesn't contains the [{0}] track.", bossID));
        }
    }

    public void StopAllMusic(bool stopAmbiance = false)
    {
        previousTracks = new List<string>();

        foreach ( var track in Tracks )
        {
            if (stopAmbiance == true)
            {
                if (track.Value.IsOngoing)
                {
                    track.Value.End();
                    previousTracks.Add(track.Key);
                }
            }
            else
            {
                // Without stopAmbiance, keys containing _AMB are skipped: ITAN_AMB keeps playing
                // while ITAN ends. Only ongoing tracks are recorded, so tracks that were already
                // silent are never restarted.
                if (track.Key.Contains("_AMB") == false && track.Value.IsOngoing)
                {
                    track.Value.End();
                    previousTracks.Add(track.Key);
                }
            }
        }
    }

    /// <summary>
    /// Begins each recorded track unless its key exactly matches an ignoreList entry, then clears
    /// the record in both branches. Ignored tracks are therefore dropped rather than kept for
    /// later. Begin runs even if the track was started again after the stop.
    /// </summary>
    public void RestartPreviousTracks(string[] ignoreList = null)
    {
        if (ignoreList == null)
        {
            foreach (string trackName in previousTracks)
            {
                this.Tracks[trackName].Begin();
            }

            previousTracks.Clear();
        }
        else
        {
            foreach (string trackName in previousTracks)
            {
                bool ignore = false;

                for (int i = 0; i < ignoreList.Length; i++)
                {
                    if (trackName == ignoreList[i])
                    {
                        ignore = true;
                        break;
                    }
                }


                if (ignore == false)
                {
                    this.Tracks[trackName].Begin();
                }

            }

            previousTracks.Clear();
        }

    }

    /// <summary>
    /// Updates the Tracks' state as needed when a boss has died
    /// </summary>
    /// <param name="bossID">The track ID of the boss being killed</param>
    public void BossDied(string bossID)
    {
        if (this.Tracks.ContainsKey(bossID))
        {
            if (Tracks[bossID].IsOngoing)
                Tracks[bossID].End();
        }
        else
        {
            Debug.Log(string.Format("Music player doesn't contains the [{0}] track.", bossID));
        }
    }

    /// <summary>
    /// Upper-cases the zone name for every track. ZoneTransitionBegin passes a floor that is
    /// already shifted by 1.
    /// </summary>
    public void ZoneChange(string zoneName, int floor, Point room)
    {
        foreach (KeyValuePair<string, Base> track in Tracks)
        {
            // Update each track concurrently.
            track.Value.OnZoneChange(zoneName.ToUpper(),floor,room);
        }
    }

    #region "RoomTransition Events"

    public void PreRoomTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
        // Redirect the event to update any Rooms track with the target room
        string zoneName;
        Point roomIndex;

        // An object with no target that is not a DropPort sends the tracks to room (0,0) of ITAN.
        // When the room is being restarted, the tracks are left as they are instead.
        if (triggeredObject.Target == null && triggeredObject.TransportationType != World.TransportationObjectType.DropPort)
        {
            if (!restartingRoom)
            {
                zoneName = "ITAN";
                roomIndex = Point.Zero;
            }
            else
                return;
        }
        else
        {
            // Here the zone name always comes from the object's own room. Only the room index
            // follows the target, and a DropPort with no target uses its own room index.
            zoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
            if (triggeredObject.Target == null)
                roomIndex = triggeredObject.RoomID.Data.Index;
            else
                roomIndex = triggeredObject.Target.RoomID.Data.Index;
        }
        foreach (KeyValuePair<string, Base> track in Tracks)
        {
            // Update each track concurrently.
            track.Value.OnRoomChange(zoneName.ToUpper(), roomIndex);
        }
    }
    /// <summary>
    /// The remaining room transition handlers are empty, so tracks react only when a transition
    /// begins.
    /// </summary>
    public void PreRoomTransitionTick(float f)
    {
    }
    public void PreRoomTransitionEnd()
    {
    }
    public void RoomTransitionBegin(ITransportationObject triggeredObject)
    {
    }
    public void RoomTransitionTick(float f)
    {
    }
    public void RoomTransitionEnd()
    {
    }

    #endregion

    #region Zone Transition Events

    public void ZoneTransitionBegin(ITransportationObject triggeredObject, bool restartingRoom)
    {
		string zoneName = string.Empty;
		TransportationObjectHolder holder = triggeredObject as TransportationObjectHolder;

		// ITAN is chosen only when there is no target, the type is neither DropPort nor Warp, and
		// the object is not a TransportationObjectHolder flagged IsReallyReload. Even then, floor
		// and room still come from the object's own room.
		if ( triggeredObject.Target == null && triggeredObject.TransportationType != World.TransportationObjectType.DropPort && triggeredObject.TransportationType != World.TransportationObjectType.Warp
			&& ( holder == null || holder.IsReallyReload == false ))
		{
			zoneName = "ITAN";
		}
		else if (restartingRoom || triggeredObject.Target == null)
		{
			// Restarting a room or having no target keeps the object's own zone; for example, a
			// Warp with no target stays in its current zone. Floor and room below follow the same
			// rule.
			zoneName = triggeredObject.RoomID.Data.Floor.Zone.Name;
		}
		else
		{
			zoneName = triggeredObject.Target.RoomID.Data.Floor.Zone.Name;
		}

        int floor = 0;
        if (restartingRoom || triggeredObject.Target == null)
        {
            floor = triggeredObject.RoomID.Data.Floor.Index;
        }
        else
        {
            floor = triggeredObject.Target.RoomID.Data.Floor.Index;
        }

        Point roomIndex;
        if (restartingRoom || triggeredObject.Target == null)
        {
            roomIndex = triggeredObject.RoomID.Data.Index;
        }
        else
        {
            roomIndex = triggeredObject.Target.RoomID.Data.Index;
        }

		// The floor index is shifted by 1 here, so index 2 reaches the tracks as floor 3.
		ZoneChange(zoneName, floor + 1, roomIndex);

    }
    public void ZoneTransitionFadeOutTick(float f)
    {

    }
    public void ZoneTransitionFadeOutEnd()
    {
    }
    public void ZoneTransitionFadeInBegin()
    {
    }
    public void ZoneTransitionFadeInTick(float f)
    {
    }
    public void ZoneTransitionEnd()
    {
    }
    #endregion
}
