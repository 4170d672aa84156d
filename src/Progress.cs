/// <summary>
/// How far a lobby seat has got in picking its player: nothing yet, or an account chosen.
/// </summary>
public enum Progress
{
	NO_PROGRESS,
	ACCOUNT_SELECTED,
}
