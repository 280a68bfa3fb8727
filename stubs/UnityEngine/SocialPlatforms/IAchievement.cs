// Stand-in for UnityEngine.SocialPlatforms.IAchievement (Unity engine): an achievement of a social platform; the game only names its type.
namespace UnityEngine.SocialPlatforms
{
	public interface IAchievement
	{
	}
}
