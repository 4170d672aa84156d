/*
 * Keeps one tab in tabButtons drawn as selected and stores its index in activeTab; a click selects
 * the clicked tab and sends message to messageTarget through SendMessage. Locking shows only one
 * tab and ignores clicks until UnlockTabs restores the tabs and returns to index 0. SetUsedTabs
 * shows only the first total tabs.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class TabManagerModuleV7 : MonoBehaviour
{
  public GameObject[] tabButtons;
  public int activeTab;
  public GameObject messageTarget;
  public string message;
  private bool tabsLocked;

  /// <summary>
  /// Reads index 0, so tabButtons needs at least one entry.
  /// </summary>
  public void Init()
  {
    this.DeactivateAllButtons();
    this.tabButtons[0].GetComponent<TabButtonModuleV7>().SwitchButton(true);
  }

  private void DeactivateAllButtons()
  {
    foreach (GameObject tabButton in this.tabButtons)
      tabButton.GetComponent<TabButtonModuleV7>().SwitchButton(false);
  }

  /// <summary>
  /// The clicked button is matched through each tab's "Background" child; if none matches,
  /// clickedIndex equals tabButtons.Length and the indexing below throws.
  /// </summary>
  public void OnTabButton()
  {
    // Clicks are ignored while tabs are locked.
    if (this.tabsLocked)
      return;
    UIButton current = UIButton.current;
    // The index is found by comparing UIButton.current with each tab's "Background" child; a click
    // on the third tab's Background stops the loop at 2.
    int clickedIndex = 0;
    foreach (GameObject tabButton in this.tabButtons)
    {
      if (tabButton.transform.FindChild("Background").gameObject.GetComponent<UIButton>() == current)
        break;
      ++clickedIndex;
    }
    this.DeactivateAllButtons();
    this.activeTab = clickedIndex;
    this.tabButtons[this.activeTab].GetComponent<TabButtonModuleV7>().SwitchButton(true);
    // The message is sent only when a target is set.
    if (!(this.messageTarget != null))
      return;
    this.messageTarget.SendMessage(this.message);
  }

  /// <summary>
  /// Hides every tab except the one at index; the index is used without a range check.
  /// </summary>
  public void LockTabsAtIndex(int index)
  {
    this.tabsLocked = true;
    this.activeTab = index;
    this.DeactivateAllButtons();
    this.tabButtons[this.activeTab].GetComponent<TabButtonModuleV7>().SwitchButton(true);
    for (int i = 0; i < this.tabButtons.Length; ++i)
    {
      if (i != this.activeTab)
        this.tabButtons[i].gameObject.SetActive(false);
    }
  }

  /// <summary>
  /// Tabs marked dontUnlock stay hidden; selection then returns to tab 0.
  /// </summary>
  public void UnlockTabs()
  {
    for (int index = 0; index < this.tabButtons.Length; ++index)
    {
      if (!this.tabButtons[index].GetComponent<TabButtonModuleV7>().dontUnlock)
        this.tabButtons[index].gameObject.SetActive(true);
    }
    this.tabsLocked = false;
    this.ResetToTabIndex(0);
  }

  public void ResetToTabIndex(int index)
  {
    this.DeactivateAllButtons();
    this.activeTab = index;
    this.tabButtons[this.activeTab].GetComponent<TabButtonModuleV7>().SwitchButton(true);
  }

  /// <summary>
  /// With five tabs and total 3, the first three are shown and the last two hidden; activeTab is
  /// left unchanged.
  /// </summary>
  public void SetUsedTabs(int total)
  {
    int tabIndex = 0;
    foreach (GameObject tabButton in this.tabButtons)
    {
      if (tabIndex < total)
        tabButton.SetActive(true);
      else
        tabButton.SetActive(false);
      ++tabIndex;
    }
  }
}
