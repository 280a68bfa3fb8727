/// <summary>
/// A teleportable character that also holds an Insane flag and a message id.
/// </summary>
public interface IOldMan : ITeleportable
{
	bool Insane { get; set; }
	string MessageID { get; set; }
}
