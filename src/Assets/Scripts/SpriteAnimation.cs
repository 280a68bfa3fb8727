/*
 * Wraps a PackedSprite behind IAnimatedObject. Play calls pass animation ids to the sprite and
 * clear IsDone. The sprite's completion callback, registered in the constructor, sets IsDone and
 * raises ReachedEnd. Settings exposes one UVAnimation's framerate, looping and frame position; a
 * loopCycles of -1 means endless looping. The remaining members forward to the sprite's
 * GameObject, renderer material and size.
 */
using System;
using Core;
using UnityEngine;

public class SpriteAnimation : IAnimatedObject
{
    private PackedSprite sprite;

    public event Action<IAnimatedObject> ReachedEnd;

    public SpriteAnimation(PackedSprite packedSprite)
    {
        sprite = packedSprite;
        packedSprite.SetAnimCompleteDelegate(AnimationCompleted);
        IsDone = false;
    }

    public class Settings : IAnimationSettings
    {
        private UVAnimation uvAnimation;

        public Settings(UVAnimation animation)
        {
            uvAnimation = animation;
        }

        public float FPS
        {
            get { return uvAnimation.framerate; }
            set { uvAnimation.framerate = value; }
        }

        public bool Loop
        {
            get { return uvAnimation.loopCycles == -1; }
            set
            {
                // Turning Loop off sets a single cycle, so LoopCycles then reads 1 rather than any
                // earlier count.
                if (value)
                    uvAnimation.loopCycles = -1;
                else
                    uvAnimation.loopCycles = 1;
            }
        }

        public bool PingPong
        {
            get { return uvAnimation.loopReverse; }
            set
            {
                uvAnimation.loopReverse = value;
            }
        }

        public int LoopCycles
        {
            get { return uvAnimation.loopCycles; }
            set
            {
                uvAnimation.loopCycles = value;
            }
        }

        public int CurrentFrame
        {
            get { return uvAnimation.GetCurPosition(); }
            set
            {
                uvAnimation.SetCurrentFrame(value);
            }
        }

        public int FrameCount
        {
            get { return uvAnimation.GetFrameCount(); }
        }

        public float Length
        {
            get { return uvAnimation.GetLength(); }
        }
    }

    #region Accessors
    public GameObject GameObject { get { return sprite.gameObject; } }
    public Transform Transform { get { return sprite.transform; } }
    public PackedSprite PackedSprite { get { return sprite; } }
    public bool IsAlive { get { return sprite != null; } }
    public bool Visible
    {
        get { return GameObject.active; }
        set { GameObject.active = value; }
    }
    public Color Color
    {
        // Renderer.material gives this renderer its own material instance, so colour changes
        // affect only this sprite.
        get { return sprite.GetComponent<Renderer>().material.color; }
        set { sprite.GetComponent<Renderer>().material.color = value; }
    }
    public Material Material { get { return sprite.GetComponent<Renderer>().material; } }
    public float Alpha
    {
        get { return Color.a; }
        set
        {
            // Color is a struct, so alpha is changed on a copy and then written back whole.
            Color color = Color;
            color.a = value;
            Color = color;
        }
    }
    public Vector3 Offset
    {
        get { return sprite.offset; }
        set
        {
            sprite.offset = value;
            // Only sprites that auto-resize or are pixel-perfect get their size recalculated after
            // the change.
            if (sprite.autoResize || sprite.pixelPerfect)
                sprite.CalcSize();
        }
    }
    public float Width { get { return sprite.width; } }
    public float Height { get { return sprite.height; } }
    public bool IsDone { get; private set; }
    public bool Paused
    {
        // This reads true whenever the sprite isn't animating, including after a non-looping
        // animation has finished.
        get { return !sprite.IsAnimating(); }
        set
        {
            if (value)
                sprite.PauseAnim();
            else
                sprite.UnpauseAnim();
        }
    }
    #endregion

    private void AnimationCompleted(SpriteBase sprite)
    {
        IsDone = true;

        // IsDone is set for any completion the handler receives, but ReachedEnd fires only when
        // the completed sprite is this wrapper's own sprite.
        if (ReachedEnd != null && sprite == this.sprite)
            ReachedEnd(this);
    }

    public IAnimationSettings GetAnimation(string id)
    {
        return new Settings(sprite.GetAnim(id));
    }

    public void PlayLoop(string id)
    {
        // The loop count is written to the animation before it plays; -1 loops without end, and a
        // count of 2 plays two cycles.
        sprite.GetAnim(id).loopCycles = -1;
        sprite.PlayAnim(id);
        IsDone = false;
    }

    public void PlayCycles(string id, int cycles)
    {
        sprite.GetAnim(id).loopCycles = cycles;
        sprite.PlayAnim(id);
        IsDone = false;
    }

    public void Play(string id)
    {
        sprite.DoAnim(id);
        IsDone = false;
    }

    public void Restart(string id)
    {
        sprite.PlayAnim(id);
        IsDone = false;
    }

    public void PlaySingleFrame(string id, int frame)
    {
        // The frame is shown and the size refreshed where needed. The animation is then paused so
        // the frame stays on screen.
        sprite.PlayAnim(id, frame);
        if (sprite.autoResize || sprite.pixelPerfect)
            sprite.CalcSize();
        sprite.PauseAnim();
        IsDone = false;
    }

    public void Destroy()
    {
        // Material instances made through Renderer.material aren't freed with their object, so
        // this one is destroyed explicitly before the sprite is deleted.
        UnityEngine.Object.Destroy(sprite.gameObject.GetComponent<Renderer>().material);
        sprite.Delete();
    }
}
