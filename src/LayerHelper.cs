/// <summary>
/// The render and picking layers the game puts its objects on.
/// </summary>
public static class LayerHelper
{
	public const int Default = 0;
	public const int UI = 5;
	public const int Golem = 8;
	public const int TouchInput = 9;
	public const int SelectedGolemLighting = 10;
	public const int TargetedGolemLighting = 11;
}
