/*
 * Displays one ability as a clickable entry, with its upper-cased name, an icon for its type and
 * its mana cost with buff or debuff markers. SetData stores the ability and draws everything once.
 * LateUpdate then redraws the cost every frame, so cost changes appear without another SetData
 * call. Clicks reach the outside only through the delegate given to SetClickedCallback.
 */
using UnityEngine;

public class AncientOneAbilityWidgetV6 : UIModuleWidget {
  public delegate void ClickedCallback(GolemArcana.Ability ability);
  
  #pragma warning disable 0649
  [SerializeField] private UISprite buffIcon;
  [SerializeField] private UISprite debuffIcon;
  [SerializeField] private UILabel manaCost;
  [SerializeField] private UILabel nameLabel;
  [SerializeField] private UISprite blessingIcon;
  [SerializeField] private UISprite curseIcon;
  [SerializeField] private UISprite miracleIcon;
  [SerializeField] private GameObject manaMoveCost;
  [SerializeField] private UILabel manaMoveCostLabel;
  #pragma warning restore 0649
  
  private GolemArcana.Ability ability;
  
  private ClickedCallback clickedCallback;
  
  public void SetClickedCallback(ClickedCallback clickedCallback) {
    this.clickedCallback = clickedCallback;
  }
  
  public void SetData(GolemArcana.AncientOne ancientOne, GolemArcana.Ability ability) {
    this.ability = ability;
    
    nameLabel.text = ability.NameLocalize.ToUpperInvariant();
    
    // Each icon is enabled only for its own type, so at most one shows, and an ability of any
    // other type shows none.
    blessingIcon.enabled = ability.type == GolemArcana.AbilityType.AbilityType_Blessing;
    curseIcon.enabled = ability.type == GolemArcana.AbilityType.AbilityType_Curse;
    miracleIcon.enabled = ability.type == GolemArcana.AbilityType.AbilityType_Miracle;
    
    HandleManaCost();
  }
  
  /// <summary>
  /// Picks which cost is the headline. When UseAlternateCost is true, the alternate cost is the
  /// main number, the secondary move-cost box is hidden, and the markers follow the alternate cost.
  /// Otherwise the main number is CalculateCost(0), the alternate cost appears in the secondary
  /// box, and the markers follow the base cost.
  /// </summary>
  private void HandleManaCost() {
    if(GolemArcana.AbilityHelper.UseAlternateCost(ability)) {
      manaCost.text = ability.costAlt.manaCost.Current.ToString();
      manaMoveCost.SetActive(false);
      
      StatisticSimple<int> cost = ability.costAlt.manaCost;
      
      EnableBuffDebuffBasedOnStatistc(cost, buffIcon, debuffIcon);
    }
    else {
      GolemArcana.Cost cost = ability.CalculateCost(0);
      manaCost.text = cost.manaCost.Current.ToString();
      manaMoveCost.SetActive(true);
      manaMoveCostLabel.text = ability.costAlt.manaCost.Current.ToString();
      
      StatisticSimple<int> altCost = ability.cost.manaCost;
      
      EnableBuffDebuffBasedOnStatistc(altCost, buffIcon, debuffIcon);
    }
  }
  
  /// <summary>
  /// Returns before base.LateUpdate when no ability has been set, so the base update is skipped
  /// entirely until SetData runs.
  /// </summary>
  public override void LateUpdate() {
    if(ability == null) {
      return;
    }
    
    HandleManaCost();
    
    base.LateUpdate();
  }
  
  public void OnClicked() {
    // A click is ignored until both a callback and an ability have been supplied.
    if(clickedCallback != null && ability != null) {
      clickedCallback(ability);
    }
  }
}
