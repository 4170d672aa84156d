using UnityEngine;

/// <summary>
/// One block of the army builder's golem details: the golem summary, one ability or movement, or
/// the fiction text. For Valkali, an ability block also carries a mask that can be worn or taken
/// off.
/// </summary>
public class ArmyBuilderGolemDataWidgetV7 : MonoBehaviour {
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
  [SerializeField] private UILabel classLabel;
  [SerializeField] private GolemSilhouetteWidgetAnchorV7 silhouetteAnchor;

  [SerializeField] private GolemAbilityWidgetAnchorV6 abilityAnchor;
  [SerializeField] private GolemMovementWidgetAnchorV6 movementAnchor;
  [SerializeField] private UILabel specialAbilityLabel;
  [SerializeField] private UILabel typeLabel;

  [SerializeField] private UILabel[] abilityLabels;

  [SerializeField] private GameObject backgroundRoot;
  [SerializeField] private UILabel backgroundLabel;

  [SerializeField] private GameObject maskRoot;
  [SerializeField] private GenericPortraitWidgetAnchorV7 maskPortraitAnchor;
  [SerializeField] private UISprite maskCheck;
  [SerializeField] private UILabel maskPointsLabel;
  #pragma warning restore 0649

  private string figureNumber;

  /// <summary>
  /// The figure number of the Valkali mask this block shows; null for any other block.
  /// </summary>
  public string FigureNumber {
    get { return figureNumber; }
  }

  private void SetScrollView(UIScrollView parentView) {
    backgroundDrag.scrollView = parentView;
    backgroundLongDrag.scrollView = parentView;
  }

  /// <summary>
  /// Summary mode shows the name, class, silhouette and up to the label count of valid ability
  /// names.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Golem golem) {
    SetScrollView(parentView);

    backgroundLong.gameObject.SetActive(false);
    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);
    backgroundRoot.SetActive(false);
    maskRoot.SetActive(false);

    nameLabel.text = golem.NameLocalize.ToUpperInvariant();
    classLabel.text = Localize.Strings.T(golem.golemClass.ToString().Replace("GolemClass_", string.Empty)).ToUpperInvariant();

    if(!silhouetteAnchor.ObjectCreated) {
      silhouetteAnchor.CreateObject();
    }
    silhouetteAnchor.Widget.SetData(golem);

    // Labels are cleared first so names from a previous golem do not stay behind.
    for(int i = 0; i < abilityLabels.Length; i++) {
      abilityLabels[i].text = string.Empty;
    }
    int label = 0;
    for(int i = 0; i < golem.Abilities.Count && label < abilityLabels.Length; i++) {
      GolemArcana.Ability tempAbility = golem.Abilities[i];
      if(tempAbility.IsValid) {
        abilityLabels[label++].text = tempAbility.NameLocalize.ToUpperInvariant();
      }
    }
  }

  /// <summary>
  /// Detail mode for one ability (or the passive one); the ability widget is shown for display
  /// only. Special abilities get the long background with their description.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Golem golem, GolemArcana.Ability ability, bool isPassive = false) {
    SetScrollView(parentView);

    dataRoot.SetActive(false);
    backgroundRoot.SetActive(false);
    maskRoot.SetActive(false);
    movementAnchor.gameObject.SetActive(false);

    if(!abilityAnchor.ObjectCreated) {
      abilityAnchor.CreateObject();
    }
    abilityAnchor.Widget.SetData(ability, isPassive, false);
    DisableClicks(abilityAnchor.Widget.gameObject);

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
  /// Detail mode for one movement.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Golem golem, GolemArcana.GolemMovement movement) {
    SetScrollView(parentView);

    dataRoot.SetActive(false);
    backgroundRoot.SetActive(false);
    maskRoot.SetActive(false);
    backgroundLong.gameObject.SetActive(false);
    specialAbilityLabel.gameObject.SetActive(false);
    abilityAnchor.gameObject.SetActive(false);

    if(!movementAnchor.ObjectCreated) {
      movementAnchor.CreateObject();
    }
    movementAnchor.Widget.SetData(golem, movement);
    DisableClicks(movementAnchor.Widget.gameObject);

    typeLabel.text = Localize.Strings.T("MOVEMENT");
  }

  /// <summary>
  /// Background-text mode hides the data, summary background and type label, and shows the given
  /// text.
  /// </summary>
  public void SetData(UIScrollView parentView, GolemArcana.Golem golem, string backgroundInfo) {
    SetScrollView(parentView);

    background.gameObject.SetActive(false);
    dataRoot.SetActive(false);
    maskRoot.SetActive(false);

    specialAbilityLabel.gameObject.SetActive(false);
    typeLabel.gameObject.SetActive(false);

    backgroundLabel.text = backgroundInfo;
  }

  /// <summary>
  /// Turns this ability block into one of Valkali's masks: its portrait, its point value and
  /// whether it is worn.
  /// </summary>
  public void SetFigureNumberAndPoints(string figureNumber, int points, bool isChecked, GolemArcana.UIRep uiRep) {
    this.figureNumber = figureNumber;

    maskRoot.SetActive(true);
    maskPointsLabel.text = Localize.Strings.T("{0} APV", points);

    if(!maskPortraitAnchor.ObjectCreated) {
      maskPortraitAnchor.CreateObject();
    }
    maskPortraitAnchor.Widget.SetData(uiRep);

    SetMaskEquipped(isChecked);
  }

  public void SetMaskEquipped(bool isEquipped) {
    maskCheck.enabled = isEquipped;
  }

  /// <summary>
  /// The embedded widget is for display only, so its collider is turned off.
  /// </summary>
  private static void DisableClicks(GameObject widget) {
    BoxCollider boxCollider = widget.GetComponent<BoxCollider>();
    if(boxCollider != null) {
      boxCollider.enabled = false;
    }
  }
}
