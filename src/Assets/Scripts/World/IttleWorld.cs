/*
 * Unity component that ticks the world once per frame after SetWorld has given it one; until then
 * Update does nothing.
 */
using UnityEngine;
using World.Interfaces;

namespace World
{
	public class IttleWorld : MonoBehaviour
	{
		private IWorld world;

		public void SetWorld(IWorld world)
		{
			this.world = world;
		}

		private void Update()
		{
			if (world != null)
				world.Tick();
		}
	}
}
