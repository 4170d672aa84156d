/*
 * Shows one ability as a row. SetData stores the ability, creates or removes a cooldown
 * sub-widget, and flags a refresh. LateUpdate then redraws either the active layout or the passive
 * layout. The active layout has the cost puck, melee or ranged icon, name, special marker,
 * accuracy, damage and range; the passive layout has only a prefixed name. Buff and debuff markers
 * come from the inherited EnableBuffDebuffBasedOnStatistc helper, fed each Statistic. ShowPortrait
 * separately adds a scaled, shifted portrait.
 */
using System;

using UnityEngine;

using GolemArcana;

public class GolemAbilityWidgetV6 : UIModuleWidget
{
    [SerializeField] private GameObject activateRoot;
    [SerializeField] private UISprite meleeIcon;
    [SerializeField] private UISprite rangeIcon;
    [SerializeField] private UILabel nameLabel;
    [SerializeField] private GameObject specialIcon;
    [SerializeField] private GameObject specialLabel;
    [SerializeField] private GameObject apPuck;
    [SerializeField] private GameObject hpPuck;
    [SerializeField] private GameObject manaPuck;
    [SerializeField] private UILabel apValueLabel;
    [SerializeField] private UISprite apBuffIcon;
    [SerializeField] private UISprite apDebuffIcon;
    [SerializeField] private UILabel accuracyValueLabel;
    [SerializeField] private UISprite accuracyBuffIcon;
    [SerializeField] private UISprite accuracyDebuffIcon;
    [SerializeField] private UILabel damageValueLabel;
    [SerializeField] private UISprite damageBuffIcon;
    [SerializeField] private UISprite damageDebuffIcon;
    [SerializeField] private UILabel rangeValueLabel;
    [SerializeField] private UISprite rangeBuffIcon;
    [SerializeField] private UISprite rangeDebuffIcon;
    [SerializeField] private UISprite rangeRangeIcon;
    [SerializeField] private UISprite rangeAOEIcon;
    [SerializeField] private AbilityCooldownWidgetAnchorV6 cooldownAnchor;
    [SerializeField] private GameObject passiveRoot;
    [SerializeField] private UILabel passiveNameLabel;
    [SerializeField] private GenericPortraitWidgetAnchorV7 maskPortraitAnchor;

    private GolemArcana.Ability ability;
    private GolemArcana.ICombatParticipant owner;
    private Int32 abilityIndex;
    private Boolean isPassive;
    /// <summary>
    /// Set by SetData so the next LateUpdate redraws regardless of the frame counter; cleared at
    /// the end of every LateUpdate.
    /// </summary>
    private Boolean forceRefresh;
    /// <summary>
    /// Counted up once per LateUpdate after an ability is set, and never reset by SetData, so a
    /// reused widget keeps its old count.
    /// </summary>
    private UInt32 frameCount;

    public void SetData(GolemArcana.Ability ability, Boolean isPassive = false, Boolean showCooldown = true)
    {
        this.ability = ability;
        owner = ability.Owner;
        abilityIndex = ability.Index;
        this.isPassive = isPassive;
        
        // With showCooldown, the cooldown widget is created once and refilled on later calls;
        // without it, any previously created one is destroyed, so a reused row does not keep an
        // old cooldown.
        if (showCooldown)
        {
            if (!this.cooldownAnchor.ObjectCreated)
                this.cooldownAnchor.CreateObject();

            this.cooldownAnchor.Widget.SetData(ability);
        }
        else if (cooldownAnchor.ObjectCreated)
        {
            cooldownAnchor.DestroyCreatedObject();
        }

        forceRefresh = true;
    }

    public override void LateUpdate()
    {
        // Nothing draws and the counter does not advance until SetData has supplied an ability.
        if (ability == null)
            return;

        // Always refresh on demand, but also refresh throughout its useful life for passives.
        if (forceRefresh || frameCount % 33 == 0)
        {
            // With the counter starting at 0, periodic redraws fall on counts 0, 33, 66 and so on.
            // Each redraw sets both roots, so only the matching layout is visible.
            if (!isPassive)
            {
                this.activateRoot.SetActive(true);
                this.passiveRoot.SetActive(false);
                
                this.HandleCost();
                this.HandleIcon();
                this.HandleName();
                this.HandleSpecial();
                this.HandleAccuracy();
                this.HandleDamage();
                this.HandleRange();
            }
            else
            {
                this.activateRoot.SetActive(false);
                this.passiveRoot.SetActive(true);

                this.HandlePassiveName();
            }
        }

        frameCount++;
        forceRefresh = false;
    }

    private void HandleCost()
    {
        // The cost is recalculated on every redraw and only one puck is shown, chosen in the order
        // AP, HP, mana.
        Cost cost = ability.CalculateCost(0);

        // AP is also the fallback when all three costs are zero, so a free ability shows an AP
        // puck with 0. If no branch matches, for example AP negative with HP and mana zero, the
        // pucks and label keep what the previous redraw set.
        if (cost.apCost.Current > 0 || (cost.apCost.Current == 0 && cost.manaCost.Current == 0 && cost.hpCost.Current == 0))
        {
            apPuck.SetActive(true);
            hpPuck.SetActive(false);
            manaPuck.SetActive(false);

            var apCostKey = ability.APCostBonus;

            // if ability cost keys is 0 (unmodified) or more than...buff.
            EnableBuffDebuffBasedOnStatistc(apCostKey, apDebuffIcon, apBuffIcon);

            apValueLabel.text = cost.apCost.Current.ToString();
        }
        else if (cost.hpCost.Current > 0)
        {
            apPuck.SetActive(false);
            hpPuck.SetActive(true);
            manaPuck.SetActive(false);

            var hpCostKey = ability.HPCostBonus;

            // if ability cost keys is 0 (unmodified) or more than...buff.
            EnableBuffDebuffBasedOnStatistc(hpCostKey, apDebuffIcon, apBuffIcon);

            // All three cost kinds write their number to the same value label and drive the same
            // two AP marker sprites; only the puck graphic differs.
            apValueLabel.text = cost.hpCost.Current.ToString();
        }
        else if (cost.manaCost.Current > 0)
        {
            apPuck.SetActive(false);
            hpPuck.SetActive(false);
            manaPuck.SetActive(true);

            var manaCostKey = ability.ManaCostBonus;

            // if ability cost keys is 0 (unmodified) or more than...buff.
            EnableBuffDebuffBasedOnStatistc(manaCostKey, apDebuffIcon, apBuffIcon);

            apValueLabel.text = cost.manaCost.Current.ToString();
        }
    }

