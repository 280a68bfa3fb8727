// Stand-in for UnityEngine.DeviceType (Unity engine): the kind of device the player runs on.
namespace UnityEngine
{
	public enum DeviceType
	{
		Handheld = 1,
		Console = 2,
		Desktop = 3
	}
}
