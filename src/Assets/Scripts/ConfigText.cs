using System.Collections.Generic;
using UnityEngine;

// Shows the localised string of a key on the text mesh beside it. The strings come from Resources/Strings.txt, one
// "Key=Text" a line ("\n" in a text is a line break); a key the file lacks is shown as it is.
[RequireComponent(typeof(TextMesh))]
public class ConfigText : MonoBehaviour
{
	private static Dictionary<string, string> strings;

	public string String
	{
		set { GetComponent<TextMesh>().text = GetString(value); }
	}

	private static string GetString(string key)
	{
		if (strings == null)
			strings = ReadStrings();

		string text;
		return strings.TryGetValue(key, out text) ? text : key;
	}

	private static Dictionary<string, string> ReadStrings()
	{
		var result = new Dictionary<string, string>();
		var file = (TextAsset)Resources.Load("Strings", typeof(TextAsset));

		foreach (string line in file.text.Split('\n'))
		{
			string trimmed = line.Trim();
			int separator = trimmed.IndexOf('=');
			if (trimmed.Length == 0 || trimmed.StartsWith("#") || separator < 0)
				continue;

			result[trimmed.Substring(0, separator).Trim()] = trimmed.Substring(separator + 1).Trim().Replace("\\n", "\n");
		}

		return result;
	}
}
