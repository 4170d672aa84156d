/*
 * Full-screen immediate-mode GUI notice shown while content is not ready. It draws a box with a
 * cycling trail of dots and pools itself on the first Update where ContentManager reports Ready.
 * CreateMe builds it on a new GameObject instead of loading a prefab.
 */
using GolemArcana;
using UnityEngine;
using Object = UnityEngine.Object;

public class WaitingForAssets : UIModule
{
  /// <summary>
  /// Half the scaled screen width, centred horizontally, with its top 150 units above the vertical
  /// middle and a height of 245.
  /// </summary>
  private Rect rect = new Rect((float) ((double) OnGUIScaleHack.ScreenWidthHack * 0.25), OnGUIScaleHack.ScreenHeightHack * 0.5f - 150f, (float) ((double) OnGUIScaleHack.ScreenWidthHack * 0.5), 245f);
  private string[] dotDotDots = new string[6]{ ".", "..", "...", "....", ".....", "......" };
  private float delayDotDot;
  private int dotDotDotIndex;

  public static WaitingForAssets CreateMe()
  {
    return new GameObject("WaitingForAssets").AddComponent<WaitingForAssets>();
  }

  private void Awake()
  {
    this.isFullscreen = true;
  }

  private void OnGUI()
  {
    if (!this.Visible)
      return;
    // The index advances once more than 0.25 seconds have built up, and the modulo cycles the
    // trail; index 7 gives 7 % 6 = 1, which shows "..".
    if ((double) this.delayDotDot > 0.25)
    {
      ++this.dotDotDotIndex;
      this.delayDotDot = 0.0f;
    }
    else
      this.delayDotDot += Time.smoothDeltaTime;
    OnGUIScaleHack.ScaleGUIMatrix();
    GUI.Box(this.rect.PadRect(8f), string.Empty);
    GUI.Box(this.rect.PadRect(8f), string.Empty);
    GUILayout.BeginArea(this.rect);
    string text = "Waiting For Assets To Copy\n" + this.dotDotDots[this.dotDotDotIndex % this.dotDotDots.Length];
    if (!string.IsNullOrEmpty(text))
    {
      GUIStyle style = new GUIStyle();
      style.alignment = TextAnchor.MiddleCenter;
      style.normal.textColor = Color.white;
      style.fontStyle = FontStyle.Bold;
      GUILayout.Label(text, style);
    }
    GUILayout.EndArea();
  }

  private void Update()
  {
    // Pools the module once content is ready; until then the notice keeps drawing.
    if (!LazySingletonBehavior<ContentManager>.Instance.Ready)
      return;
    this.Pool();
  }
}
