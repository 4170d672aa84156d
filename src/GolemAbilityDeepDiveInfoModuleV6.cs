using GolemArcana;
using System;
using UnityEngine;

public class GolemAbilityDeepDiveInfoModuleV6 : UIModule
{
    private static readonly string prefabName = "UIPrefabs/GolemAbilityDeepDiveInfoModuleV6";

    /// <summary>
    /// Header widget showing the ability itself above the breakdown sections.
    /// </summary>
    [SerializeField] private GolemAbilityWidgetAnchorV6 abilityAnchor = null;

    [SerializeField] private GameObject specialSection = null;
    [SerializeField] private UILabel specialLabel = null;
    [SerializeField] private UILabel descriptionLabel = null;

    [SerializeField] private GameObject apSection = null;
    [SerializeField] private UILabel apLabel = null;
    /// <summary>
    /// Fixed row slots for the AP section; rows past the array length are skipped.
    /// </summary>
    [SerializeField] private DeepDiveInfoWidgetAnchorV6[] apInfoAnchors = null;

    [SerializeField] private GameObject rangeSection = null;
    [SerializeField] private UILabel rangeLabel = null;
    [SerializeField] private DeepDiveInfoWidgetAnchorV6[] rangeInfoAnchors = null;

    [SerializeField] private GameObject accuracySection = null;
    [SerializeField] private UILabel accuracyLabel = null;
    [SerializeField] private DeepDiveInfoWidgetAnchorV6[] accuracyInfoAnchors = null;

    [SerializeField] private GameObject damageSection = null;
    [SerializeField] private UILabel damageLabel = null;
    [SerializeField] private DeepDiveInfoWidgetAnchorV6[] damageInfoAnchors = null;

    [SerializeField] private GameObject closeButtonObject = null;
    [SerializeField] private GameObject closeButtonObject_X = null;

    private Golem golem;
    private Ability ability;

    public static GolemAbilityDeepDiveInfoModuleV6 CreateMe()
    {
        var me = GetModuleByType<GolemAbilityDeepDiveInfoModuleV6>(prefabName);

        // Evaluated on each CreateMe call, so the buttons follow the scenario active at that
        // moment.
        me.UpdateCloseButtonState();

        return me;
    }

