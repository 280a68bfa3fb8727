using Core;
using World;
using World.Interfaces;


using IRoomOb = World.Interfaces.IRoomObjectTransitions;
using OT = World.ObjectType;

using IRoom = World.Interfaces.IRoom;


using UL = UnityEngine;

using MTH = Core.Utility.Misc;

using UC = UnityEngine.Color;
using PO = Core.Point;
using Utility = Core.Utility;

public class LightSource : UL.MonoBehaviour
{
    private Room owningRoom;


    [UL.SerializeField]
    private int _radius = 2;
    [UL.SerializeField]
    private float _intensity = 1.0f;
    [UL.SerializeField]
    private UC _color = new UL.Color(1, 1, 1, 1);
    [UL.SerializeField]
    private int _x;
    [UL.SerializeField]
    private int _y;

    [UL.SerializeField]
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
    public bool IsCreated { get; private set; }

    public float Intensity { get { return _intensity; } set { _intensity = value; } }
    public UC Color { get { return _color; } set { _color = value; } }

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
    public void Create(PO tilePosition, IRoom owningRoom)
    {
        PO roomTile = Utility.Position.ToTilePositionFromRoom(owningRoom.RoomID.Data.Index);
        X = tilePosition.X - roomTile.X;
        Y = tilePosition.Y - roomTile.Y;
        lightMap = (this.owningRoom = owningRoom as Room).LightMap;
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
