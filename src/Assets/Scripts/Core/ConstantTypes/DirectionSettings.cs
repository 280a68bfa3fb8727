/*
 * A single settable count, DirectionTypes; Constants.Direction sets it to 4.
 */
namespace Core.ConstantTypes
{
	public class DirectionSettings
	{
		public int DirectionTypes { get; set; }
	}
}
