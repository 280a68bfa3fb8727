/*
 * Stores save profiles: Save and Load run as coroutines, while global settings save and load at
 * once. PlaySlot calls FastCheck to choose between loading a slot and starting anew.
 */
using System.Collections;

public interface IProFileInterface
{
	bool SuccessfulLoad { get; }

	void Start();
	IEnumerator Save(Profile profile, GlobalProfile globalProfile);
	void SaveGlobal(GlobalProfile globalProfile);
	IEnumerator Load(Profile profile);
	void LoadGlobal(GlobalProfile globalProfile);
	bool Delete(Profile profile);
	void FastCheck(Profile profile, out SelectSaveLayer.SaveFileCheck result);
}