    /// <summary>
    /// Must run after CreateMe; each section fills its rows from index 0 and then clears the
    /// leftover rows that earlier abilities used.
    /// </summary>
    public void SetData(Golem golem, Ability ability)
    {
        this.golem = golem;
        this.ability = ability;

        if (!abilityAnchor.ObjectCreated)
        {
            abilityAnchor.CreateObject();
        }

        abilityAnchor.Widget.SetData(ability, false, true);

        if (ability.IsSpecial)
        {
            specialSection.SetActive(true);
            // The description label is only set for special abilities; otherwise the whole section
            // is hidden.
            descriptionLabel.text = ability.StatModSourceDescriptionLocalize;
        }
        else
        {
            specialSection.SetActive(false);
        }

        apLabel.text = Localize.Strings.T("COST");

        // Shared by every AP row, so each optional row that is skipped moves the later rows up one
        // slot.
        int apIndex = 0;

        // Base AP
        if (apIndex < apInfoAnchors.Length)
        {
            var info = apInfoAnchors[apIndex];
            if (!info.ObjectCreated)
            {
                info.CreateObject();
            }

            info.Widget.SetData(Localize.Strings.T("Base AP"), ability.cost.apCost.Base.ToString(), false);
            apIndex++;
        }

        // Count Mod
        if (apIndex < apInfoAnchors.Length)
        {
            var info = apInfoAnchors[apIndex];
            if (!info.ObjectCreated)
            {
                info.CreateObject();
            }

            info.Widget.SetData(Localize.Strings.T("Activation Count"), ability.activationCount.Current.ToString(), false);
            apIndex++;
        }

        // Activation Mod
        if (apIndex < apInfoAnchors.Length)
        {
            var info = apInfoAnchors[apIndex];
            if (!info.ObjectCreated)
            {
                info.CreateObject();
            }

            // Shown as 2 raised to the activation count; for example, a count of 0 gives "x1" and
            // a count of 2 gives "x4".
            info.Widget.SetData(Localize.Strings.T("Activation Mod"), "x" + (1 << ability.activationCount.Current), false);
            apIndex++;
        }

        // Other Mods
        if (ability.APCostBonus.Current != 0 && apIndex < apInfoAnchors.Length)
        {
            var info = apInfoAnchors[apIndex];
            if (!info.ObjectCreated)
            {
                info.CreateObject();
            }

            info.Widget.SetData(Localize.Strings.T("AP Bonus"), Utilities.PositiveNegativeNumber(ability.APCostBonus.Current), false);
            apIndex++;
        }

        // Net AP
        if (apIndex < apInfoAnchors.Length)
        {
            var info = apInfoAnchors[apIndex];
            if (!info.ObjectCreated)
            {
                info.CreateObject();
            }

            // The net value comes from CalculateCost(0) and is marked as the total row by the
            // final true argument.
            info.Widget.SetData(Localize.Strings.T("Net AP"), ability.CalculateCost(0).apCost.Current.ToString(), true);
            apIndex++;
        }

        ClearUnusedAnchors(apInfoAnchors, apIndex);

        rangeLabel.text = Localize.Strings.T("RANGE");

        int rangeIndex = 0;

        string rangeInfo = ability.range.History();
        string[] rangelines = rangeInfo.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // Base Range
        if (rangeIndex < rangeInfoAnchors.Length)
        {
            var rangeWidget = rangeInfoAnchors[rangeIndex];
            if (!rangeWidget.ObjectCreated)
            {
                rangeWidget.CreateObject();
            }

            string[] parts = rangelines[1].Split(new char[] { ':' });
            int baseRange = int.Parse(parts[1].Trim());

            rangeWidget.Widget.SetData(Localize.Strings.T("Base Range"), baseRange.ToString(), false);
            rangeIndex++;
        }

        // Bonuses
        for (int i = 2; i < rangelines.Length - 1; i++)
        {
            if (rangeIndex < rangeInfoAnchors.Length)
            {
                var rangeWidget = rangeInfoAnchors[rangeIndex];
                if (!rangeWidget.ObjectCreated)
                {
                    rangeWidget.CreateObject();
                }

                string[] parts = rangelines[i].Split(new char[] { ':' });
                string[] values;
                // A modifier line holds either one colon ("label: op value") or two, in which case
                // the third segment is read. values[0] is the operation, turned into a sign, and
                // values[1] is the amount. The label is parts[0] as written, not localized.
                if (parts.Length == 2)
                {
                    values = parts[1].Trim().Split(new char[] { ' ' });
                }
                else
                {
                    values = parts[2].Trim().Split(new char[] { ' ' });
                }

                string sign = DeepDiveHelpers.GetSignFromOperation(values[0]);

                rangeWidget.Widget.SetData(parts[0], sign + values[1], false);

                rangeIndex++;
            }
        }

        // Net Range
        if (rangeIndex < rangeInfoAnchors.Length)
        {
            var rangeWidget = rangeInfoAnchors[rangeIndex];
            if (!rangeWidget.ObjectCreated)
            {
                rangeWidget.CreateObject();
            }

            string[] parts = rangelines[rangelines.Length - 1].Split(new char[] { ':' });
            int netRange = int.Parse(parts[1].Trim());

            rangeWidget.Widget.SetData(Localize.Strings.T("Net Range"), netRange.ToString(), true);
            rangeIndex++;
        }

        ClearUnusedAnchors(rangeInfoAnchors, rangeIndex);

        accuracyLabel.text = Localize.Strings.T("ACCURACY");

        int accuracyIndex = 0;

        string accuracyInfo = ability.accuracyBonus.History();
        string[] accuracylines = accuracyInfo.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // Base Accuracy
        if (accuracyIndex < accuracyInfoAnchors.Length)
        {
            var accuracyWidget = accuracyInfoAnchors[accuracyIndex];
            if (!accuracyWidget.ObjectCreated)
            {
                accuracyWidget.CreateObject();
            }

            string[] parts = accuracylines[1].Split(new char[] { ':' });
            int baseValue = int.Parse(parts[1].Trim());

            // Both base and net accuracy are shown with Rules.BASE_TO_HIT added to the parsed
            // value, so the modifier rows between them are not offset.
            accuracyWidget.Widget.SetData(Localize.Strings.T("Base Accuracy"), (baseValue + Rules.BASE_TO_HIT).ToString(), false);
            accuracyIndex++;
        }

        // Bonuses
        for (int i = 2; i < accuracylines.Length - 1; i++)
        {
            if (accuracyIndex < accuracyInfoAnchors.Length)
            {
                var accuracyWidget = accuracyInfoAnchors[accuracyIndex];
                if (!accuracyWidget.ObjectCreated)
                {
                    accuracyWidget.CreateObject();
                }

                string[] parts = accuracylines[i].Split(new char[] { ':' });
                string[] values;
                if (parts.Length == 2)
                {
                    values = parts[1].Trim().Split(new char[] { ' ' });
                }
                else
                {
                    values = parts[2].Trim().Split(new char[] { ' ' });
                }

                string sign = DeepDiveHelpers.GetSignFromOperation(values[0]);

                accuracyWidget.Widget.SetData(parts[0], sign + values[1], false);

                accuracyIndex++;
            }
        }

        // Net Accuracy
        if (accuracyIndex < accuracyInfoAnchors.Length)
        {
            var accuracyWidget = accuracyInfoAnchors[accuracyIndex];
            if (!accuracyWidget.ObjectCreated)
            {
                accuracyWidget.CreateObject();
            }

            string[] parts = accuracylines[accuracylines.Length - 1].Split(new char[] { ':' });
            int netValue = int.Parse(parts[1].Trim());

            accuracyWidget.Widget.SetData(Localize.Strings.T("Net Accuracy"), (netValue + Rules.BASE_TO_HIT).ToString(), true);
            accuracyIndex++;
        }

        ClearUnusedAnchors(accuracyInfoAnchors, accuracyIndex);

        damageLabel.text = Localize.Strings.T("DAMAGE");

        int damageIndex = 0;

        // Base Damage
        if (damageIndex < damageInfoAnchors.Length)
        {
            var damageWidget = damageInfoAnchors[damageIndex];
            if (!damageWidget.ObjectCreated)
            {
                damageWidget.CreateObject();
            }

            // Base damage comes from AssumedBaseDamage, so only the modifier lines of
            // damageBonus.History() are read.
            damageWidget.Widget.SetData(Localize.Strings.T("Base Damage"), ability.AssumedBaseDamage.ToString(), false);
            damageIndex++;
        }

        string damageInfo = ability.damageBonus.History();
        string[] damagelines = damageInfo.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // Bonuses
        for (int i = 2; i < damagelines.Length - 1; i++)
        {
            if (damageIndex < damageInfoAnchors.Length)
            {
                var damageWidget = damageInfoAnchors[damageIndex];
                if (!damageWidget.ObjectCreated)
                {
                    damageWidget.CreateObject();
                }

                string[] parts = damagelines[i].Split(new char[] { ':' });
                string[] values;
                if (parts.Length == 2)
                {
                    values = parts[1].Trim().Split(new char[] { ' ' });
                }
                else
                {
                    values = parts[2].Trim().Split(new char[] { ' ' });
                }

                string sign = DeepDiveHelpers.GetSignFromOperation(values[0]);

                damageWidget.Widget.SetData(parts[0], sign + values[1], false);

                damageIndex++;
            }
        }

        // damageMod modifiers follow the damageBonus rows in the same anchor array and share
        // damageIndex, so both show as one list.
        string damageModInfo = ability.damageMod.History();
        string[] damageModlines = damageModInfo.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

        // Damage Mod
        for (int i = 2; i < damageModlines.Length - 1; i++)
        {
            if (damageIndex < damageInfoAnchors.Length)
            {
                var damageWidget = damageInfoAnchors[damageIndex];
                if (!damageWidget.ObjectCreated)
                {
                    damageWidget.CreateObject();
                }

                string[] parts = damageModlines[i].Split(new char[] { ':' });
                string[] values;
                if (parts.Length == 2)
                {
                    values = parts[1].Trim().Split(new char[] { ' ' });
                }
                else
                {
                    values = parts[2].Trim().Split(new char[] { ' ' });
                }

                string sign = DeepDiveHelpers.GetSignFromOperation(values[0]);

                damageWidget.Widget.SetData(parts[0], sign + values[1], false);

                damageIndex++;
            }
        }

        // Net Damage
        if (damageIndex < damageInfoAnchors.Length)
        {
            var damageWidget = damageInfoAnchors[damageIndex];
            if (!damageWidget.ObjectCreated)
            {
                damageWidget.CreateObject();
            }

            // The net row comes from CurrentBaseDamage rather than from the last History line.
            damageWidget.Widget.SetData(Localize.Strings.T("Net Damage"), ability.CurrentBaseDamage.ToString(), true);
            damageIndex++;
        }

        ClearUnusedAnchors(damageInfoAnchors, damageIndex);
    }

