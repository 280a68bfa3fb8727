// Stand-in for SpriteManager 2's UVAnimation: a named animation of a sprite, its frames (UV rects), frame rate, loops and ping-pong.
using System;
using UnityEngine;

[Serializable]
public class UVAnimation
{
	public string name = "";
	public int index;
	public float framerate = 15f;

	// -1 loops for ever; 0 plays once; n plays once and loops n more times.
	public int loopCycles;

	// Plays forward then backward (ping-pong).
	public bool loopReverse;

	public Rect[] frames = new Rect[0];

	[NonSerialized] private int _curFrame = -1;
	[NonSerialized] private int _stepDir = 1;
	[NonSerialized] private int _numLoops;

	public UVAnimation()
	{
	}

	// A copy of the animation's settings and frames, with its own playback state.
	public UVAnimation(UVAnimation source)
	{
		name = source.name;
		index = source.index;
		framerate = source.framerate;
		loopCycles = source.loopCycles;
		loopReverse = source.loopReverse;
		frames = (Rect[])source.frames.Clone();
	}

	public int GetFrameCount()
	{
		return frames.Length;
	}

	public int GetCurPosition()
	{
		return _curFrame;
	}

	public void SetCurrentFrame(int f)
	{
		_curFrame = Mathf.Clamp(f, -1, frames.Length - 1);
	}

	// Seconds that one pass over the frames takes (loops and ping-pong not counted).
	public float GetLength()
	{
		return framerate != 0f ? frames.Length / framerate : 0f;
	}

	public Rect CurrentFrame
	{
		get { return frames[Mathf.Clamp(_curFrame, 0, frames.Length - 1)]; }
	}

	public void Reset()
	{
		_curFrame = -1;
		_stepDir = 1;
		_numLoops = 0;
	}

	// Moves to the next frame; false when the animation has ended (it stays on its last frame).
	public bool GetNextFrame()
	{
		if (frames.Length < 1)
		{
			return false;
		}
		int next = _curFrame + _stepDir;
		if (next >= 0 && next < frames.Length)
		{
			_curFrame = next;
			return true;
		}
		if (_stepDir > 0 && loopReverse)
		{
			_stepDir = -1;
			_curFrame = Mathf.Clamp(_curFrame - 1, 0, frames.Length - 1);
			return true;
		}
		if (loopCycles != -1 && _numLoops + 1 > loopCycles)
		{
			return false;
		}
		++_numLoops;
		if (loopReverse)
		{
			_stepDir = 1;
			_curFrame = Mathf.Clamp(_curFrame + 1, 0, frames.Length - 1);
		}
		else
		{
			_curFrame = 0;
		}
		return true;
	}
}
