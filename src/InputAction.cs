/// <summary>
/// Button numbers for actions that on-screen controls send as if from the pen.
/// </summary>
public static class InputAction
{
	public const int INFO_MORE = (int)ButtonTypes.Info;
}
