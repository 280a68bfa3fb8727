// Stand-in for SpriteManager 2's PackedSprite: a sprite whose animations come from a packed atlas; holds its UVAnimations.
using System;

public class PackedSprite : SpriteBase
{
	public UVAnimation[] animations = new UVAnimation[0];

	[NonSerialized] private bool _ownAnimations;

	// A sprite plays its own copies of the animations, so that copies made by Instantiate do not share playback state.
	protected override UVAnimation[] Animations
	{
		get
		{
			if (!_ownAnimations)
			{
				UVAnimation[] own = new UVAnimation[animations.Length];
				for (int i = 0; i < own.Length; i++)
				{
					own[i] = new UVAnimation(animations[i]);
				}
				animations = own;
				_ownAnimations = true;
			}
			return animations;
		}
	}
}
