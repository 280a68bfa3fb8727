/*
 * On Steam, forwards each achievement added to the global profile to SteamStandIn once, with sent
 * counting those already passed on.
 */
using UnityEngine;

public class SteamAchivementManager : MonoBehaviour, IAchivementManager
{
	private int sent;

	private void Awake()
	{
		enabled = Platform.IsSteam;
	}

	private void Update()
	{
		GlobalProfile profile = GlobalProfile.Instance;
		if (profile == null)
		{
			return;
		}
		for (; sent < profile.Achivements.Count; sent++)
		{
			SteamStandIn.SetAchievement(profile.Achivements[sent].ToString());
		}
	}
}
