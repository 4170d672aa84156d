/*
 * Previews an attack on one target and later shows its outcome. SetData binds the attacker,
 * ability and target, works out the expected damage to give the health bar a projected value,
 * draws it once and freezes it, then builds the accuracy/damage, silhouette, banner and portrait
 * children. SetToResults unfreezes the bar, clears the projection and shows hit, miss, crit or
 * lucky text, plus a displacement icon when the target is pushed or charged. LateUpdate only keeps
 * the class label and army color current.
 */
using GolemArcana;
using Localize;
using UnityEngine;

public class GolemTargetingInfoWidgetV6 : UIModuleWidget
{
    [SerializeField]
    private UILabel classLabel;

    [SerializeField]
    private GolemHealthBarWidgetAnchorV6 healthAnchor;

    [SerializeField]
    private GolemAccuracyDamageWidgetAnchorV6 accuracyDamageAnchor;

    [SerializeField]
    private UILabel hitLabel;

    [SerializeField]
    private UISprite displaceIcon;

    [SerializeField]
    private BannerBasicWidgetAnchorV7 bannerWidgetAnchor;

    [SerializeField]
    private KnightPortraitWidgetAnchorV7 knightPortraitAnchor;

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 constructPortraitAnchor;

    [SerializeField]
    private GenericPortraitWidgetAnchorV7 silhouetteAnchor;

    private Golem attacker;

    private Ability ability;

    private Golem target;

    private bool isCharging;

    private bool targetIsConstruct;

    /// <summary>
    /// Stored by SetToResults along with tinfo; SetTargetingInfo does not store them.
    /// </summary>
    private TargetingInfo targetInfo;

    private TargetingInfo.TargetInfo tinfo;


    public Golem Target
    {
        get
        {
            return this.target;
        }
    }

