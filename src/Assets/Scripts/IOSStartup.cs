/*
 * Waits for the Game Center login check to end, whether it succeeds or fails, then loads the
 * configured level.
 */
using UnityEngine;

public class IOSStartup : MonoBehaviour 
{
	[SerializeField]
	private string _nextLevel;

	private void Start() 
	{
		GameCenterLoggerInner.CheckLogin(delegate() {
			LoginDone();
		}, delegate() {
			LoginDone();
		});
	}

	private void LoginDone()
	{
		Application.LoadLevel(_nextLevel);
	}
}
