// Stand-in for SpriteManager 2's SpriteAnimationPump: the one object (made on first use, kept across scene loads) that steps every animating
// sprite each frame in unscaled game time, except sprites of paused layers.
using System.Collections.Generic;
using UnityEngine;

public class SpriteAnimationPump : MonoBehaviour
{
	private static SpriteAnimationPump _instance;

	private readonly List<SpriteBase> _sprites = new List<SpriteBase>();
	private readonly bool[] _paused = new bool[System.Enum.GetValues(typeof(SpriteLayer)).Length];
	private float _lastTime;

	private static SpriteAnimationPump Instance
	{
		get
		{
			if (_instance == null)
			{
				GameObject go = new GameObject("SpriteAnimationPump");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<SpriteAnimationPump>();
				_instance._lastTime = Time.realtimeSinceStartup;
			}
			return _instance;
		}
	}

	public static void Add(SpriteBase sprite)
	{
		if (!Instance._sprites.Contains(sprite))
		{
			Instance._sprites.Add(sprite);
		}
	}

	public static void Remove(SpriteBase sprite)
	{
		if (_instance != null)
		{
			_instance._sprites.Remove(sprite);
		}
	}

	public static void SetPause(SpriteLayer layer, bool paused)
	{
		Instance._paused[(int)layer] = paused;
	}

	public static void PauseAllExcept(SpriteLayer layer)
	{
		bool[] paused = Instance._paused;
		for (int i = 0; i < paused.Length; i++)
		{
			paused[i] = i != (int)layer;
		}
	}

	// Unscaled, so that a paused game (time scale 0) still animates the layers left running.
	private void Update()
	{
		float elapsed = Time.realtimeSinceStartup - _lastTime;
		_lastTime = Time.realtimeSinceStartup;
		foreach (SpriteBase sprite in _sprites.ToArray())
		{
			if (sprite == null)
			{
				_sprites.Remove(sprite);
				continue;
			}
			if (!_paused[(int)sprite.layer])
			{
				sprite.StepAnim(elapsed);
			}
		}
	}
}
