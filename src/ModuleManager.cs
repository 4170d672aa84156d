/// <summary>
/// Button numbers that a module's own on-screen buttons send as if from the pen.
/// </summary>
public static class ModuleManager
{
	public static class ButtonEnum
	{
		/// <summary>
		/// Closes a deep-dive module, as the pen's deep-dive button does.
		/// </summary>
		public const int Close = (int)ButtonTypes.DeepDive;
	}
}
