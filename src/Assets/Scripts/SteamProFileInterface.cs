/*
 * Saves and loads profiles as XML files under the app's persistent data folder, encrypted with
 * SimpleEncryptor on write. Reading tries decryption first and falls back to plain XML, reporting
 * which one worked to the profile. Load fills a profile and records success in SuccessfulLoad, and
 * FastCheck fills one and summarises it for the save-select screen. Failures in either are
 * swallowed, not thrown.
 */
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using UnityEngine;

internal class SteamProFileInterface : IProFileInterface
{
	private readonly SimpleEncryptor encryptor = new SimpleEncryptor();

	private string savePath
	{
		get
		{
			return Application.persistentDataPath + "/IttleDew/";
		}
	}

	public bool SuccessfulLoad { get; private set; }

	public void Start()
	{
		SuccessfulLoad = false;
	}

	public IEnumerator Save(Profile profile, GlobalProfile globalProfile)
	{
		// The global profile goes first because only SaveGlobal creates the save folder, and the
		// per-profile write below depends on it.
		SaveGlobal(globalProfile);
		yield return null;
		yield return profile.CompileXML();
		Write(profile.File, profile.XML);
	}

	public void SaveGlobal(GlobalProfile globalProfile)
	{
		Directory.CreateDirectory(savePath);
		globalProfile.CompileXML();
		Write(globalProfile.File, globalProfile.XML);
	}

	public IEnumerator Load(Profile profile)
	{
		yield return null;
		string path = Path.Combine(savePath, profile.File);
		// Reset after the first frame, so a missing file also reports a failed load.
		SuccessfulLoad = false;
		if (File.Exists(path))
		{
			try
			{
				bool wasEncrypted;
				XmlDocument doc = Read(path, out wasEncrypted);
				profile.Load(doc, wasEncrypted);
				SuccessfulLoad = true;
			}
			catch
			{
				SuccessfulLoad = false;
			}
		}
	}

	public void LoadGlobal(GlobalProfile globalProfile)
	{
		string path = Path.Combine(savePath, globalProfile.File);
		if (File.Exists(path))
		{
			try
			{
				bool wasEncrypted;
				XmlDocument doc = Read(path, out wasEncrypted);
				globalProfile.Load(doc, wasEncrypted);
			}
			catch
			{
			}
		}
	}

	public bool Delete(Profile profile)
	{
		string path = Path.Combine(savePath, profile.File);
		if (!File.Exists(path))
		{
			// A file that is not there counts as deleted.
			return true;
		}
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

	public void FastCheck(Profile profile, out SelectSaveLayer.SaveFileCheck result)
	{
		// isLoaded is set even for a missing or unreadable file, where Exists stays false. The
		// catch starts over so no half-filled fields survive.
		result = new SelectSaveLayer.SaveFileCheck();
		result.isLoaded = true;
		string path = Path.Combine(savePath, profile.File);
		if (!File.Exists(path))
		{
			return;
		}
		try
		{
			bool wasEncrypted;
			XmlDocument doc = Read(path, out wasEncrypted);
			profile.Load(doc, wasEncrypted);
			result.Exists = true;
			result.Fire = profile.FireSwordUnlocked.Value;
			result.Portal = profile.PortalWandUnlocked.Value;
			result.Ice = profile.IceWandUnlocked.Value;
			// One heart plus one for every four paper pieces, by integer division: 9 pieces give 1
			// + 2 = 3 hearts.
			result.NumHearts = 1 + profile.PaperPieces / 4;
			result.Time = profile.SecondsPlayed;
			result.ownedCards = profile.OwnedCards;
			result.HasGallery = profile.UnlockedGallery;
		}
		catch
		{
			result = new SelectSaveLayer.SaveFileCheck();
			result.isLoaded = true;
		}
	}

	private void Write(string file, XmlDocument document)
	{
		StringWriter sw = new StringWriter();
		XmlTextWriter writer = new XmlTextWriter(sw);
		writer.Formatting = Formatting.Indented;
		document.WriteTo(writer);
		writer.Flush();
		writer.Close();
		byte[] data = encryptor.Encrypt(Encoding.UTF8.GetBytes(sw.ToString()));
		File.WriteAllBytes(Path.Combine(savePath, file), data);
	}

	// Saves written before encryption are plain XML: those load with wasEncrypted false.
	private XmlDocument Read(string path, out bool wasEncrypted)
	{
		byte[] data = File.ReadAllBytes(path);
		try
		{
			XmlDocument decrypted = Parse(encryptor.Decrypt(data));
			wasEncrypted = true;
			return decrypted;
		}
		catch
		{
		}
		wasEncrypted = false;
		return Parse(data);
	}

	private XmlDocument Parse(byte[] data)
	{
		XmlDocument doc = new XmlDocument();
		// With no resolver, external entities and DTDs that a save file refers to are not fetched.
		doc.XmlResolver = null;
		doc.Load(new MemoryStream(data));
		return doc;
	}
}