    private void HandleIcon()
    {
        // Only the melee and ranged keywords get an icon; any other keyword hides both.
        switch (ability.CurrentAbilityKeyword)
        {
            case AbilityKeyword.AbilityKeyword_Melee:
                this.rangeIcon.enabled = false;
                this.meleeIcon.enabled = true;
                break;
            case AbilityKeyword.AbilityKeyword_Ranged:
                this.meleeIcon.enabled = false;
                this.rangeIcon.enabled = true;
                break;
            default:
                this.meleeIcon.enabled = false;
                this.rangeIcon.enabled = false;
                break;
        }
    }

    private void HandleName()
    {
        // Upper-casing uses the invariant culture, so the result does not depend on the device
        // locale.
        this.nameLabel.text = ability.NameLocalize.ToUpperInvariant();
    }

    private void HandlePassiveName()
    {
        // The localized name is upper-cased before it is substituted into the localized format
        // string.
        this.passiveNameLabel.text = Localize.Strings.T("PASSIVE: {0}", this.ability.NameLocalize.ToUpperInvariant());
    }

    private void HandleSpecial()
    {
        if (ability.IsSpecial)
        {
            this.specialIcon.SetActive(true);
            this.specialLabel.SetActive(true);
        }
        else
        {
            this.specialIcon.SetActive(false);
            this.specialLabel.SetActive(false);
        }
    }

    private void HandleAccuracy()
    {
        // An accuracy bonus of exactly 100 shows a dash with no markers. Otherwise the figure is
        // the bonus plus Rules.BASE_TO_HIT, clamped to 0–100: a sum of 112 reads 100 and a sum of
        // -4 reads 0.
        if (ability.accuracyBonus.Current == 100)
        {
            this.accuracyValueLabel.text = "-";
            this.accuracyBuffIcon.enabled = false;
            this.accuracyDebuffIcon.enabled = false;
        }
        else
        {
            var accuracyKey = ability.accuracyBonus;

            // if ability accuracy keys is 0 (unmodified) or more than...buff.
            EnableBuffDebuffBasedOnStatistc(accuracyKey, accuracyBuffIcon, accuracyDebuffIcon);

            this.accuracyValueLabel.text = Mathf.Clamp(ability.accuracyBonus.Current + GolemArcana.Rules.BASE_TO_HIT, 0, 100).ToString();
        }
    }

    private void HandleDamage()
    {
        var assumedDamage = ability.AssumedBaseDamage; // assume damage if nothing buffed.
        var currentDamage = ability.CurrentBaseDamage; // current damage with buffs/debuffs.

        // The markers follow a plain comparison with the unbuffed damage, so equal values show
        // neither.
        damageDebuffIcon.enabled = currentDamage < assumedDamage;
        damageBuffIcon.enabled = currentDamage > assumedDamage;

        this.damageValueLabel.text = currentDamage.ToString();
    }

    private void HandleRange()
    {
        var rangeKey = ability.range;

        // if ability range keys is 0 (unmodified) or more than...buff.
        EnableBuffDebuffBasedOnStatistc(rangeKey, rangeBuffIcon, rangeDebuffIcon);

        Int32 range = ability.range.Current;

        // A current range of 0 shows a dash; the range markers are still set from the statistic
        // above.
        if (range == 0)
        {
            this.rangeValueLabel.text = "-";
        }
        else
        {
            this.rangeValueLabel.text = range.ToString();
        }

        // Exactly one of the AoE and range icons is shown, as decided by Rules.IsAoEAbility.
        if (GolemArcana.Rules.IsAoEAbility(ability))
        {
            this.rangeAOEIcon.enabled = true;
            this.rangeRangeIcon.enabled = false;
        }
        else
        {
            this.rangeAOEIcon.enabled = false;
            this.rangeRangeIcon.enabled = true;
        }
    }

    public void HideCooldown()
    {
        // Only deactivates the anchor's GameObject; any created cooldown widget stays in place.
        cooldownAnchor.gameObject.SetActive(false);
    }

    public void ShowPortrait(GolemArcana.UIRep uiRep, Single scale, Single yShift)
    {
        // The portrait widget is created on first use and reused after that.
        if (!this.maskPortraitAnchor.ObjectCreated)
            this.maskPortraitAnchor.CreateObject();

        // get the proper portrait off the UIRep
        this.maskPortraitAnchor.Widget.SetData(uiRep);
        this.maskPortraitAnchor.gameObject.SetActive(true);

        // Scale and offset are applied relative to the current transform, so repeated calls
        // compound. Two calls with scale 0.5 leave a quarter of the starting size, and two yShift
        // values of 10 add 20 to local y.
        this.maskPortraitAnchor.transform.localScale *= scale;
        Vector3 vec = this.maskPortraitAnchor.transform.localPosition;
        vec.y += yShift;
        this.maskPortraitAnchor.transform.localPosition = vec;
    }
}
