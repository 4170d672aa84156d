/// <summary>
/// Whether the debug overlays (version text, debug menu) are drawn; an error can turn them on.
/// </summary>
public static class ToggleDebug
{
	public static bool DEBUG_ENABLED = false;
}
