/*
 * Fills a scroll-list entry about an ancient one in one of three modes, chosen by the SetData
 * overload. The modes are a summary with portrait and ability names, a single ability with its
 * type and special text, and a background text. Each overload hides the parts the other modes use.
 * The first two also attach both background drag areas to the parent scroll view, so dragging the
 * entry scrolls the list. OffsetY reflects whichever background is left active, so read it after
 * SetData.
 */
using UnityEngine;

public class ArmyBuilderAncientDataWidgetV7 : MonoBehaviour {
  /// <summary>
  /// The vertical offset is -460 while the short background is active and -610 when it is hidden.
  /// </summary>
  public int OffsetY {
    get {
      if(background.gameObject.activeSelf) {
        return -460; 
      }
      else {
        return -610; //-260 - 350
      }
    }
  }
  
  #pragma warning disable 0649
  [SerializeField] private UISprite background;
  [SerializeField] private UISprite backgroundLong;
  
  [SerializeField] private UIDragScrollView backgroundDrag;
  [SerializeField] private UIDragScrollView backgroundLongDrag;
  
  [SerializeField] private GameObject dataRoot;
  
  [SerializeField] private UILabel nameLabel;
  [SerializeField] private AncientOnePortraitWidgetAnchorV7 portraitAnchor;
  
  [SerializeField] private AncientOneAbilityWidgetAnchorV6 abilityAnchor;
  [SerializeField] private UILabel specialAbilityLabel;
  [SerializeField] private UILabel typeLabel;
  
  /// <summary>
  /// Slot i shows the ability at index i. Slot 3 also receives the passive ability.
  /// </summary>
  [SerializeField] private UILabel[] abilityLabels;
  
  [SerializeField] private GameObject backgroundRoot;
  [SerializeField] private UILabel backgroundLabel;
  #pragma warning restore 0649
  
  private UIScrollView parentView;
  
  private GolemArcana.AncientOne ancient;
  private GolemArcana.Ability ability;
  
  public void SetData(UIScrollView parentView, GolemArcana.AncientOne ancient) {
    this.parentView = parentView;
    this.ancient = ancient;
    
    backgroundDrag.scrollView = parentView;
    backgroundLongDrag.scrollView = parentView;
    
    background.gameObject.SetActive(false);
    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);
    
    backgroundRoot.SetActive(false);
    
    nameLabel.text = ancient.NameLocalize.ToUpperInvariant();
    
    if(!portraitAnchor.ObjectCreated) {
      portraitAnchor.CreateObject();
    }
    
    portraitAnchor.Widget.SetData(ancient);
    
    // Every slot is cleared first, so slots with no valid ability stay blank instead of keeping
    // text from an earlier call.
    for(int i = 0; i < abilityLabels.Length; i++) {
      abilityLabels[i].text = string.Empty;
    }
    
    for(int i = 0; i < ancient.AbilityCount; i++) {
      GolemArcana.Ability tempAbility = ancient.GetAbility(i);
      
      // Invalid abilities are skipped but keep their index, so the remaining names are not shifted
      // into the empty slots. Indices beyond the label array are dropped.
      if(!tempAbility.IsValid) {
        continue;
      }
      
      if(i < abilityLabels.Length) {
        abilityLabels[i].text = tempAbility.NameLocalize.ToUpperInvariant();
      }
    }
    
    if(ancient.passiveAbility != null) {
      // Assumes at least four labels, and overwrites any active ability name already placed in
      // slot 3.
      abilityLabels[3].text = ancient.passiveAbility.NameLocalize.ToUpperInvariant();
    }
  }
  
  public void SetData(UIScrollView parentView, GolemArcana.AncientOne ancient, GolemArcana.Ability ability) {
    this.parentView = parentView;
    this.ancient = ancient;
    this.ability = ability;
    
    backgroundDrag.scrollView = parentView;
    backgroundLongDrag.scrollView = parentView;
    
    dataRoot.SetActive(false);
    
    backgroundRoot.SetActive(false);
    
    // The ability widget is created once and reused on later calls.
    if(!abilityAnchor.ObjectCreated) {
      abilityAnchor.CreateObject();
    }
    
    abilityAnchor.Widget.SetData(ancient, ability);
    
    // The embedded ability widget's collider is turned off so it does not take clicks inside this
    // entry.
    var boxCollider = abilityAnchor.Widget.GetComponent<BoxCollider>();
    
    if(boxCollider != null) {
      boxCollider.enabled = false;
    }
    
    // A special ability keeps the long background and the special text and hides the short
    // background, which makes OffsetY -610. Any other ability hides the long background and the
    // special text, which leaves OffsetY at -460 if the short background is active.
    if(ability.IsSpecial) {
      background.gameObject.SetActive(false);
      
      specialAbilityLabel.text = ability.StatModSourceDescriptionLocalize;
    }
    else {
      backgroundLong.gameObject.SetActive(false);
      specialAbilityLabel.gameObject.SetActive(false);
    }
    
    // Types other than these three leave the type label's text unchanged.
    switch(ability.type) {
      case GolemArcana.AbilityType.AbilityType_Miracle: {
        typeLabel.text = Localize.Strings.T("MIRACLE");
        break;
      }
      case GolemArcana.AbilityType.AbilityType_Blessing: {
        typeLabel.text = Localize.Strings.T("BLESSING");
        break;
      }
      case GolemArcana.AbilityType.AbilityType_Curse: {
        typeLabel.text = Localize.Strings.T("CURSE");
        break;
      }
    }
  }
  
  /// <summary>
  /// Background mode: the summary data and the ability-type parts are hidden and only the given
  /// text is shown. Hiding the short background makes OffsetY -610. This overload does not attach
  /// the drag areas to parentView.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.AncientOne ancient, string backgroundInfo) {
    this.parentView = parentView;
    this.ancient = ancient;
    
    background.gameObject.SetActive(false);
    dataRoot.SetActive(false);
    
    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);
    
    backgroundLabel.text = backgroundInfo;
  }
}
