/*
 * A room object that carries a message id, which can be read and written.
 */
using World.Interfaces;

public interface IRemarkable : IRoomObject
{
	string MessageID { get; set; }
}
