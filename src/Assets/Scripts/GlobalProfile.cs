/*
 * Holds the game-wide save data (settings, best times, owned cards, achievements) in one object
 * that publishes itself through the static Instance, and converts that data to and from an XML
 * document. CompileXML builds a new document under an IttleSave root with GlobalProfile, Cards and
 * Achivements sections, and callers then read it through XML. Load reads the same layout back and
 * rejects any save whose Version differs. On Steam, Load also scrubs times, the kill count and
 * card 25 from saves that were not encrypted. Unlocks go through the achievement interface, and
 * Load finishes by re-sending every achievement and the leaderboard times.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Globalization;
using System.Xml;

public class GlobalProfile
{
	//== Static properties
	public static readonly float lowestUnencryptedTime = (float)TimeSpan.FromMilliseconds(1.111111E+06).TotalSeconds;
	
	// Touch mode identifier
	public enum TouchMode
	{
		/// <summary>
		/// TouchScreen and Off share the value 0, so a profile in Off mode is written as 0, and the
		/// value read back compares equal to both names.
		/// </summary>
		TouchScreen = 0,
		TouchIcons = 1,
		// The touch icons off: the mode TouchScreen.
		Off = TouchScreen
	};

	//== Constants
	public const int NUM_CARDS = 26;

	// Serialization
	private XmlDocument document;
	/// <summary>
	/// Both fields are replaced on each CompileXML call, so XML and XMLDeclaration return null
	/// until the first call.
	/// </summary>
	private XmlDeclaration declaration;

	// Info helper for serialization
	private CultureInfo saveFileCultureInfo = Core.Utility.Parsing.Culture;

	// Cunstructor
	public GlobalProfile ()
	{
		// Each construction overwrites the static Instance, so the most recently created profile
		// is the one other code reaches.
		Instance = this;
		// These lists start empty, and Load adds to them without clearing them, so loading into a
		// profile that already holds cards or achievements merges the two sets.
		OwnedCards = new List<int> ();
		Achivements = new List<Achivement> ();
		// Achievement unlocks and re-uploads both go through this AndroidGotAchivement object.
		AchivementInterface = new AndroidGotAchivement ();
	}
	
	// Default gettors for serialization
	public string File { get { return "global.ittlesave"; } }
	/// <summary>
	/// CompileXML writes this value, and Load rejects any file whose stored Version parses to a
	/// different one.
	/// </summary>
	public SaveVersion Version { get { return SaveVersion.Version19; } }
	/// <summary>
	/// CompileXML sets this to the current time on each call, and Load sets it to the stored value.
	/// </summary>
	public DateTime DateTime { get; set; }

	// Keep track of extra data for closer parity
	public float TotalPlayed { get; private set; }
	public int NumCompletions { get; set; }
	/// <summary>
	/// Card ids. UnlockCard and Load each add an id only if it is not already in the list.
	/// </summary>
	public List<int> OwnedCards { get; private set; }
	public List<Achivement> Achivements { get; private set; }
	
	// This is a wrapper so we can access it from iOS and Android for achivements
	public IGotAchivement AchivementInterface { get; private set; }
	
	// Whether we show time in-game or not
	public bool DisplayTime { get; set; }

	// Whether the gallery is unlocked
	public bool UnlockedGallery { get; set; }
	
	// Fastest times
	public float FastestAllItems { get; set; }
	public float FastestFirePortal { get; set; }
	public float FastestFireIce { get; set; }
	public float FastestPortalIce { get; set; }

	// Number of jenny's killed
	public int JennysKilled { get; set; }
	
	// DPad scale and display mode
	public float DPadScale { get; set; }

	// Touch display mode
	public TouchMode TouchControlMode { get; set; }
	
	public bool HasSetTouchMode { get; set; }

	// Default language
	public string CurrentLang { get; set; }
	
	public bool EnableDebug { get; set; }
	/// <summary>
	/// This is true once any of the four fastest times is positive. Load's Steam scrub sets times
	/// to 0, which makes them count as unset here.
	/// </summary>
	public bool HasTimes { get { return FastestAllItems > 0f || FastestFirePortal > 0f || FastestFireIce > 0f || FastestPortalIce > 0f; } }
	
	public Achivement MostRecentUnlockedAchivement { get; private set; }

	/// <summary>
	/// Set by the constructor.
	/// </summary>
	public static GlobalProfile Instance { get; private set; }
	
	/// <summary>
	/// Adds a card id only once. When the owned count reaches NUM_CARDS (26), NumberOneFan is
	/// requested; later new cards request it again, but UnlockAchivement ignores achievements it
	/// already has.
	/// </summary>
	public void UnlockCard(int card)
	{
		if(!OwnedCards.Contains(card))
		{
			OwnedCards.Add(card);
			if(OwnedCards.Count >= NUM_CARDS) {
				UnlockAchivement(Achivement.NumberOneFan);
			}
		}
	}
	
	/// <summary>
	/// Records an achievement once and passes it to the platform interface, so repeated calls for
	/// an owned achievement never reach UnlockNew. Load adds achievements directly and leaves
	/// sending them to ReuploadAll.
	/// </summary>
	public void UnlockAchivement(Achivement achivement)
	{
		if(!Achivements.Contains(achivement))
		{
			Debug.Log("Unlocked achivement: " + achivement.ToString());
			Achivements.Add(achivement);

			AchivementInterface.UnlockNew(achivement, SystemAchivementUnlockedCallback);
		}
	}
	
	/// <summary>
	/// Completion callback handed to UnlockNew; it only logs.
	/// </summary>
	private void SystemAchivementUnlockedCallback()
	{
		Debug.Log("SystemAchivementUnlockedCallback");
	}

	// Static variables because I'm lazy
	public static ProfileManager ProfileManager { get; private set; }
	/// <summary>
	/// Reads through Services.ProfileManager, not through the static ProfileManager property above.
	/// </summary>
	public static Profile ActiveProfile { get { return Services.ProfileManager.ActiveProfile; } }
	
	// Current xml document
	public XmlDocument XML { get { return document; } }
	public XmlDeclaration XMLDeclaration { get { return declaration; } }



	/* Serialize to xml */
	public void CompileXML()
	{
		// Store profile information to XML
		document = new XmlDocument();
		
		// Create the declaration node
		declaration = document.CreateXmlDeclaration("1.0", null, null);
		// XmlDocument accepts an XML declaration only as its first child, so the declaration is
		// appended before the root element.
		document.AppendChild(declaration);

		// Add to document
		XmlElement rootElement = document.CreateElement("IttleSave");
		// The order of the CreateElement calls below sets the element order in the file. Load does
		// not depend on that order, because it looks each element up by tag name.
		XmlElement globalElement = document.CreateElement("GlobalProfile");

			// Required save datas
			CreateElement(globalElement, "Version", Version.ToString());
			// The assignment inside the call stamps DateTime with the save time and writes that
			// same value in the save-file culture, which Load uses to parse it back.
			CreateElement(globalElement, "DateTime", (DateTime = System.DateTime.Now).ToString(saveFileCultureInfo));

			// Default language of the game
			CreateElement(globalElement, "Lang", CurrentLang);

			// If debug is enabled
			if(EnableDebug)
			{
				// The Debug element is written only when debug is enabled. Load treats its mere
				// presence as true and never reads its text.
				CreateElement(globalElement, "Debug", "true");
			}
			
			// Completions
			CreateElement(globalElement, "NumCompletions", NumCompletions.ToString(saveFileCultureInfo));
			
			// More data
			CreateElement(globalElement, "TotalPlayed", TotalPlayed.ToString(saveFileCultureInfo));
			
			// Music and sound
			CreateElement(globalElement, "MusicVolume", MusicPlayer.MusicMultiplier.ToString(saveFileCultureInfo));
			// Volumes come from the static MusicPlayer and AudioManager multipliers rather than
			// from this object, and Load writes them back to those same statics.
			CreateElement(globalElement, "SoundVolume", AudioManager.SoundMultiplier.ToString(saveFileCultureInfo));
			
			// Setting
			CreateElement(globalElement, "DisplayTime", DisplayTime.ToString(saveFileCultureInfo));

			if(Services.Instance != null)
			{
				// DPadScale is written only while Services.Instance exists; when the element is
				// absent, Load sets DPadScale to -1.
				CreateElement(globalElement, "DPadScale", DPadScale.ToString(saveFileCultureInfo));
			}
			
			// If its unlocked
			CreateElement(globalElement, "UnlockedGallery", UnlockedGallery.ToString(saveFileCultureInfo));
			
			// Times
			CreateElement(globalElement, "FastestAllItems", FastestAllItems.ToString(saveFileCultureInfo));
			CreateElement(globalElement, "FastestFirePortal", FastestFirePortal.ToString(saveFileCultureInfo));
			CreateElement(globalElement, "FastestFireIce", FastestFireIce.ToString(saveFileCultureInfo));
			CreateElement(globalElement, "FastestPortalIce", FastestPortalIce.ToString(saveFileCultureInfo));
			CreateElement(globalElement, "JennysKilled", JennysKilled.ToString(saveFileCultureInfo));
		
			// Control mode
			XmlElement touchMode = CreateElement(globalElement, "TouchMode", ((int)TouchControlMode).ToString(saveFileCultureInfo));
			// The touch mode is stored as its integer value, with an isSet attribute holding
			// HasSetTouchMode. Bool ToString gives True or False, which bool.Parse accepts on
			// load.
			touchMode.SetAttribute("isSet", HasSetTouchMode.ToString(saveFileCultureInfo));

		// Append
		rootElement.AppendChild(globalElement);

		// Store all owned cards
		XmlElement cardElement = document.CreateElement("Cards");

			// Add each card
			foreach(int card in OwnedCards)
				CreateElement(cardElement, "Card", card.ToString(saveFileCultureInfo));

		// Append
		rootElement.AppendChild(cardElement);

		// Store all achivements
		XmlElement achivementElement = document.CreateElement("Achivements");
		
			// Add each achivement
			foreach(Achivement ach in Achivements)
				CreateElement(achivementElement, "Achivement", ach.ToString());
		
		// Append
		rootElement.AppendChild(achivementElement);

		// Append to document
		document.AppendChild(rootElement);
	}

	// Just like fun
	private XmlElement CreateElement(XmlElement parent, string tag, string value)
	{
		// Create a new element
		XmlElement element = document.CreateElement(tag);
		element.InnerText = value;

		// Add to par
		parent.AppendChild(element);
		
		// The element is returned so callers can add attributes to it, as the TouchMode element
		// does.
		return element;
	}

	/* Deserialize from xml */
	public void Load(XmlDocument document, bool wasEncrypted = false)
	{
		// Takes the first IttleSave and GlobalProfile elements. If either is missing, the indexer
		// yields null and the next member access throws.
		XmlElement rootElement = document.GetElementsByTagName("IttleSave")[0] as XmlElement;
		XmlElement globalElement = rootElement.GetElementsByTagName("GlobalProfile")[0] as XmlElement;
		
		// Check if its an old save... we don't support this in development, but need this here for final releases.
		if((SaveVersion)Enum.Parse(typeof(SaveVersion), globalElement.GetElementsByTagName("Version")[0].InnerText, true) != Version)
		{
			// Returning here leaves every property as it was and skips ReuploadAll.
			Debug.Log("Tried to load old save file format. This isn't allowed during development.");
			return;
		}
		
		// Set some information
		DateTime = DateTime.Parse(globalElement.GetElementsByTagName("DateTime")[0].InnerText, saveFileCultureInfo);
		
		// Set language
		XmlElement lang = globalElement.GetElementsByTagName("Lang").Item(0) as XmlElement;
		// A missing Lang element leaves CurrentLang empty rather than null.
		if(lang != null)
		{
			CurrentLang = lang.InnerText;
		}
		else
		{
			CurrentLang = string.Empty;
		}
		
		// Check for debug flag
		if(globalElement.GetElementsByTagName("Debug").Item(0) as XmlElement != null)
			EnableDebug = true;
		else
			EnableDebug = false;
		
		// These elements are required, because a missing one makes the indexer return null and the
		// InnerText access throw. Numbers are parsed in the save-file culture.
		NumCompletions = int.Parse(globalElement.GetElementsByTagName("NumCompletions")[0].InnerText, saveFileCultureInfo);
		TotalPlayed = float.Parse(globalElement.GetElementsByTagName("TotalPlayed")[0].InnerText, saveFileCultureInfo);
		MusicPlayer.MusicMultiplier = float.Parse(globalElement.GetElementsByTagName("MusicVolume")[0].InnerText, saveFileCultureInfo);
		AudioManager.SoundMultiplier = float.Parse(globalElement.GetElementsByTagName("SoundVolume")[0].InnerText, saveFileCultureInfo);
		// bool.Parse ignores case, so it accepts the True and False text written by CompileXML.
		DisplayTime = bool.Parse(globalElement.GetElementsByTagName("DisplayTime")[0].InnerText);
		UnlockedGallery = bool.Parse(globalElement.GetElementsByTagName("UnlockedGallery")[0].InnerText);
		FastestAllItems = float.Parse(globalElement.GetElementsByTagName("FastestAllItems")[0].InnerText, saveFileCultureInfo);
		FastestFirePortal = float.Parse(globalElement.GetElementsByTagName("FastestFirePortal")[0].InnerText, saveFileCultureInfo);
		FastestFireIce = float.Parse(globalElement.GetElementsByTagName("FastestFireIce")[0].InnerText, saveFileCultureInfo);
		FastestPortalIce = float.Parse(globalElement.GetElementsByTagName("FastestPortalIce")[0].InnerText, saveFileCultureInfo);
		JennysKilled = int.Parse(globalElement.GetElementsByTagName("JennysKilled")[0].InnerText, saveFileCultureInfo);

		XmlElement touchMode = globalElement.GetElementsByTagName("TouchMode").Item(0) as XmlElement;
		// Without a TouchMode element, TouchControlMode and HasSetTouchMode keep their current
		// values.
		if(touchMode != null)
		{
			TouchControlMode = (TouchMode)int.Parse(touchMode.InnerText, saveFileCultureInfo);
			
			if(touchMode.HasAttribute("isSet"))
			{
				HasSetTouchMode = bool.Parse(touchMode.GetAttribute("isSet"));
			}
			else 
			{
				// A save with a TouchMode element but no isSet attribute counts as not set.
				HasSetTouchMode = false;
			}
		}
		
		XmlElement dpadScale = globalElement.GetElementsByTagName("DPadScale").Item(0) as XmlElement;
		if(dpadScale != null)
		{
			DPadScale = float.Parse(dpadScale.InnerText, saveFileCultureInfo);
		}
		else 
		{
			// -1 marks a DPadScale that was absent from the file.
			DPadScale = -1;
		}
		
		// Make sure we remove the secret card for low non-encryped runs
		if(Platform.IsSteam)
		{
			// For unencrypted Steam saves, any fastest time below lowestUnencryptedTime (1111.111
			// s) is reset to 0, and the kill count is cleared. For example, a FastestFireIce of
			// 900 becomes 0, while 1200 is kept.
			if(!wasEncrypted)
			{
				if(FastestAllItems < lowestUnencryptedTime) {
					FastestAllItems = 0;
				}
				if(FastestFirePortal < lowestUnencryptedTime) {
					FastestFirePortal = 0;
				}
				if(FastestFireIce < lowestUnencryptedTime) {
					FastestFireIce = 0;
				}
				if(FastestPortalIce < lowestUnencryptedTime) {
					FastestPortalIce = 0;
				}
				JennysKilled = 0;
			}
			else
			{
				// Encrypted saves keep every time except one exactly equal to
				// lowestUnencryptedTime, and the float parsed from the file must match the
				// computed constant bit for bit for this to fire.
				if(FastestAllItems == lowestUnencryptedTime) {
					FastestAllItems = 0;
				}
				if(FastestFirePortal == lowestUnencryptedTime) {
					FastestFirePortal = 0;
				}
				if(FastestFireIce == lowestUnencryptedTime) {
					FastestFireIce = 0;
				}
				if(FastestPortalIce == lowestUnencryptedTime) {
					FastestPortalIce = 0;
				}
			}
		}

		// Read owned cards
		XmlNodeList cardsNodes = rootElement.GetElementsByTagName("Cards");
		// Every Card under every Cards element is added once. Loading bypasses UnlockCard, so
		// NumberOneFan is not granted here.
		foreach(XmlElement cardElement in cardsNodes)
		{
			XmlNodeList cards = cardElement.GetElementsByTagName("Card");
			foreach(XmlElement item in cards)
			{
				int card = int.Parse(item.InnerText, saveFileCultureInfo);
				if(!OwnedCards.Contains(card))
				{
					OwnedCards.Add(card);
				}
			}
		}

		// Card 25 is dropped from unencrypted Steam saves after all cards are read. This happens
		// only during Load, so a later UnlockCard(25) can add it again.
		if(Platform.IsSteam && !wasEncrypted)
		{
			if(OwnedCards.Contains(25))
			{
				OwnedCards.Remove(25);
			}
		}


		// Read achivements
		if(wasEncrypted)
		{
			// Achievements are read only from encrypted saves; for other saves the list keeps
			// whatever it already held.
			XmlNodeList achievementsNodes = rootElement.GetElementsByTagName("Achivements");
			
			foreach(XmlElement achivementElement in achievementsNodes)
			{
				XmlNodeList achs = achivementElement.GetElementsByTagName("Achivement");
				foreach(XmlElement item in achs)
				{
					// This Enum.Parse is case-sensitive, unlike the Version parse, and throws on a
					// name that is not an Achivement member.
					Achivement ach = (Achivement)Enum.Parse(typeof(Achivement), item.InnerText);
					if(!Achivements.Contains(ach))
					{
						Achivements.Add(ach);
					}
				}
			}
		}
		
		// Upload all achivements afterwards
		ReuploadAll();
	}
	
	/// <summary>
	/// Sends the full achievement list and the leaderboard times, each with an empty callback. It
	/// runs at the end of every Load that passes the version check.
	/// </summary>
	public void ReuploadAll()
	{
		// Upload all achivements
		AchivementInterface.ReuploadAchivements(Achivements, delegate() {});
		
		// Upload leaderboards
		SteamLeaderboards.UploadLeaderboardTimes(delegate() {});
	}
}
