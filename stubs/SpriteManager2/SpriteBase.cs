// Stand-in for SpriteManager 2's SpriteBase: a sprite that plays UVAnimations frame by frame at their frame rate, driven by SpriteAnimationPump.
using System;
using UnityEngine;

[RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
public abstract class SpriteBase : MonoBehaviour
{
	public delegate void AnimCompleteDelegate(SpriteBase sprite);

	// World size of the sprite and its offset from the GameObject.
	public float width = 1f;
	public float height = 1f;
	public Vector3 offset = Vector3.zero;

	// Recompute width and height from the current frame (CalcSize) when the frame changes (there is no screen, so a
	// pixel-perfect sprite resizes as an auto-resized one does).
	public bool autoResize;
	public bool pixelPerfect;

	// The pause layer of SpriteAnimationPump that this sprite animates in.
	public SpriteLayer layer = SpriteLayer.Zero;

	// The game's SpriteResource that this sprite was made from (a stub cannot name the game's types).
	public object myResource;

	// Seconds of rounding in the summed frame times that still count as a whole animation frame.
	private const float FrameTolerance = 1e-4f;

	[NonSerialized] private UVAnimation _curAnim;
	[NonSerialized] private bool _animating;
	[NonSerialized] private bool _deleted;
	[NonSerialized] private float _timeBetweenAnimFrames;
	[NonSerialized] private float _timeSinceLastFrame;
	[NonSerialized] private AnimCompleteDelegate _animCompleteDelegate;
	[NonSerialized] private Vector2 _sizeUnitsPerUV;

	protected abstract UVAnimation[] Animations { get; }

	public int CurAnimIndex
	{
		get { return _curAnim != null ? _curAnim.index : -1; }
	}

	public bool IsAnimating()
	{
		return _animating;
	}

	public void SetAnimCompleteDelegate(AnimCompleteDelegate del)
	{
		_animCompleteDelegate = del;
	}

	public UVAnimation GetAnim(string name)
	{
		foreach (UVAnimation anim in Animations)
		{
			if (anim.name == name)
			{
				return anim;
			}
		}
		return null;
	}

	public void PlayAnim(int index)
	{
		PlayAnim(index, 0);
	}

	public void PlayAnim(int index, int frame)
	{
		UVAnimation[] animations = Animations;
		if (index >= 0 && index < animations.Length)
		{
			PlayAnim(animations[index], frame);
		}
	}

	public void PlayAnim(string name)
	{
		PlayAnim(name, 0);
	}

	public void PlayAnim(string name, int frame)
	{
		UVAnimation anim = GetAnim(name);
		if (anim != null)
		{
			PlayAnim(anim, frame);
		}
	}

	// Starts the animation at the frame; a single-frame animation shows that frame and reports its end at once.
	private void PlayAnim(UVAnimation anim, int frame)
	{
		if (_deleted)
		{
			return;
		}
		_curAnim = anim;
		anim.Reset();
		anim.SetCurrentFrame(frame - 1);
		_timeBetweenAnimFrames = anim.framerate != 0f ? 1f / anim.framerate : 1f;
		_timeSinceLastFrame = _timeBetweenAnimFrames;
		if (anim.GetFrameCount() > 1 && anim.framerate != 0f)
		{
			_animating = true;
			SpriteAnimationPump.Add(this);
			StepAnim(0f);
		}
		else
		{
			PauseAnim();
			if (_animCompleteDelegate != null)
			{
				_animCompleteDelegate(this);
			}
			if (anim.GetFrameCount() > 0)
			{
				StepAnim(0f);
			}
		}
	}

	// Plays the animation unless it is the one already playing.
	public void DoAnim(string name)
	{
		if (_curAnim == null || _curAnim.name != name || !_animating)
		{
			PlayAnim(name);
		}
	}

	public void PauseAnim()
	{
		_animating = false;
		SpriteAnimationPump.Remove(this);
	}

	public void UnpauseAnim()
	{
		if (_curAnim == null || _deleted)
		{
			return;
		}
		_animating = true;
		SpriteAnimationPump.Add(this);
	}

	public void SetFramerate(float fps)
	{
		if (_curAnim == null)
		{
			return;
		}
		_curAnim.framerate = fps;
		_timeBetweenAnimFrames = fps != 0f ? 1f / fps : 1f;
	}

	// Advances the current animation by the seconds given; false once it has ended (or there is none).
	internal bool StepAnim(float time)
	{
		if (_curAnim == null)
		{
			return false;
		}
		_timeSinceLastFrame += Mathf.Max(0f, time);
		bool frameChanged = false;
		while (_timeSinceLastFrame >= _timeBetweenAnimFrames - FrameTolerance)
		{
			if (!_curAnim.GetNextFrame())
			{
				PauseAnim();
				FrameChanged();
				if (_animCompleteDelegate != null)
				{
					_animCompleteDelegate(this);
				}
				return _animating;
			}
			_timeSinceLastFrame -= _timeBetweenAnimFrames;
			frameChanged = true;
		}
		if (frameChanged)
		{
			FrameChanged();
		}
		return true;
	}

	private void FrameChanged()
	{
		if (autoResize || pixelPerfect)
		{
			CalcSize();
		}
	}

	// Sizes the sprite to the current frame, keeping the world units per UV unit of the size it had on its first frame.
	public void CalcSize()
	{
		if (_curAnim == null || _curAnim.GetFrameCount() == 0)
		{
			return;
		}
		Rect frame = _curAnim.CurrentFrame;
		if (_sizeUnitsPerUV == Vector2.zero)
		{
			if (frame.width == 0f || frame.height == 0f)
			{
				return;
			}
			_sizeUnitsPerUV = new Vector2(width / frame.width, height / frame.height);
		}
		width = frame.width * _sizeUnitsPerUV.x;
		height = frame.height * _sizeUnitsPerUV.y;
	}

	public void SetSize(float width, float height)
	{
		this.width = width;
		this.height = height;
		_sizeUnitsPerUV = Vector2.zero;
	}

	// Stops animating and destroys the sprite's GameObject.
	public void Delete()
	{
		if (_deleted)
		{
			return;
		}
		_deleted = true;
		PauseAnim();
		Destroy(gameObject);
	}

	private void OnDestroy()
	{
		SpriteAnimationPump.Remove(this);
	}
}
