using UnityEngine;

namespace Core
{
	// The object the game makes for itself (kept across scene loads) whose engine Update and LateUpdate run the
	// UpdateManager each frame.
	public sealed class UpdateDriver : MonoBehaviour
	{
		private void Update()
		{
			UpdateManager.RunUpdate();
		}

		private void LateUpdate()
		{
			UpdateManager.RunLateUpdate();
		}

		private void OnDestroy()
		{
			UpdateManager.DriverDestroyed(this);
		}
	}
}
