using UnityEngine;

/// <summary>
/// Small helpers over engine values.
/// </summary>
public static class UnityTools
{
    /// <summary>
    /// The rectangle grown by the padding on every side, e.g. for a box drawn around an area.
    /// </summary>
    public static Rect PadRect(this Rect rect, float padding)
    {
        return new Rect(rect.x - padding, rect.y - padding, rect.width + 2f * padding, rect.height + 2f * padding);
    }
}
