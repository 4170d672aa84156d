/*
 * Shows the predicted hit chance and damage of one attack by an attacker golem with an ability
 * against a target. SetData stores the three participants, fetches the game model through the UI
 * manager's root, resets the damage pucks and clears any locked-in results. LateUpdate then
 * recomputes both values every frame from the rules. Once SetToResults supplies a resolved
 * targeting record, the widget shows its cached to-hit, hit or miss, and damage or kill instead.
 */
using System;

using UnityEngine;

using GolemArcana;

public class GolemAccuracyDamageWidgetV6 : UIModuleWidget
{
    [SerializeField] private GameObject accuracyRoot;
    [SerializeField] private UISprite accuracyPuck;
    [SerializeField] private UILabel accuracyLabel;
    [SerializeField] private UISprite accuracyIcon;
    
    [SerializeField] private GameObject damageRoot;
    [SerializeField] private UISprite damagePuck;
    [SerializeField] private UISprite damageHitPuck;
    [SerializeField] private UISprite damageMissPuck;
    [SerializeField] private UILabel damageLabel;
    [SerializeField] private UISprite damageIcon;
    [SerializeField] private UISprite damageDeathIcon;

    private Golem attacker;
    private GolemArcana.Ability ability;
    private Golem target;
    private Boolean isCharging;

    private GameRoot gameRoot;
    private GameModel gameModel;

    private GolemArcana.TargetingInfo targetInfo;
    private GolemArcana.TargetingInfo.TargetInfo tinfo;

    /// <summary>
    /// Last live to-hit value, kept so the label holds steady after the target dies; it is 0 until
    /// a live computation has run.
    /// </summary>
    private int lastAccuracy = 0;

    public void SetData(
        GolemArcana.Golem attacker, 
        GolemArcana.Ability ability,
        GolemArcana.Golem target,
        Boolean isCharging = false)
    {
        this.attacker = attacker;
        this.ability = ability;
        this.target = target;
        this.isCharging = isCharging;

        this.gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        // The model is fetched once here and reused for the attack path in every accuracy update.
        this.gameModel = this.gameRoot.GetGameModel();

        this.damagePuck.enabled = true;
        this.damageHitPuck.enabled = false;
        this.damageMissPuck.enabled = false;
        this.damageDeathIcon.enabled = false;
        this.damageLabel.enabled = true;

        // Clearing both records puts a reused widget back into live-prediction mode until
        // SetToResults is called again.
        this.targetInfo = null;
        this.tinfo = null;
    }

    //
    // So this has accuracy and damage
    // when does that matter? - when we want to see what would happen if TargetInfo was queried on LateUpdate
    // OR when we want to see the locked-in results from the Encounter card
    //
    // This class should check for resolved targetinfo, and if so use it, otherwise just use live data
    public void SetToResults(GolemArcana.TargetingInfo targetInfo, GolemArcana.TargetingInfo.TargetInfo tinfo)
    {
        this.targetInfo = targetInfo;
        this.tinfo = tinfo;
    }

    public override void LateUpdate()
    {
        // Until SetData has supplied all three participants nothing is drawn, and the base
        // LateUpdate is skipped as well.
        if (this.attacker == null || this.ability == null || this.target == null)
            return;

        this.HandleAccuracy();
        this.HandleDamage();

        base.LateUpdate();
    }

    private void HandleAccuracy()
    {
        // A bonus of exactly 100 shows a dash even when resolved results exist, because it returns
        // before they are read.
        if (this.ability.accuracyBonus.Current == 100)
        {
            this.accuracyLabel.text = "-";
            return;
        }

        // Live values are used while there is no record or the record is not yet resolved.
        if (this.tinfo == null || (this.tinfo != null && tinfo.resolved == false))
        {
            if (this.target.Alive)
            {
                // The attack path between the two current map locations feeds the rules. The raw
                // result is stored unclamped and clamped only for display, so 130 shows as 100.
                this.lastAccuracy = GolemArcana.Rules.GetToHitTarget(
                    this.attacker,
                    this.target,
                    this.ability,
                    this.gameModel.activeMap.GetAttackPath(this.attacker.CurrentLocation, this.target.CurrentLocation),
                    this.isCharging,
                    null);
                this.accuracyLabel.text = Mathf.Clamp(this.lastAccuracy, 0, 100).ToString();
            }
            else
            {
                // A dead target keeps showing the last live figure.
                this.accuracyLabel.text = Mathf.Clamp(this.lastAccuracy, 0, 100).ToString();
            }
        }
        else // use locked in data
        {
            this.accuracyLabel.text = Mathf.Clamp(this.tinfo.cachedToHit, 0, 100).ToString();
        }
    }

    private void HandleDamage()
    {
        if (this.tinfo == null || (this.tinfo != null && tinfo.resolved == false))
        {
            // Damage is recomputed every frame from the ability's current base damage and whether
            // the attacker's attack with this keyword ignores armor.
            var dmg = GolemArcana.Rules.GetAttackDamage(
                this.attacker,
                this.target,
                this.ability.CurrentBaseDamage,
                10,
                10,
                this.attacker.AttackIgnoresArmor(this.ability.CurrentAbilityKeyword),
                null);

            this.damageLabel.text = dmg.ToString();
        }
        else
        {
            // A record with no success value leaves the neutral puck showing; otherwise that puck
            // is replaced by exactly one of the hit or miss pucks.
            if (this.tinfo.success.HasValue)
            {
                this.damagePuck.enabled = false;
                this.damageHitPuck.enabled = this.tinfo.success.Value;
                this.damageMissPuck.enabled = !this.tinfo.success.Value;
            }

            // A kill replaces the damage number with the death icon.
            if (this.tinfo.Killed)
            {
                this.damageLabel.enabled = false;
                this.damageDeathIcon.enabled = true;
            }
            else
            {
                this.damageLabel.enabled = true;
                this.damageLabel.text = this.tinfo.Damage.ToString();
            }
        }
    }
}
