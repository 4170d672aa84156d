using UnityEngine;

/// <summary>
/// One block of the army builder's knight details: the knight summary with the golem classes it
/// can ride, one ability, or the fiction text.
/// </summary>
public class ArmyBuilderKnightDataWidgetV7 : MonoBehaviour {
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
  [SerializeField] private UILabel golemTypesLabel;
  [SerializeField] private KnightPortraitWidgetAnchorV7 portraitAnchor;

  [SerializeField] private KnightAbilityWidgetAnchorV6 abilityAnchor;
  [SerializeField] private UILabel specialAbilityLabel;
  [SerializeField] private UILabel typeLabel;

  [SerializeField] private UILabel[] abilityLabels;

  [SerializeField] private GameObject backgroundRoot;
  [SerializeField] private UILabel backgroundLabel;
  #pragma warning restore 0649

  private void SetScrollView(UIScrollView parentView) {
    backgroundDrag.scrollView = parentView;
    backgroundLongDrag.scrollView = parentView;
  }

  /// <summary>
  /// Summary mode shows the name, portrait, the golem classes the knight can ride and up to the
  /// label count of valid ability names.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Knight knight) {
    SetScrollView(parentView);

    backgroundLong.gameObject.SetActive(false);
    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);
    backgroundRoot.SetActive(false);

    nameLabel.text = knight.NameLocalize.ToUpperInvariant();
    golemTypesLabel.text = knight.golemTypes != null ? string.Join(", ", knight.golemTypes.ToArray()).ToUpperInvariant() : string.Empty;

    if(!portraitAnchor.ObjectCreated) {
      portraitAnchor.CreateObject();
    }
    portraitAnchor.Widget.SetData(knight);

    // Labels are cleared first so names from a previous knight do not stay behind.
    for(int i = 0; i < abilityLabels.Length; i++) {
      abilityLabels[i].text = string.Empty;
    }
    int label = 0;
    for(int i = 0; i < knight.AbilityCount && label < abilityLabels.Length; i++) {
      GolemArcana.Ability tempAbility = knight.GetAbility(i);
      if(tempAbility.IsValid) {
        abilityLabels[label++].text = tempAbility.NameLocalize.ToUpperInvariant();
      }
    }
  }

  /// <summary>
  /// Detail mode for one ability (or the passive one); the ability widget is shown for display
  /// only. Special abilities get the long background with their description.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Knight knight, GolemArcana.Ability ability, bool isPassive = false) {
    SetScrollView(parentView);

    dataRoot.SetActive(false);
    backgroundRoot.SetActive(false);

    if(!abilityAnchor.ObjectCreated) {
      abilityAnchor.CreateObject();
    }
    abilityAnchor.Widget.SetData(ability);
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

    typeLabel.text = isPassive ? Localize.Strings.T("PASSIVE") : Localize.Strings.T("ABILITY");
  }

  /// <summary>
  /// Background-text mode hides the data, summary background and type label, and shows the given
  /// text.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Knight knight, string backgroundInfo) {
    SetScrollView(parentView);

    background.gameObject.SetActive(false);
    dataRoot.SetActive(false);

    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);

    backgroundLabel.text = backgroundInfo;
  }
}
