/*
 * Unlocks one achievement or re-uploads a list; each reports completion through onDone.
 */
using System;
using System.Collections.Generic;

public interface IGotAchivement
{
	void UnlockNew(Achivement achivement, Action onDone);
	void ReuploadAchivements(List<Achivement> achivements, Action onDone);
}
