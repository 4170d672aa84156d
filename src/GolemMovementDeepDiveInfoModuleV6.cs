/*
 * Shows a popup that breaks a golem movement ability into three stacks of label and value rows: AP
 * cost, speed, and diagonal ("nimble") movement. CreateMe gets the module from its prefab and sets
 * close-button visibility, and SetData must then be called to fill the rows. Each stack fills its
 * anchors in order through a running index, creating widgets lazily, then passes that index to
 * ClearUnusedAnchors. The speed and nimble modifier rows come from parsing each stat's History()
 * text line by line. While it is open, the popup consumes gesture messages and pools itself on any
 * button message.
 */
using UnityEngine;
using GolemArcana;

public class GolemMovementDeepDiveInfoModuleV6 : UIModule
{
    private static readonly string prefabName = "UIPrefabs/GolemMovementDeepDiveInfoModuleV6";

    [SerializeField]
    private GolemMovementWidgetAnchorV6 movementAnchor;

    [SerializeField]
    private GameObject apSection;
    [SerializeField]
    private UILabel apLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] apInfoAnchors;

    [SerializeField]
    private GameObject speedSection;
    [SerializeField]
    private UILabel speedLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] speedInfoAnchors;

    [SerializeField]
    private GameObject nimbleSection;
    [SerializeField]
    private UILabel nimbleLabel;
    [SerializeField]
    private DeepDiveInfoWidgetAnchorV6[] nimbleInfoAnchors;

    [SerializeField]
    private GameObject closeButtonObject;
    [SerializeField]
    private GameObject closeButtonObject_X;

    private Golem golem;
    private GolemMovement movement;

    public static GolemMovementDeepDiveInfoModuleV6 CreateMe()
    {
        GolemMovementDeepDiveInfoModuleV6 module = UIModule.GetModuleByType<GolemMovementDeepDiveInfoModuleV6>(prefabName);
        // Close-button state is set once, at creation, so it reflects the scenario as it was when
        // the popup opened.
        module.UpdateCloseButtonState();
        return module;
    }

    public void SetData(Golem golem, GolemMovement movement)
    {
        this.golem = golem;
        this.movement = movement;

        // An anchor's widget is created only the first time, and later SetData calls reuse it.
        if (!movementAnchor.ObjectCreated)
            movementAnchor.CreateObject();
        
        movementAnchor.Widget.SetData(golem, movement);

        //AP
        apLabel.text = Localize.Strings.T("COST");

        // anchorIndex is a write cursor into the anchor array. Every block checks it against the
        // array length, so a shorter inspector array drops the later rows instead of indexing past
        // the end. The row order is Base AP, Activation Count, Activation Mod, an optional AP
        // Bonus, an optional Breakaway Cost, then Net AP.
        int anchorIndex = 0;
        if (anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            anchor.Widget.SetData(Localize.Strings.T("Base AP"), movement.cost.apCost.Base.ToString(), doAnimation: false);
            ++anchorIndex;
        }

        if (anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            anchor.Widget.SetData(Localize.Strings.T("Activation Count"), movement.activationCount.Current.ToString(), doAnimation: false);
            ++anchorIndex;
        }

        if (anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            // The modifier is two raised to the activation count, for example count 0 gives "x1",
            // 1 gives "x2" and 3 gives "x8".
            anchor.Widget.SetData(Localize.Strings.T("Activation Mod"), "x" + (1 << movement.activationCount.Current), doAnimation: false);
            ++anchorIndex;
        }

        // This row appears only when a bonus is present. When it is skipped, every later row moves
        // up one anchor.
        if (movement.APCostBonus.Current != 0 && anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            anchor.Widget.SetData(Localize.Strings.T("AP Bonus"), Utilities.PositiveNegativeNumber(movement.APCostBonus.Current), doAnimation: false);
            ++anchorIndex;
        }

        // The breakaway cost depends on the golem's current location and this movement's type, and
        // it is shown only when it is positive.
        int breakawayCost = Rules.GetBreakAwayCost(golem, golem.location.Current, movement.MoveType);
        if (breakawayCost > 0 && anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            anchor.Widget.SetData(Localize.Strings.T("Breakaway Cost"), Utilities.PositiveNegativeNumber(breakawayCost), doAnimation: false);
            ++anchorIndex;
        }

        if (anchorIndex < apInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = apInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            // Net AP comes from CalculateCost(0) rather than from the rows above. As in the other
            // stacks, it is the one final row that animates.
            anchor.Widget.SetData(Localize.Strings.T("Net AP"), movement.CalculateCost(0).apCost.Current.ToString(), doAnimation: true);
            ++anchorIndex;
        }

        // Receives the number of anchors filled, so anchors left over from a longer, earlier
        // breakdown are cleared.
        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors(apInfoAnchors, anchorIndex);

        //Speed
        speedLabel.text = Localize.Strings.T("SPEED");

        anchorIndex = 0;

        string history = movement.speed.History();
        // Splitting on both '\r' and '\n' and removing empty entries gives the same array for
        // either line-ending style. The parsing below relies on the layout: index 0 is skipped,
        // index 1 is the base value, the lines from 2 up to the second-to-last are modifiers, and
        // the last line is the net value.
        string[] breakdown = history.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        if (anchorIndex < speedInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = speedInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            string[] sep = breakdown[1].Split(':');
            // The text after the first colon must parse as an integer.
            int intMod = int.Parse(sep[1].Trim());

            anchor.Widget.SetData(Localize.Strings.T("Base Speed"), intMod.ToString(), doAnimation: false);
            ++anchorIndex;
        }

        for (int i = 2; i < breakdown.Length - 1; ++i)
        {
            if (anchorIndex < speedInfoAnchors.Length)
            {
                DeepDiveInfoWidgetAnchorV6 anchor = speedInfoAnchors[anchorIndex];

                if (!anchor.ObjectCreated)
                    anchor.CreateObject();

                // sep[0] becomes the row label. For a line "label: op 3", details becomes ["op",
                // "3"]. When sep has three or more parts, anything after sep[2] is ignored.
                string[] sep = breakdown[i].Split(':');
                string[] details;
                //foretell doesn't return our type format, so we have to account for that
                if (sep.Length == 2)
                {
                    details = sep[1].Trim().Split(' ');
                }
                else
                {
                    //foretell contains a colon so we need to use the next array element
                    details = sep[2].Trim().Split(' ');
                }
                // Only the first two space-separated tokens are used: the operation becomes a sign
                // that is prefixed to the value.
                string sign = DeepDiveHelpers.GetSignFromOperation(details[0]);

                anchor.Widget.SetData(sep[0], sign + details[1], doAnimation: false);
                ++anchorIndex;
            }
        }

        if (anchorIndex < speedInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = speedInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            // The net value is read from the last history line in the same way as the base value.
            string[] sep = breakdown[breakdown.Length - 1].Split(':');
            int intMod = int.Parse(sep[1].Trim());

            anchor.Widget.SetData(Localize.Strings.T("Net Speed"), intMod.ToString(), doAnimation: true);
            ++anchorIndex;
        }

        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors(speedInfoAnchors, anchorIndex);

        //Nimble
        nimbleLabel.text = Localize.Strings.T("NIMBLE");

        anchorIndex = 0;

        if (anchorIndex < nimbleInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = nimbleInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            // The base value is read directly from canMoveDiagonally.Base, so the nimble history
            // is used only for its modifier lines, with the same skipped first, second and last
            // lines as the speed stack.
            anchor.Widget.SetData(Localize.Strings.T("Base Nimble"), (movement.canMoveDiagonally.Base) ? Localize.Strings.T("Yes") : Localize.Strings.T("No"), doAnimation: false);
            ++anchorIndex;
        }

        history = movement.canMoveDiagonally.History();
        breakdown = history.Split(new char[] { '\r', '\n' }, System.StringSplitOptions.RemoveEmptyEntries);

        for (int i = 2; i < breakdown.Length - 1; ++i)
        {
            if (anchorIndex < nimbleInfoAnchors.Length)
            {
                DeepDiveInfoWidgetAnchorV6 anchor = nimbleInfoAnchors[anchorIndex];

                if (!anchor.ObjectCreated)
                    anchor.CreateObject();

                string[] sep = breakdown[i].Split(':');
                string[] details = sep[1].Trim().Split(' ');

                // The value token must be exactly "1" to show Yes, and any other token shows No.
                anchor.Widget.SetData(sep[0], (details[1] == "1") ? Localize.Strings.T("Yes") : Localize.Strings.T("No"), doAnimation: false);
                ++anchorIndex;
            }
        }

        if (anchorIndex < nimbleInfoAnchors.Length)
        {
            DeepDiveInfoWidgetAnchorV6 anchor = nimbleInfoAnchors[anchorIndex];

            if (!anchor.ObjectCreated)
                anchor.CreateObject();

            anchor.Widget.SetData(Localize.Strings.T("Final Nimble"), (movement.canMoveDiagonally.Current) ? Localize.Strings.T("Yes") : Localize.Strings.T("No"), doAnimation: true);
            ++anchorIndex;
        }

        GolemAbilityDeepDiveInfoModuleV6.ClearUnusedAnchors(nimbleInfoAnchors, anchorIndex);
    }

    private void UpdateCloseButtonState()
    {
        // Both buttons start hidden, so they stay hidden if the root is not a GameRoot or if there
        // is no model or active scenario.
        closeButtonObject.SetActive(false);
        closeButtonObject_X.SetActive(false);

        GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
        if (gameRoot != null)
        {
            var model = gameRoot.GetGameModel();
            if (model != null)
            {
                Scenario scenario = model.activeScenario;
                if (scenario != null)
                {
                    closeButtonObject.SetActive(scenario.AllowScreenTaps);
                    closeButtonObject_X.SetActive(scenario.AllowScreenTaps);
                }
            }
        }
    }

    public void CloseButtonCallback()
    {
        // Closing is sent as a Close ButtonMessage through UIManager rather than by pooling
        // directly, so it follows the same route as any other button message.
        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new ButtonMessage(FakePen.FAKE_PEN_DEVICE_NAME, ModuleManager.ButtonEnum.Close));
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
        if (gestureMessage != null)
        {
            // drop the tap/hold messages on the floor.  We have to process them or else they get handle by other modules since this is on top
            coreMessage.Consumed = true;
        }

        // No ButtonEnum is checked, so any button message closes the popup.
        ButtonMessage button = coreMessage as ButtonMessage;
        if (button != null)
        {
            // if you want to pass the close message on to the deep dive, make sure that you reverse the consume flag so the other UIModules don't operate on it
            Pool();
            coreMessage.Consumed = true;
        }
        // The base handler still sees the message after it has been marked consumed.
        base.HandleMessage(coreMessage);
    }
}
