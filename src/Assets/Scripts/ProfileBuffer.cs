using System.Collections.Generic;

/// <summary>
/// Collects profile changes so they can be applied to a Profile later in one Append call.
/// </summary>
public class ProfileBuffer {
    private List<Profile.Timer> timers = new List<Profile.Timer>();
    private List<int> warps = new List<int>();
    private List<RoomVariable<bool>> chests = new List<RoomVariable<bool>>();
    private List<RoomVariable<int>> triggers = new List<RoomVariable<int>>();
    private List<RoomVariable<bool>> rooms = new List<RoomVariable<bool>>();

    public ProfileBuffer() {
        IsEmpty = true;
    }

    /// <summary>
    /// False after any Add call and true again only once Append has run.
    /// </summary>
    public bool IsEmpty {get; private set;}

    public void AddTimer(Profile.Timer timer) {
        this.IsEmpty = false;
        this.timers.Add(timer);
    }

    public void AddWarp(int warpID) {
        this.IsEmpty = false;
        this.warps.Add(warpID);
    }

    public void AddChest(RoomVariable<bool> chest) {
        this.IsEmpty = false;
        this.chests.Add(chest);
    }

    public void AddTrigger(RoomVariable<int> trigger) {
        this.IsEmpty = false;
        this.triggers.Add(trigger);
    }

    public void AddRooms(RoomVariable<bool> room) {
        this.IsEmpty = false;
        this.rooms.Add(room);
    }

    /// <summary>
    /// Replays in a fixed order: timers, warps, chests, triggers, rooms. If a profile call throws,
    /// nothing is cleared, so a later Append replays every entry again.
    /// </summary>
    public void Append(Profile profile) {
        foreach (Profile.Timer timer in timers)
            profile.AddTimer(timer.Zone, timer.Seconds);
        foreach (int warp in warps)
            profile.ActivateWarp(warp);
        foreach (var chest in chests)
            profile.OpenChest(chest.ZoneID, chest.FloorIndex, chest.RoomX, chest.RoomY);
        foreach (var trigger in triggers)
            profile.UnlockTriggerInRoom(trigger.ZoneID, trigger.FloorIndex, trigger.RoomX, trigger.RoomY, trigger.Value);
        foreach (var room in rooms)
            profile.ExploreRoomPart(room.ZoneID, room.FloorIndex, room.RoomX, room.RoomY);

        timers.Clear();
        warps.Clear();
        chests.Clear();
        triggers.Clear();
        rooms.Clear();

        IsEmpty = true;
    }
}
