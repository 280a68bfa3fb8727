using UnityEngine;

namespace World.Interfaces
{
	public interface IItansShoppe
	{
		bool IsInItan { get; }
		bool CameFromTeleportRoom { get; }
		Camera Camera { get; }
	}
}
