// Stand-in for SpriteManager 2's sprite layers (as this game extended it): the layers that SpriteAnimationPump pauses and resumes.
public enum SpriteLayer
{
	Zero,
	PostZero,
	One,
	Two,
	Three,
	Four,
	PostFive
}
