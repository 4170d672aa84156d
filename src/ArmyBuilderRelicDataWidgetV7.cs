using UnityEngine;

/// <summary>
/// One block of the army builder's relic details: one ability of the relic or of the construct it
/// spawns, or the fiction text, beside the relic's portrait.
/// </summary>
public class ArmyBuilderRelicDataWidgetV7 : MonoBehaviour {
  /// <summary>
  /// The vertical offset depends on whether the short background is active: -460 with it, -610
  /// without.
  /// </summary>
  public int OffsetY {
    get {
      if(background.gameObject.activeSelf) {
        return -460;
      }
      else {
        return -610;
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
  [SerializeField] private GenericPortraitWidgetAnchorV7 portraitAnchor;

  [SerializeField] private RelicConstructAbilityWidgetAnchorV6 abilityAnchor;
  [SerializeField] private UILabel specialAbilityLabel;
  [SerializeField] private UILabel typeLabel;

  [SerializeField] private GameObject backgroundRoot;
  [SerializeField] private UILabel backgroundLabel;
  #pragma warning restore 0649

  private void SetScrollView(UIScrollView parentView) {
    backgroundDrag.scrollView = parentView;
    backgroundLongDrag.scrollView = parentView;
  }

  /// <summary>
  /// Detail mode for one of the relic's own abilities.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Relic relic, GolemArcana.Ability ability) {
    SetData(parentView, relic, null, ability, false);
  }

  /// <summary>
  /// Detail mode for one ability of the relic or of its construct (or the construct's passive
  /// one); the ability widget is shown for display only. The name shows whose ability it is.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Relic relic, GolemArcana.Construct construct, GolemArcana.Ability ability, bool isPassive = false) {
    SetScrollView(parentView);

    backgroundRoot.SetActive(false);

    nameLabel.text = ( construct != null ? construct.NameLocalize : relic.NameLocalize ).ToUpperInvariant();

    if(!abilityAnchor.ObjectCreated) {
      abilityAnchor.CreateObject();
    }
    abilityAnchor.Widget.SetData(relic, ability);
    BoxCollider boxCollider = abilityAnchor.Widget.GetComponent<BoxCollider>();
    if(boxCollider != null) {
      // The collider is turned off so the embedded ability widget takes no clicks.
      boxCollider.enabled = false;
    }

    if(ability.IsSpecial) {
      background.gameObject.SetActive(false);
      specialAbilityLabel.text = ability.StatModSourceDescriptionLocalize;
    }
    else {
      backgroundLong.gameObject.SetActive(false);
      specialAbilityLabel.gameObject.SetActive(false);
    }

    typeLabel.text = isPassive ? Localize.Strings.T("PASSIVE") : Localize.Strings.T(construct != null ? "CONSTRUCT" : "RELIC");
  }

  /// <summary>
  /// Background-text mode hides the data, summary background and type label, and shows the given
  /// text.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Relic relic, GolemArcana.Construct construct, string backgroundInfo) {
    SetScrollView(parentView);

    background.gameObject.SetActive(false);
    dataRoot.SetActive(false);

    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);

    backgroundLabel.text = backgroundInfo;
  }

  public void SetPortrait(GolemArcana.UIRep uiRep) {
    if(!portraitAnchor.ObjectCreated) {
      portraitAnchor.CreateObject();
    }
    portraitAnchor.Widget.SetData(uiRep);
  }
}
