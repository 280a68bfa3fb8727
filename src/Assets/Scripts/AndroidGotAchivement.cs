/*
 * Unlocks achievements by their enum names through the plugin, and only while signed in; onDone is
 * called right away either way, so callers go on even when nothing was sent.
 */
using System;
using System.Collections.Generic;

public class AndroidGotAchivement : IGotAchivement
{
	public void UnlockNew(Achivement achivement, Action onDone)
	{
		if (AndroidGPGPluginGet.IsSignedIn)
		{
			AndroidGPGPluginGet.Plugin.unlockAchievement(achivement.ToString());
		}
		if (onDone != null)
		{
			onDone();
		}
	}

	public void ReuploadAchivements(List<Achivement> achivements, Action onDone)
	{
		if (AndroidGPGPluginGet.IsSignedIn)
		{
			foreach (Achivement achivement in achivements)
			{
				AndroidGPGPluginGet.Plugin.unlockAchievement(achivement.ToString());
			}
		}
		if (onDone != null)
		{
			onDone();
		}
	}
}
