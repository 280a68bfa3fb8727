/*
 * Keeps a per-room grid of tile light colours and shows it as a texture on this object's renderer.
 * Setup sizes the grid and texture, and lights and blocking tiles are then added with Register,
 * each change setting a dirty flag. On a Tick with the flag set, each active source gets its own
 * intensity grid from distance falloff and a line-of-sight test against block tiles. Then, on
 * every Tick, the source grids are scaled by each light's current colour and intensity, summed
 * into colorMap and uploaded. Room transitions drive activation, ticking and deactivation.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;
using World;
using World.Interfaces;

using ConstantTypes = Core.ConstantTypes;

public class LightMap : MonoBehaviour, IUpdatable, IRoomObjectTransitions
{
    /// <summary>
    /// Pairs a light with its own width * height intensity grid, kept between recomputes so Draw
    /// can reuse it on every tick.
    /// </summary>
    private struct Source
    {
        public LightSource Light;
        /// <summary>
        /// Indexed with ToIndex; a value is 0 for unlit tiles, or 1 minus distance over falloff
        /// radius.
        /// </summary>
        public float[] intensityMap;

        public Source(LightSource light, int width, int height)
        {
            Light = light;
            intensityMap = new float[width * height];
        }

        public void ClearIntensityMap()
        {
            for (int i = 0; i < intensityMap.Length; i++)
            {
                intensityMap[i] = 0;
            }
        }
    }

    // Used to keep track of where collisions are
    private bool[] collisionMap;
    // The color map is the map of the lightmap
    private Color[] colorMap;

    // The world width and height of the lightmap
    private int width;
    private int height;

    [SerializeField] private Texture2D texture;

    //litsources and block transform
    private List<Source> sources;

    /// <summary>
    /// Transforms whose local position marks a tile that stops light.
    /// </summary>
    private List<Transform> blocks;

    /// <summary>
    /// Dirty flag; Compute runs on the next Tick only when this is set.
    /// </summary>
    private bool updateLightMap;
    private int lightingIndex;
    
    public int UpdateOrder => Constants.UpdateOrder.LightMap;
    public int StartOrder => Constants.StartupOrder.LightMap;

    public int LightingIndex => lightingIndex;
    /// <summary>
    /// Lighting settings picked by the index given to Setup; ComputeSource reads Mix from here.
    /// </summary>
    public ConstantTypes.Lightings.LightSettings Settings => Constants.Lightings.GetLighting(lightingIndex);

    public Color GetColorAt(Point tile)
    {
        // Returns the colour from the last Draw or Clear rather than computing it; the tile must
        // lie inside the grid.
        return colorMap[ToIndex(tile.X, tile.Y)];
    }
    public void LightChanged() { updateLightMap = true; }

    public void Activate()
    {
        updateLightMap = true;
        Services.PostProcessCamera.Overlay.SetLighting(lightingIndex);
       
        // Clearing and committing uploads an all-black texture, so the room starts dark until its
        // first Tick draws.
        Clear();
        Commit();

        // From here UpdateManager calls Tick each update until Deactivate.
        Core.UpdateManager.Add(this);
    }

    public void Deactivate()
    {
        Core.UpdateManager.Remove(this);
    }
    
    public void Initialize() { }

    public void Cleanup() { }

    //Create lightmap
    public void Setup(int width, int height, int lightingIndex)
    {
        Vector3 pos = gameObject.transform.localPosition;
        // Centres the object on the room rectangle, which extends along +x and -y; a 16 x 10 room
        // puts it at (8, -5).
        pos.x = width / 2.0f;
        pos.y = -height / 2.0f;

        gameObject.transform.localPosition = pos;
        gameObject.transform.localRotation = Quaternion.Euler(-90f, 0f, 0f);

        Vector3 scale = gameObject.transform.localScale;
        // x and z are multiplied by a tenth of the tile counts, so a 16 x 10 room multiplies them
        // by 1.6 and 1.0.
        scale.x *= width * 0.1f;
        scale.z *= height * 0.1f;
        gameObject.transform.localScale = scale;

        this.width = width;
        this.height = height;
        this.lightingIndex = lightingIndex;
        blocks = new List<Transform>();
        sources = new List<Source>();
        // One colour and one collision flag per tile, in ToIndex order.
        colorMap = new Color[width * height];
        collisionMap = new bool[width * height];

        // One texel per tile, with no mipmaps; clamping stops edge texels from wrapping.
        texture = new Texture2D(width, height, TextureFormat.ARGB32, false);
        texture.filterMode = FilterMode.Trilinear;
        texture.wrapMode = TextureWrapMode.Clamp;

        GetComponent<Renderer>().material.mainTexture = texture;
    }

    public void Destroy()
    {
        // After this colorMap is null, so Tick returns at once.
        Object.Destroy(texture);
        Object.Destroy(GetComponent<Renderer>().material);
        blocks.Clear();
        sources.Clear();
        colorMap = null;
        collisionMap = null;
        texture = null;
    }

    public void Register(LightSource source)
    {
        // Each call adds an entry, so registering the same light twice makes it count twice in
        // Draw, and Unregister removes only the first match.
        sources.Add(new Source(source, width, height));
        updateLightMap = true;
    }
    public void Register(Transform block)
    {
        blocks.Add(block);
        updateLightMap = true;
    }

    public void Unregister(LightSource source)
    {
        for (int i = 0; i < sources.Count; i++)
        {
            if (sources[i].Light == source)
            {
                sources.RemoveAt(i);
                break;
            }
        }
        updateLightMap = true;
    }
    public void Unregister(Transform block)
    {
        blocks.Remove(block);
        updateLightMap = true;
    }

    public void Tick()
    {
        // Nothing is done before Setup or after Destroy.
        if (colorMap == null) { return; }

        if (updateLightMap)
        {
            Compute();
            updateLightMap = false;
        }

        // Draw and Commit run every tick even without a recompute, so changes to a light's Color
        // or Intensity, which do not set the dirty flag, still show.
        Draw();
        Commit();
    }

    public void LateTick() { }

    //Checks for collision on the block vectors and then sends it to a function for source intensity to follow 
    private void Compute()
    {
        for (int i = 0; i < colorMap.Length; i++)
        {
            // The map is rebuilt from scratch, so a moved block no longer marks its old tile.
            collisionMap[i] = false;
        }

        for (int i = 0; i < blocks.Count; i++)
        {
            Vector3 pos = blocks[i].localPosition;
            // Local y is negated because tiles run downward, so a block at (3, -2) marks tile (3,
            // 2); the truncated position must fall inside the grid.
            collisionMap[ToIndex((int)pos.x, -(int)pos.y)] = true;
        }

        for (int i = 0; i < sources.Count; i++)
        {
            // Cleared for inactive lights too, so a light switched off adds nothing in Draw.
            sources[i].ClearIntensityMap();
            if (sources[i].Light.IsActive)
            {
                ComputeSource(sources[i]);
            }
        }
    }
    
    //draw ths color map
    private void Draw()
    {
        Clear();
        for (int i = 0; i < sources.Count; i++)
        {
            // Contributions add, so overlapping lights sum per channel.
            Color color = sources[i].Light.Color *sources[i].Light.Intensity;
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int index = ToIndex(x, y);
                    colorMap[index] += color * sources[i].intensityMap[index];
                }
            }
        }
    }

    private void Clear()
    {
        for (int i = 0; i < colorMap.Length; i++)
        {
            colorMap[i] = Color.black;
        }
    }

    //Draws Texture
    private void Commit()
    {
        texture.SetPixels(0, 0, width, height, colorMap);
        // Apply uploads the pixels set above to the GPU.
        texture.Apply();
    }
    
    //Source light area from the collision algorithm
    private void ComputeSource(Source source)
    {
        //setting the light map edge with this x and y
        //also int type for optimization and just getting rid of decimal points
        int radius;
        // A Mix above 1 widens the lit area by Mix - 1 tiles, never less than zero, with Mix
        // truncated to int; Radius 2 and Mix 2.5 give radius 3.
        int mix = (int)Settings.Mix - 1;
        if(mix < 0) { mix = 0; }
        radius = source.Light.Radius + mix;
        float falloffRadius = radius;
        // Small lights fade faster: a radius of 3 falls off over 2.4 tiles, so a tile 2 away gets
        // 1 - 2 / 2.4, about 0.17.
        if(falloffRadius < 4) { falloffRadius *= 0.8f; }

        Vector2 sourcePos = new Vector2(source.Light.X, source.Light.Y);
        //this loop traveres tile size of source radius
        int xStart = (source.Light.X - radius);
        int xEnd = (source.Light.X + radius);
        // The end bounds are exclusive, so each axis covers the light's coordinate minus radius up
        // to plus radius - 1.
        for (int x = xStart; x < xEnd; x++)
        {
            for (int y = source.Light.Y - radius; y < (source.Light.Y + radius); y++)
            {
                // Computed before the bounds check but used only inside it, where it is valid.
                int index = ToIndex(x, y);

                //Making sure is still within light radius
                if (x > -1 && x < width && y > -1 && y < height)
                {
                    Vector2 tilePos = new Vector2(x, y);
                    float intensity = 1f - (tilePos-sourcePos).magnitude/falloffRadius;
             
                    //making sure to stay in boundries to make sure draws nothing in error
                    if (intensity > 0)
                    {
                            bool blockedAtEnd;

                            // A tile stays dark when the line from the light to it crosses two or
                            // more blocked tiles. With only one, it is still lit, so a wall tile
                            // facing the light and a tile behind a single block both get light.
                            int collisions = CollisionsBetween(source.Light.X, source.Light.Y, x, y, out blockedAtEnd);
                            if (collisions == 2) continue;
                            source.intensityMap[index] = intensity;
                    } //end if intensity >> 0

                } // end if x > -1

            } // end for y loop

        }// end for x loop
    }

    /// <summary>
    /// Maps (x, y) to (y + 1) * width - (x + 1), which reverses x within each row; with width 10,
    /// (0,0) gives 9, (9,0) gives 0 and (0,1) gives 19. An out-of-range x lands in a neighbouring
    /// row, so callers check bounds first.
    /// </summary>
    private int ToIndex(int x, int y)
    {
        y++;
        x++;
        return y * width - x;
    }

    /// <summary>
    /// Walks the Bresenham line from (x0, y0) to (x1, y1), both ends included, counting tiles
    /// marked in collisionMap. It returns 2 as soon as a second blocked tile is found; otherwise it
    /// returns the count on reaching the end tile, with blockedAtEnd true only when that tile is
    /// blocked.
    /// </summary>
    private int CollisionsBetween(int x0, int y0, int x1, int y1, out bool blockedAtEnd)
    {
        int dx = System.Math.Abs(x1 - x0);
        int dy = System.Math.Abs(y1 - y0);

        int sx = x0 < x1 ? 1 : -1;
        int sy = y0 < y1 ? 1 : -1;
        // err tracks the offset from the ideal line; doubling it into e2 decides whether a step
        // moves in x, in y or in both.
        int err = dx - dy;
        int collisions = 0;
        bool endBlocked = false;

        while (true)
        {
            if (CheckTile(x0, y0))
            {
                collisions++;
                if (collisions > 1)
                {
                    blockedAtEnd = false;
                    return collisions;
                }
                if (x0 == x1 && y0 == y1)
                {
                    endBlocked = true;
                }
            }

            if (x0 == x1 && y0 == y1)
            {
                blockedAtEnd = endBlocked;
                return collisions;
            }

            int e2 = 2 * err;
            if (e2 > -dy)
            {
                err -= dy;
                x0 += sx;
            }

            if (e2 < dx)
            {
                err += dx;
                y0 += sy;
            }
        }
    }

    private bool CheckTile(int x, int y)
    {
        return collisionMap[ToIndex(x, y)];
    }


    #region Transitions
    public void EnterTransitionBegin()
    {
        // Entering the room activates the map and starts regular ticking.
        Activate();
    }

    public void EnterTransitionTick(float f)
    {
        // Ticked during transitions too, so the lighting keeps being drawn while the rooms change.
        Tick();
    }

    public void EnterTransitionEnd()
    {
    }

    public void ExitTransitionBegin()
    {
    }

    public void ExitTransitionTick(float f)
    {
        Tick();
    }

    public void ExitTransitionEnd()
    {
        // Stops UpdateManager ticks once the room has been left.
        Deactivate();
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
    #endregion

}//end of class LightMap

//end file LightMap.cs
