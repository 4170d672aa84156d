/*
 * A popup with a title and an army makeup rule's localized descriptions as a dash list; OK returns
 * the popup to the pool.
 */
using System;
using GolemArcana;
using UnityEngine;
using Object = UnityEngine.Object;

public class VictoryConditionsPopupV7 : UIModule
{
  [SerializeField]
  private UILabel titleLabel;
  [SerializeField]
  private UILabel descriptionLabel;
  private Action okClickCallback;
  private static string prefabName = "UIPrefabs/VictoryConditionsPopupV7";

  public static VictoryConditionsPopupV7 CreateMe()
  {
    return UIModule.GetModuleByType<VictoryConditionsPopupV7>(VictoryConditionsPopupV7.prefabName);
  }

  public void OKClicked()
  {
    this.Pool();
  }

  public void SetData(string title, ArmyMakeupRule armyMakeupRule)
  {
    this.titleLabel.text = title;
    // Each description becomes a "- text" line, and the final newline is trimmed, so two entries
    // give "- A\n- B". Null descriptions leave the label empty.
    string descriptions = string.Empty;
    if (armyMakeupRule.descriptions != null)
    {
      for (int index = 0; index < armyMakeupRule.descriptions.Length; ++index)
        descriptions += string.Format("- {0}\n", Localize.Strings.T(armyMakeupRule.descriptions[index]));
    }
    this.descriptionLabel.text = descriptions.TrimEnd(new char[1] { '\n' });
    this.descriptionLabel.Update();
  }
}
