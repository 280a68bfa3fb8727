/*
 * A component exposing a version string, set in the editor, as a read-only property.
 */
using UnityEngine;

public class GameVersionObject : MonoBehaviour
{
	[SerializeField] private string _detailVersion;

	public string DetailVersion { get { return _detailVersion; } }
}
