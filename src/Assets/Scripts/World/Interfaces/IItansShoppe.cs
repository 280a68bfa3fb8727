using UnityEngine;

namespace World.Interfaces
{
	// Itan's shop as the world runs it: set up, faded in, ticked until Ittle leaves, faded out and cleaned up.
	public interface IItansShoppe
	{
		bool IsInItan { get; }
		bool CameFromTeleportRoom { get; }
		Camera Camera { get; }
		bool IsAnimating { get; }
		bool QuitToOutro { get; }
		ETeleportDestinations TeleportDestination { get; }

		void Initialize();
		void Intro();
		bool Tick();
		void Outro();
		void Cleanup();
	}
}
