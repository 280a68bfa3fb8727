/*
 * Stores player profiles as XML files in a folder under Unity's persistent data path, using
 * coroutines so saving and loading can be spread over frames. Save writes the global profile at
 * once, then yields and serializes the per-save profile, pausing after every 50 copied nodes.
 * Load, LoadGlobal and FastCheck parse a file and pass the document to the profile's own Load
 * method. Exceptions are caught, and the outcome is reported through SuccessfulLoad, an empty
 * check result, or not at all.
 */
using System.Collections;
using System.IO;
using System.Xml;
using UnityEngine;

internal class WindowsProFileInterface : IProFileInterface
{
	private string savePath
	{
		get
		{
			// Recomputed on each access, and every profile file name is combined with it.
			return Application.persistentDataPath + "/IttleDew/";
		}
	}

	public WindowsProFileInterface()
	{
	}

	public void Start()
	{
		// Cleared here so the flag reads false until a Load coroutine succeeds.
		SuccessfulLoad = false;
	}

	public IEnumerator Save(Profile profile, GlobalProfile globalProfile)
	{
		if (!Directory.Exists(savePath))
		{
			Directory.CreateDirectory(savePath);
		}
		// The global file is written synchronously before the first yield, and the per-save file
		// is written over later frames.
		SaveGlobal(globalProfile);
		yield return null;
		yield return Saving(profile);
	}

	public void SaveGlobal(GlobalProfile globalProfile)
	{
		Directory.CreateDirectory(savePath);
		globalProfile.CompileXML();
		string data = string.Empty;
		StringWriter sw = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(sw);
		writer.Formatting = Formatting.Indented;
		// The first child is written as is, and its next sibling is treated as the root. Root and
		// its direct children are rebuilt by name only, without their attributes, while
		// grandchildren are copied whole.
		XmlNode root = globalProfile.XML.FirstChild.NextSibling;
		globalProfile.XML.FirstChild.WriteTo(writer);
		if (root != null)
		{
			writer.WriteStartElement(root.Prefix, root.LocalName, root.NamespaceURI);
			foreach (XmlNode node in root)
			{
				writer.WriteStartElement(node.Prefix, node.LocalName, node.NamespaceURI);
				foreach (XmlNode child in node.ChildNodes)
				{
					child.WriteTo(writer);
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			// If there is no root, data stays empty and an empty file is still written below.
			data = sw.ToString();
			writer.Flush();
			writer.Close();
		}
		string path = Path.Combine(savePath, globalProfile.File);
		File.WriteAllText(path, data);
	}

	private IEnumerator Saving(Profile profile)
	{
		yield return null;
		// Yielding the enumerator lets Unity run CompileXML as a nested coroutine before the XML
		// is read.
		yield return profile.CompileXML();
		string data = string.Empty;
		StringWriter sw = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(sw);
		writer.Formatting = Formatting.Indented;
		XmlNode root = profile.XML.FirstChild.NextSibling;
		profile.XML.FirstChild.WriteTo(writer);
		if (root != null)
		{
			writer.WriteStartElement(root.Prefix, root.LocalName, root.NamespaceURI);
			int loopCounter = 0;
			foreach (XmlNode node in root)
			{
				writer.WriteStartElement(node.Prefix, node.LocalName, node.NamespaceURI);
				foreach (XmlNode child in node.ChildNodes)
				{
					child.WriteTo(writer);
					loopCounter++;
					// The counter runs across all nodes, so 120 grandchildren cause two pauses,
					// after the 50th and the 100th.
					if (loopCounter % 50 == 0)
					{
						yield return null;
					}
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
			data = sw.ToString();
			writer.Flush();
			writer.Close();
		}
		string path = Path.Combine(savePath, profile.File);
		File.WriteAllText(path, data);
	}

	public bool SuccessfulLoad { get; private set; }

	public IEnumerator Load(Profile profile)
	{
		if (!Directory.Exists(savePath))
		{
			Directory.CreateDirectory(savePath);
		}
		yield return null;
		string path = Path.Combine(savePath, profile.File);
		if (File.Exists(path))
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				// A null resolver stops the parser from fetching external DTDs or entities.
				doc.XmlResolver = null;
				doc.Load(path);
				profile.Load(doc, false);
				// Set only when profile.Load returns without throwing.
				SuccessfulLoad = true;
			}
			catch
			{
				SuccessfulLoad = false;
			}
		}
		else
		{
			SuccessfulLoad = false;
		}
    }

	public void LoadGlobal(GlobalProfile globalProfile)
	{
		string path = Path.Combine(savePath, globalProfile.File);
		if (File.Exists(path))
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(path);
				globalProfile.Load(doc, false);
			}
			catch
			{
			}
		}
	}

	public bool Delete(Profile profile)
	{
		if (!Directory.Exists(savePath))
		{
			// A missing folder means there is nothing to delete, so this counts as success.
			return true;
		}
		string path = Path.Combine(savePath, profile.File);
		if (File.Exists(path))
		{
			try
			{
				File.Delete(path);
				return true;
			}
			catch
			{
				return false;
			}
		}
		return true;
	}

	public void FastCheck(Profile profile, out SelectSaveLayer.SaveFileCheck result)
	{
		result = new SelectSaveLayer.SaveFileCheck();
		if (!Directory.Exists(savePath))
		{
			result.Exists = false;
			result.Fire = false;
			result.Portal = false;
			result.Ice = false;
			result.NumHearts = 0;
			result.Time = 0f;
			result.isLoaded = true;
			return;
		}
		if (File.Exists(Path.Combine(savePath, profile.File)))
		{
			try
			{
				XmlDocument doc = new XmlDocument();
				doc.XmlResolver = null;
				doc.Load(Path.Combine(savePath, profile.File));
				// The full profile is loaded into the passed object, replacing its state, just to
				// read a summary.
				profile.Load(doc, false);
				result.Exists = true;
				result.Fire = profile.FireSwordUnlocked.Value;
				result.Portal = profile.PortalWandUnlocked.Value;
				result.Ice = profile.IceWandUnlocked.Value;
				// Integer division: 9 paper pieces give 1 + 2 = 3 hearts.
				result.NumHearts = 1 + profile.PaperPieces / 4;
				result.Time = profile.SecondsPlayed;
				result.isLoaded = true;
				result.ownedCards = profile.OwnedCards;
				result.HasGallery = profile.UnlockedGallery;
				return;
			}
			catch
			{
			}
		}
		// Reached when the file is missing or parsing threw. isLoaded is still set to true.
		result.Exists = false;
		result.Fire = false;
		result.Portal = false;
		result.Ice = false;
		result.NumHearts = 0;
		result.Time = 0f;
		result.isLoaded = true;
	}
}
