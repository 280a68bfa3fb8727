/*
 * Holds a light's radius, colour, intensity, on/off state and room-local tile position, and
 * registers it with its room's LightMap. The setters for radius, position and active state ask the
 * map to recompute only when the value changes and a map is attached. Colour and intensity need no
 * such call because the map reads them on every draw.
 */
using Core;
using UnityEngine;
using World;
using World.Interfaces;

using Utility = Core.Utility;

public class LightSource : MonoBehaviour
{
    private Room owningRoom;


    [SerializeField]
    private int _radius = 2;
    [SerializeField]
    private float _intensity = 1.0f;
    [SerializeField]
    private Color _color = new Color(1, 1, 1, 1);
    [SerializeField]
    private int _x;
    [SerializeField]
    private int _y;

    [SerializeField]
    private bool _active = true;

    private LightMap lightMap;
    
    public int Radius
    {
        get { return _radius; }
        set
        {
            if(_radius != value && lightMap != null) 
            { 
                lightMap.LightChanged();
            }
            _radius = value; 
        }
    }
    /// <summary>
    /// Set by Create and cleared by Destroy, so Destroy unregisters at most once per Create.
    /// </summary>
    public bool IsCreated { get; private set; }

    public float Intensity { get { return _intensity; } set { _intensity = value; } }
    public Color Color { get { return _color; } set { _color = value; } }

    public int X
    {
        get { return _x; }
        set
        {
            if (_x != value && lightMap != null)
            {
                lightMap.LightChanged();
            }
            _x = value;
        }
    }
    public int Y
    {
        get { return _y; }
        set
        {
            if (_y != value && lightMap != null)
            {
                lightMap.LightChanged();
            }
            _y = value;
        }
    }
    public bool IsActive
    {
        get { return _active; }
        set
        {
            if (_active != value && lightMap != null)
            {
                lightMap.LightChanged();
            }
            _active = value;
        }
    }

    //when the rooms light tile positon is set to a light source object give light map the positionds
    public void Create(Point tilePosition, IRoom owningRoom)
    {
        // The room's origin tile; subtracting it turns a world tile into coordinates within the
        // room, so tile (21, 13) in a room starting at (16, 11) gives (5, 2).
        Point roomTile = Utility.Position.ToTilePositionFromRoom(owningRoom.RoomID.Data.Index);
        X = tilePosition.X - roomTile.X;
        Y = tilePosition.Y - roomTile.Y;
        // The room must be a Room for its LightMap to be reached; the room is kept so Destroy can
        // find the same map.
        lightMap = (this.owningRoom = owningRoom as Room).LightMap;
        // Registering also marks the map dirty, so the light shows on the next tick.
        lightMap.Register(this);
        IsCreated = true;
    }

    public void Destroy()
    {
        if (IsCreated)
        {
            owningRoom.LightMap.Unregister(this);
            IsCreated = false;
        }
    }

    

}//end class LightSource

//end file LightSource.cs