    /// <summary>
    /// Rows left over from a previous ability or target with more rows are cleared.
    /// </summary>
    internal static void ClearUnusedAnchors(DeepDiveInfoWidgetAnchorV6[] anchors, int usedCount)
    {
        for (int i = usedCount; i < anchors.Length; i++)
        {
            // Only anchors whose widget exists are blanked; the others have never shown anything.
            if (anchors[i].ObjectCreated)
            {
                anchors[i].Widget.SetData(string.Empty, string.Empty, false);
            }
        }
    }

    private void UpdateCloseButtonState()
    {
        // Both buttons start hidden and are only shown when the root is a GameRoot with a model
        // and an active scenario that allows screen taps.
        closeButtonObject.SetActive(false);
        closeButtonObject_X.SetActive(false);

        GameRoot rootBranch = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        if (rootBranch != null)
        {
            GameModel gameModel = rootBranch.GetGameModel();

            if (gameModel != null && gameModel.activeScenario != null)
            {
                closeButtonObject.SetActive(gameModel.activeScenario.AllowScreenTaps);
                closeButtonObject_X.SetActive(gameModel.activeScenario.AllowScreenTaps);
            }
        }
    }

    public void CloseButtonCallback()
    {
        // Sends a button press from the fake pen through UIManager; any ButtonMessage that reaches
        // HandleMessage pools this module.
        UIManager.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, 3));
    }

    /// <summary>
    /// Every gesture is marked consumed, and any ButtonMessage returns the module to the pool; base
    /// handling still runs afterwards in both cases.
    /// </summary>
    override public void HandleMessage(UIMessage coreMessage)
    {
        var uiGestureMessage = coreMessage as UIGestureMessage;
        if (uiGestureMessage != null)
        {
            coreMessage.Consumed = true;
        }

        var uiClickMessage = coreMessage as ButtonMessage;
        if (uiClickMessage != null)
        {
            Pool();
            coreMessage.Consumed = true;
        }
        base.HandleMessage(coreMessage);
    }
}
