/// <summary>
/// A menu entry at grid cell X, Y with lifecycle, selection, activation and value-adjusting calls.
/// </summary>
public interface IMenuSelectable
{
	int X { get; }
	int Y { get; }

	void Begin();
	void Tick();
	void End();
	void Select();
	void Unselect();
	void Function();
	void Increase();
	void Decrease();
	void SetPercent(float p);
}
