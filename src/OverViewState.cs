/// <summary>
/// Whether the game super view shows the overview of the other players' turn.
/// </summary>
public enum OverViewState
{
	OFF,
	ON
}
