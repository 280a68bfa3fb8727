/*
 * Exposes three menu sounds set in the Inspector through static properties filled in Awake. Play
 * clones one of them at a camera's position and destroys the clone 0.3 seconds later.
 */
using UnityEngine;

public class MenuSounds : MonoBehaviour {
	[SerializeField] private AudioSource _backSound;
	[SerializeField] private AudioSource _browseSound;
	[SerializeField] private AudioSource _progressSound;
	
	public static AudioSource BackSound { get; private set; }
	public static AudioSource BrowseSound { get; private set; }
	public static AudioSource ProgressSound { get; private set; }
	
	private void Awake()
	{
		BackSound = _backSound;
		BrowseSound = _browseSound;
		ProgressSound = _progressSound;
	}
	
	public static void Play(AudioSource src, Camera cam)
	{
		Destroy(Instantiate(src, cam.transform.position, Quaternion.identity).gameObject, 0.3f);
	}
}
