/*
 * Shows a region status icon with a text description, for either a status effect or a region
 * status of a given type. Each SetData overload records its own source and clears the other one,
 * and passes the same data to a status widget that it creates on first use. LateUpdate rewrites
 * the description every frame once a source is set, so numbers such as a mana well's remaining
 * mana stay current.
 */
using UnityEngine;

public class RegionStatusDeepDiveInfoWidgetV7 : UIModuleWidget {
  #pragma warning disable 0649
  [SerializeField] private RegionStatusWidgetAnchorV7 statusAnchor;
  [SerializeField] private UILabel descriptionLabel;
  #pragma warning restore 0649
  
  /// <summary>
  /// Selects which description branch runs in HandleDescription.
  /// </summary>
  private RegionStatusWidgetV7.RegionStatusType statusType;
  
  private GolemArcana.StatusEffect effect;
  private Region region;
  
  public void SetData(GolemArcana.StatusEffect effect) {
    this.effect = effect;
    statusType = RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect;
    region = null;
    
    if(!statusAnchor.ObjectCreated) {
      statusAnchor.CreateObject();
    }
    
    statusAnchor.Widget.SetData(effect);
  }
  
  public void SetData(Region region, RegionStatusWidgetV7.RegionStatusType statusType) {
    this.region = region;
    this.statusType = statusType;
    effect = null;
    
    if(!statusAnchor.ObjectCreated) {
      statusAnchor.CreateObject();
    }
    
    statusAnchor.Widget.SetData(region, statusType);
  }
  
  /// <summary>
  /// Does nothing until a SetData call has set a source. This override never calls base.LateUpdate.
  /// </summary>
  public override void LateUpdate() {
    if(effect == null && region == null) {
      return;
    }
    
    HandleDescription();
  }
  
  private void HandleDescription() {
    // The StatusEffect case reads effect, and the other cases read region. Types not listed leave
    // the text unchanged.
    switch(statusType) {
      case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect: {
        descriptionLabel.text = effect.StatModSourceDescriptionLocalize;
        
        break;
      }
      case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_ManaWell: {
        // A well with less than 1 mana or in the Off state reads as exhausted. For example, 0 mana
        // shows the exhausted text, while 5 mana in an on state shows "Mana Well: 5 Mana".
        if(region.ManaWell.CurrentMana < 1 || region.ManaWell.CurrentState == ManaWell.ManaWellState.ManaWellState_Off) {
          descriptionLabel.text = Localize.Strings.T("Mana Well Exhausted");
        }
        else {
          descriptionLabel.text = string.Format("Mana Well: {0} Mana", region.ManaWell.CurrentMana);
        }
        
        break;
      }
      case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Relic: {
        // Counts the region's inactive relics, so 2 relics reads "2 Inactive Relics in this
        // region.".
        descriptionLabel.text = string.Format("{0} Inactive Relics in this region.", region.inactiveRelics.Count);
        
        break;
      }
      case RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Construct: {
        descriptionLabel.text = string.Format("Construct");
        
        break;
      }
    }
  }
}
