// Stand-in for UnityEngine.AudioReverbZone (Unity engine): a reverb area around its GameObject; the game only places and removes it.
namespace UnityEngine
{
	public class AudioReverbZone : Behaviour
	{
	}
}
