/*
 * Fills four text meshes with the fastest times from the current global profile each time the
 * layer begins.
 */
using UnityEngine;
using System;

public class MainMenuTimesScreen : MainMenuLayer {
	[SerializeField] private TextMesh _all;
	[SerializeField] private TextMesh _firePortal;
	[SerializeField] private TextMesh _fireIce;
	[SerializeField] private TextMesh _portalIce;

	private void SetTime(TextMesh textMesh, float time)
	{
		// Zero or negative means no time was recorded and shows the dashed placeholder. Otherwise
		// 3725.456 seconds reads 01:02:05.45, the hundredths being milliseconds divided by 10. A
		// time of a day or more gets a leading day count.
		if (time > 0)
		{
			TimeSpan ts = TimeSpan.FromSeconds(time);
			if (ts.Days > 0)
				textMesh.text = string.Format("{0}d:{1}:{2}:{3}.{4}", ts.Days.ToString("00"), ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"), (ts.Milliseconds / 10).ToString("00"));
			else
				textMesh.text = string.Format("{0}:{1}:{2}.{3}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"), (ts.Milliseconds / 10).ToString("00"));
		}
		else
			textMesh.text = "--:--:--.--";
	}
	
	public override void Begin(MainMenuController controller)
	{
		base.Begin (controller);
		Activate(controller.GetCurrentGlobalProfile());
	}
	
	private void Activate(GlobalProfile profile)
	{
		SetTime(_all, profile.FastestAllItems);
		SetTime(_firePortal, profile.FastestFirePortal);
		SetTime(_fireIce, profile.FastestFireIce);
		SetTime(_portalIce, profile.FastestPortalIce);
	}
	
	private void Deactivate()
	{
		Core.Utility.Misc.SetActiveRecursively(gameObject, false);
	}
}
