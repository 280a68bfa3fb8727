/*
 * Refreshes the three save slot displays each time the menu layer begins. For each slot it
 * fast-checks the profile numbered one higher than the slot index. It then shows or hides the
 * display's children by name according to the result.
 */
using UnityEngine;
using System.Collections.Generic;
using Core.Utility;
using System;

public class SelectSaveLayer : MainMenuLayer {
	
	/// <summary>
	/// Summary of one save slot, filled by FastCheck. A default instance has every flag false and
	/// zero hearts and time, so every named item in its display is hidden.
	/// </summary>
	public class SaveFileCheck {
		public bool isLoaded = false;
		public bool Exists = false;
		public bool Fire = false;
		public bool Portal = false;
		public bool Ice = false;
		public int NumHearts = 0;
		public float Time = 0;
		
		public List<int> ownedCards = new List<int>();
		public bool HasGallery = false;
		
		public override string ToString() {
            return string.Format("isLoaded:{0}  Exists:{1}  Fire:{2}  Portal:{3}  Ice:{4}  NumHearts:{5}  Time:{6}", isLoaded, Exists, Fire, Portal, Ice, NumHearts, Time);
		}
	}
	
	[SerializeField] private GameObject[] saveFileDisplayers;
	
	private SaveFileCheck[] saveFileCheck = new SaveFileCheck[3];
	
	public override void Begin(MainMenuController controller)
	{
		base.Begin (controller);
		CheckSaves();
	}
	
	public void CheckSaves() {
		this.saveFileCheck = new SaveFileCheck[3];
		ProfileManager profileManager = GameObject.Find("Profile Manager").GetComponent<ProfileManager>();
		for(int i = 0; i < 3; i++) {
			// A failed check is logged and replaced by an empty result, so the slot shows as empty
			// and the loop goes on to the next slot.
			try {
				profileManager.ProFileInterface.FastCheck(new Profile(i+1, profileManager.GlobalProfile), out saveFileCheck[i]);
			} catch(Exception e) {
				Debug.LogWarning("Couldn't fast check save file for some reason!\n"+e.Message + "\n" + e.StackTrace);
				saveFileCheck[i] = new SaveFileCheck();
			}

			for(int d=0; d<this.saveFileDisplayers[i].transform.childCount; d++) {
				Transform child = this.saveFileDisplayers[i].transform.GetChild(d);
				// Children with other names are left as they are. Hearts show by count, so
				// NumHearts 3 shows Heart1 to Heart3 and hides Heart4.
				switch(child.gameObject.name) {
				case "Fire":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].Fire);
					break;
				case "Portal":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].Portal);
					break;
				case "Ice":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].Ice);
					break;
				case "Heart1":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].NumHearts >= 1);
					break;
				case "Heart2":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].NumHearts >= 2);
					break;
				case "Heart3":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].NumHearts >= 3);
					break;
				case "Heart4":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].NumHearts >= 4);
					break;
				case "Ittle":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].Exists);
					break;
				case "Time":
					child.gameObject.SetActiveRecursively(this.saveFileCheck[i].Exists);
					TimeSpan ts = TimeSpan.FromSeconds(this.saveFileCheck[i].Time);
					// The day branch has no zero padding and drops seconds, so 90061 seconds shows
					// 1d:1:1, while 3725 seconds shows 01:02:05.
					if(ts.Days > 0)
                        child.GetComponent<TextMesh>().text = string.Format("{0}d:{1}:{2}", ts.Days, ts.Hours, ts.Minutes);
				    else
                        child.GetComponent<TextMesh>().text = string.Format("{0}:{1}:{2}", ts.Hours.ToString("00"), ts.Minutes.ToString("00"), ts.Seconds.ToString("00"));
                    break;
				}
			}
		}
	}
}
