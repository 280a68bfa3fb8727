/// <summary>
/// Anything that carries a message id, which can be read and written.
/// </summary>
public interface ISign
{
	string MessageID { get; set; }
}
