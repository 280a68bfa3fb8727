// Stand-in for UnityEngine.SocialPlatforms.IAchievement (Unity engine): an achievement of a social platform.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
		string id { get; }

		double percentCompleted { get; }
	}
}
