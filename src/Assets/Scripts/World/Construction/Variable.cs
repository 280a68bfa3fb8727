/*
 * Pairs a name with its value, both held as public strings.
 */
namespace World.Construction
{
	public struct Variable
	{
		public Variable(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name;
		public string Value;
	}
}
