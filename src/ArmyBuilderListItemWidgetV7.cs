using UnityEngine;
using GolemArcana;

/// <summary>
/// One row of the army builder's lists (armies, golems, knights, relics, ancient ones, regiments):
/// a name, a number (point value), the data it stands for, and its markers: selected, new,
/// recruit, owned, modified, updated and the unpurchased-items warning. Header and separator rows
/// carry no data. The row's own object is its button and the widget that the list fades.
/// </summary>
[RequireComponent(typeof(UIButton))]
[RequireComponent(typeof(UIWidget))]
public class ArmyBuilderListItemWidgetV7 : MonoBehaviour
{
    UIButton button { get { return GetComponent<UIButton>(); } }
    [SerializeField] UILabel    nameLabel;
    [SerializeField] UILabel    numberLabel;
    [SerializeField] UILabel    subLabel;
    [SerializeField] UITexture  iconTexture;
    [SerializeField] GameObject onHighlight;
    [SerializeField] GameObject separatorRoot;
    [SerializeField] UILabel    separatorLabel;
    [SerializeField] GameObject plusMinusRoot;
    [SerializeField] GameObject newBadge;
    [SerializeField] GameObject recruitBadge;
    [SerializeField] GameObject ownedBadge;
    [SerializeField] GameObject modifiedMarker;
    [SerializeField] GameObject updatedMarker;
    [SerializeField] UISprite   warningIcon;

    /// <summary>
    /// What the row stands for: an ArmyReference, a ListItemData or ancient metadata; null for
    /// header and separator rows.
    /// </summary>
    [System.NonSerialized] public object data;

    private bool isOn;
    private bool isModified;
    private bool isUpdated;
    private bool armyIsValid = true;

    public UIButton Button { get { return button; } }
    public UILabel Label { get { return nameLabel; } }
    public bool IsOn { get { return isOn; } }
    public bool IsModified { get { return isModified; } }
    public bool IsUpdated { get { return isUpdated; } }

    /// <summary>
    /// False while the army holds items that are not purchased yet (see SetArmyValues).
    /// </summary>
    public bool ArmyIsValid { get { return armyIsValid; } }

    /// <summary>
    /// The faction the row's army declares; rows that are not armies have none.
    /// </summary>
    public Faction faction
    {
        get
        {
            ArmyReference armyReference = data as ArmyReference;
            if (armyReference == null)
            {
                return Faction.Faction_None;
            }
            return armyReference.Makeup.declaredFaction;
        }
    }

    /// <summary>
    /// Puts a pooled row back to a plain item row: no data, no text, no markers, not selected.
    /// </summary>
    public void Refresh()
    {
        data = null;
        isOn = false;
        isModified = false;
        isUpdated = false;
        armyIsValid = true;

        nameLabel.text = string.Empty;
        nameLabel.color = Constants.WHITE_COLOR;
        numberLabel.text = string.Empty;
        numberLabel.color = Constants.WHITE_COLOR;
        subLabel.text = string.Empty;
        iconTexture.mainTexture = null;
        iconTexture.enabled = false;

        separatorRoot.SetActive(false);
        onHighlight.SetActive(false);
        plusMinusRoot.SetActive(false);
        newBadge.SetActive(false);
        recruitBadge.SetActive(false);
        ownedBadge.SetActive(false);
        modifiedMarker.SetActive(false);
        updatedMarker.SetActive(false);
        warningIcon.enabled = false;
        button.isEnabled = true;
    }

    /// <summary>
    /// An item row: its name, its number, the data it stands for, and whether the number shows.
    /// </summary>
    public void SetData(string name, string number, object data, bool showNumber = false)
    {
        this.data = data;
        separatorRoot.SetActive(false);
        nameLabel.gameObject.SetActive(true);
        nameLabel.text = name;
        numberLabel.text = number;
        subLabel.text = string.Empty;
        SetAPVLabelActive(showNumber);
        button.isEnabled = true;
    }

    /// <summary>
    /// A header row: a title, a number and a subtitle, with an optional icon. It stands for no
    /// data.
    /// </summary>
    public void SetData(string name, string number, string subText, Texture icon)
    {
        this.data = null;
        separatorRoot.SetActive(false);
        nameLabel.gameObject.SetActive(true);
        nameLabel.text = name;
        numberLabel.text = number;
        subLabel.text = subText;
        SetAPVLabelActive(!string.IsNullOrEmpty(number));
        iconTexture.mainTexture = icon;
        iconTexture.enabled = icon != null;
    }

    /// <summary>
    /// A separator row shows only its text, in the separator style, and takes no clicks.
    /// </summary>
    public void SetData(string separatorText, bool isSeparator)
    {
        this.data = null;
        separatorRoot.SetActive(isSeparator);
        nameLabel.gameObject.SetActive(!isSeparator);
        separatorLabel.text = separatorText;
        nameLabel.text = separatorText;
        numberLabel.text = string.Empty;
        SetAPVLabelActive(false);
        button.isEnabled = !isSeparator;
    }

    public void SetNumber(string number)
    {
        numberLabel.text = number;
    }

    public void SetAPVLabelActive(bool active)
    {
        numberLabel.gameObject.SetActive(active);
    }

    public void SetPlusMinusActive(bool active)
    {
        plusMinusRoot.SetActive(active);
    }

    public void SetOn()
    {
        isOn = true;
        onHighlight.SetActive(true);
    }

    public void SetOff()
    {
        isOn = false;
        onHighlight.SetActive(false);
    }

    /// <summary>
    /// The badges are exclusive: a row is new, or to recruit, or owned.
    /// </summary>
    public void SetNew()
    {
        newBadge.SetActive(true);
        recruitBadge.SetActive(false);
        ownedBadge.SetActive(false);
    }

    public void SetRecruit()
    {
        newBadge.SetActive(false);
        recruitBadge.SetActive(true);
        ownedBadge.SetActive(false);
    }

    public void SetOwnedStatus(bool isOwned)
    {
        ownedBadge.SetActive(isOwned);
        if (isOwned)
        {
            newBadge.SetActive(false);
            recruitBadge.SetActive(false);
        }
    }

    public void SetIsModified(bool modified)
    {
        isModified = modified;
        modifiedMarker.SetActive(modified);
    }

    public void SetIsUpdated(bool updated)
    {
        isUpdated = updated;
        updatedMarker.SetActive(updated);
    }

    /// <summary>
    /// An army row's state: an army with unpurchased items shows the warning and is not valid; its
    /// point value shows red when it is over the limit.
    /// </summary>
    public void SetArmyValues(bool containsUnpurchasedItems, int buildPointValue, int maxPointValue)
    {
        armyIsValid = !containsUnpurchasedItems;
        warningIcon.enabled = containsUnpurchasedItems;
        numberLabel.color = buildPointValue > maxPointValue ? Constants.RED_COLOR : Constants.WHITE_COLOR;
    }
}
