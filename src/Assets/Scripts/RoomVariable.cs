public struct RoomVariable<T> {
    public string ZoneID;
    public int FloorIndex;
    public int RoomX;
    public int RoomY;
    public T Value;

    public RoomVariable(string zoneID, int floorIndex, int roomX, int roomY, T value) {
        ZoneID = zoneID;
        FloorIndex = floorIndex;
        RoomX = roomX;
        RoomY = roomY;
        Value = value;
    }

    /// <summary>
    /// Compares location only and ignores Value. ZoneID uses ordinal string equality.
    /// </summary>
    public bool SameRoom(RoomVariable<T> other) {
        return this.ZoneID == other.ZoneID && this.FloorIndex == other.FloorIndex && this.RoomX == other.RoomX && this.RoomY == other.RoomY;
    }
}
