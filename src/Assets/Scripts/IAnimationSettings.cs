/// <summary>
/// An animation's loop flag, current frame, frame count and length; the tools wait for Length.
/// </summary>
public interface IAnimationSettings
{
	bool Loop { get; set; }
	int CurrentFrame { get; }
	int FrameCount { get; }
	float Length { get; }
}