    public void SetData(Golem attacker, Ability ability, Golem target, bool isCharging = false)
    {
        this.attacker = attacker;
        this.ability = ability;
        this.target = target;
        this.isCharging = isCharging;
        this.targetIsConstruct = (target is Construct);
        if (!this.healthAnchor.ObjectCreated)
        {
            this.healthAnchor.CreateObject();
        }
        this.healthAnchor.Widget.SetData(target);
        // Expected damage comes from the ability's current base damage and from whether the
        // attacker's ability keyword ignores armor.
        int attackDamage = Rules.GetAttackDamage(attacker, target, ability.CurrentBaseDamage, 10, 10, attacker.AttackIgnoresArmor(ability.CurrentAbilityKeyword), null);
        // The projected health is clamped to 0..BaseHealth; for example, current health 12 with 15
        // damage gives -3, which is clamped to 0, so the red bar empties while the gray bar still
        // shows 12.
        this.healthAnchor.Widget.SetPotential(Mathf.Clamp(target.CurrentHealth - attackDamage, 0, target.BaseHealth));
        // Calling LateUpdate directly draws the projection before SetFrozen stops later frames
        // from redrawing the bar; freezing first would make this call return without drawing.
        this.healthAnchor.Widget.LateUpdate();
        this.healthAnchor.Widget.SetFrozen(true);
        if (!this.accuracyDamageAnchor.ObjectCreated)
        {
            this.accuracyDamageAnchor.CreateObject();
        }
        this.accuracyDamageAnchor.Widget.SetData(attacker, ability, target, false);
        if (!this.silhouetteAnchor.ObjectCreated)
        {
            this.silhouetteAnchor.CreateObject();
        }
        if (this.targetIsConstruct)
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.ConstructSilhouette, target.uiRep.icon);
        }
        else
        {
            this.silhouetteAnchor.Widget.SetData(TextureManager.TextureType.GolemPortrait, target.uiRep.icon);
        }

        if (!this.bannerWidgetAnchor.ObjectCreated)
        {
            this.bannerWidgetAnchor.CreateObject();
        }
        this.bannerWidgetAnchor.Widget.SetData(target);
        // Constructs get a portrait built from their prefab. Other targets show their first knight
        // if they have one; otherwise the knight portrait is destroyed.
        if (this.targetIsConstruct)
        {
            if (this.knightPortraitAnchor.ObjectCreated)
            {
                this.knightPortraitAnchor.DestroyCreatedObject();
            }
            if (!this.constructPortraitAnchor.ObjectCreated)
            {
                this.constructPortraitAnchor.CreateObject();
            }
            this.constructPortraitAnchor.Widget.SetData(TextureManager.TextureType.ConstructPortrait, target.Prefab);
        }
        else if (target.KnightCount > 0)
        {
            if (!this.knightPortraitAnchor.ObjectCreated)
            {
                this.knightPortraitAnchor.CreateObject();
            }
            this.knightPortraitAnchor.Widget.SetData(target.GetKnight(0));
        }
        else if (this.knightPortraitAnchor.ObjectCreated)
        {
            this.knightPortraitAnchor.DestroyCreatedObject();
        }
        // The outcome markers start hidden and are only ever turned on by SetToResults.
        this.hitLabel.enabled = false;
        this.displaceIcon.enabled = false;
    }

    /// <summary>
    /// Updates only the accuracy/damage child; unlike SetToResults, it does not store the info,
    /// unfreeze the health bar or touch the hit label.
    /// </summary>
    public void SetTargetingInfo(TargetingInfo targetInfo, TargetingInfo.TargetInfo tinfo)
    {
        this.accuracyDamageAnchor.Widget.SetToResults(targetInfo, tinfo);
    }

    public void SetToResults(TargetingInfo targetInfo, TargetingInfo.TargetInfo tinfo)
    {
        this.targetInfo = targetInfo;
        this.tinfo = tinfo;
        // Clearing the projection and unfreezing let the bar follow the target's actual health
        // again on the frames that follow.
        this.healthAnchor.Widget.SetPotential(-1);
        this.healthAnchor.Widget.SetFrozen(false);
        this.accuracyDamageAnchor.Widget.SetToResults(targetInfo, tinfo);
        // A null success means there is no roll outcome to show, so the label stays hidden.
        bool? success = tinfo.success;
        if (success.HasValue)
        {
            this.hitLabel.enabled = true;
            bool? success2 = tinfo.success;
            bool valueOrDefault = success2.GetValueOrDefault();
            if (valueOrDefault)
            {
                // A success rolled on doubles reads CRIT! when the super-critical check passes,
                // LUCKY! when only the lucky check passes, and CRIT! otherwise; a success without
                // doubles reads HIT!.
                if (Rules.RolledDoubles(targetInfo.ActiveAbility.Owner, tinfo.target, targetInfo.primaryDieRoll))
                {
                    if (Rules.CheckRolledSuperCriticalHit(tinfo.target, targetInfo.primaryDieRoll))
                    {
                        this.hitLabel.text = Strings.T("CRIT!");
                    }
                    else if (Rules.CheckRolledLucky(targetInfo.ActiveAbility.Owner, tinfo.target, targetInfo.primaryDieRoll, tinfo.cachedToHit))
                    {
                        this.hitLabel.text = Strings.T("LUCKY!");
                    }
                    else
                    {
                        this.hitLabel.text = Strings.T("CRIT!");
                    }
                }
                else
                {
                    this.hitLabel.text = Strings.T("HIT!");
                }
            }
            else
            {
                this.hitLabel.text = Strings.T("MISS");
            }
        }
        else
        {
            this.hitLabel.enabled = false;
        }
        // This loop only switches the icon on, never off, so it depends on SetData having hidden
        // it; any push entry that moves this target is enough to show it.
        for (int i = 0; i < targetInfo.pushData.Count; i++)
        {
            if (targetInfo.pushData[i].pushed == tinfo.target)
            {
                this.displaceIcon.enabled = true;
            }
        }
        // Being one of the charge targets also counts as displacement.
        if (targetInfo.chargeData != null && targetInfo.chargeData.targets.ContainsKey(tinfo.target as Golem))
        {
            this.displaceIcon.enabled = true;
        }
    }

    public override void LateUpdate()
    {
        // The attacker, ability and target must all be bound before the class label is refreshed.
        if (attacker == null || ability == null || target == null)
        {
            return;
        }
        this.HandleClass();
    }

    private void HandleClass()
    {
        if (this.targetIsConstruct)
        {
            this.classLabel.text = Strings.T("CONST");
        }
        else
        {
            switch (this.target.golemClass)
            {
                case (GolemClass.GolemClass_Warsprite):
                    this.classLabel.text = Strings.T("WARSPRITE");
                    break;
                case (GolemClass.GolemClass_Ogre):
                    this.classLabel.text = Strings.T("OGRE");
                    break;
                case (GolemClass.GolemClass_Titan):
                    this.classLabel.text = Strings.T("TITAN");
                    break;
                case (GolemClass.GolemClass_Colossus):
                    this.classLabel.text = Strings.T("COLOSSUS");
                    break;
                default:
                    this.classLabel.text = string.Empty;
                    break;
            }
        }
        if (this.target.Army != null)
        {
            Color armyColor = this.target.Army.ArmyColor;
            this.silhouetteAnchor.Widget.SetColor(armyColor);
            this.classLabel.color = armyColor;
        }
    }
}
