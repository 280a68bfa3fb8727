// Stand-in for UnityEngine.SocialPlatforms.ILocalUser (Unity engine): the player signed in to a social platform.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }

		void Authenticate(Action<bool> callback);

		void Authenticate(Action<bool, string> callback);
	}
}
