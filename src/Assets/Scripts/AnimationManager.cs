using UnityEngine;
using System.Collections.Generic;
using Core;
using World.Interfaces;

// Creates animations
public class AnimationManager : MonoBehaviour, IUpdatable {
  // The mapping of animations to their corresponding sprite resources
  [SerializeField]
  private AnimationMap _animationMap;

  /// <summary>
  /// The tileset the caches were filled for. ChangeTileset compares it with the world's active
  /// tileset.
  /// </summary>
  private int currentTileset;

  // A dictionary of animation name to sprite resource (for the tilesets, this will be the grass animation or whatever (from AnimationMap), but for others, like Link, it'll be the actual name in the resources).
  private Dictionary<string, SpriteResource> spriteMap = new Dictionary<string, SpriteResource>();

  // A dictionary of sprite object name (like LinkSpriteRes) to the actual SpriteResource instance (the packed sprite)
  private Dictionary<string, SpriteResource> loadedResources = new Dictionary<string, SpriteResource>();
  /// <summary>
  /// Tileset entries are kept apart so a tileset change can evict them from both caches.
  /// </summary>
  private Dictionary<string, SpriteResource> tilesetSprites = new Dictionary<string, SpriteResource>();

  public int UpdateOrder
  {
    get { return StartOrder; }
  }

  public int StartOrder
  {
    get { return Constants.StartupOrder.AnimationManager; }
  }

  void Awake() {
    // It is registered with the update manager only until Initialize, which removes it again.
    Core.Utility.Components.ShowErrorOnMultipleInstances(this);
    UpdateManager.Add(this);
  }

  // Creates a container filled with animation and associates it with the container. Returns the container, which must have its "Destroy" method called when needed.
  public SpriteAnimation CreateAnimation(string name, Transform container)
  {
    // Runs first so the check below and both caches use the active tileset.
    ChangeTileset();    

    if(!_animationMap.HasAnimation(name, currentTileset))
      throw new System.ArgumentException(string.Format("No registered animation with name {0} in tileset {1}", name, currentTileset), "name");

    PackedSprite sprite = null;
    SpriteResource resource;

    // See if we've already made a packedsprite reference for this sprite.
    if (spriteMap.TryGetValue(name, out resource))
    {
      // An invalid resource is dropped so the sprite is looked up again below.
      if (resource.IsValid) {
        sprite = resource.Sprite;
      } else {
        spriteMap.Remove(name);
      }
    }

    if (sprite == null)
    {
      // Ok, we haven't. If we're here, we might not have even loaded the packedsprite resource, so let's grab that
      AnimationMap.TableEntry entry = _animationMap.GetAnimation(name, currentTileset);
      if (entry.Sprite == null) { // If the sprite is null, then we haven't loaded the resource, and we'll have to.

        // See if we have already loaded the resource we need...
        if (loadedResources.TryGetValue(entry._spriteRes, out resource)) {
          if (resource.IsValid) {
            sprite = resource.Sprite;
          } else {
            resource = null;
            loadedResources.Remove(entry._spriteRes);
          }
        }
      
        // ... and if not, load and cache it
        if(resource == null) {
          resource = new SpriteResource(entry._spriteRes);
          sprite = resource.Sprite;
          if (sprite == null) {
            throw new System.Exception("sprite " + entry._spriteRes + " is null");
          }
          // Reached only when the key is missing or was just removed, so Add does not meet a
          // duplicate.
          loadedResources.Add(entry._spriteRes, resource);
        }

        // It's a tileset
        if (_animationMap.IsTileset(name, currentTileset)) {
          if (!tilesetSprites.ContainsKey(name)) {
            tilesetSprites.Add(name, resource);
          }
        }

        // Store the sprite for later
        spriteMap.Add(name, resource);
      }
      else
      {
        // Just grab the preused packed sprite then, no need to go through all that stuff.
        sprite = entry.Sprite;
      }
    }

    // Instance the packedsprite, no matter where it came from
    PackedSprite newSprite = GameObject.Instantiate(sprite);

    newSprite.transform.parent = container;
    // The clone's local position is set from the source sprite's world position.
    newSprite.transform.localPosition = sprite.transform.position;

    // Each instance adds a reference to its resource.
    newSprite.myResource = resource;
    if (resource != null) {
      resource.AddRef ();
    }

    return new SpriteAnimation(newSprite);
  }

  public Texture GetFloorTexture()
  {
    ChangeTileset();
    return _animationMap.GetFloorTexture(currentTileset);
  }

  private void ChangeTileset() {
    // See if the tileset is different than what we have loaded now - this only happens on dungeon change, which should be pretty rare.
    if (currentTileset != Services.World.ActiveTilesetIndex) {
      foreach (KeyValuePair<string, SpriteResource> kvp in tilesetSprites) {
        spriteMap.Remove(kvp.Key);
        // Dropping the tileset entries from both caches makes the next CreateAnimation load them
        // again for the new tileset.
        loadedResources.Remove(kvp.Value.SpriteName);
      }
      tilesetSprites.Clear();
      currentTileset = Services.World.ActiveTilesetIndex;
    }
  }

  public void Initialize() {
    currentTileset = Services.World.ActiveTilesetIndex;
    UpdateManager.Remove(this);
  }

  public void Cleanup() { }

  public void Tick() { }

  public void LateTick() {  }
}
