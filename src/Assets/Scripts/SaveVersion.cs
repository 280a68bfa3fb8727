/// <summary>
/// Save format versions. The only version defined has the value 19.
/// </summary>
public enum SaveVersion
{
	Version19 = 19
}
