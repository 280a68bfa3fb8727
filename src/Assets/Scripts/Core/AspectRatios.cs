/*
 * Declares five aspect ratio values, implicitly numbered zero to four in order.
 */
namespace Core
{
	public enum AspectRatios
	{
		_5_4,
		_4_3,
		_3_2,
		_16_10,
		_16_9
	}
}
