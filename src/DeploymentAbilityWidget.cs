/*
 * Shows the description of a single ability for a knight, relic or golem. Passive abilities use a
 * "PASSIVE:" label and have no nested ability widget. Active abilities use a plain label, and a
 * KnightAbilityWidgetV6 is created on demand and given the ability.
 */
using GolemArcana;
using UnityEngine;

public class DeploymentAbilityWidget : UIModuleWidget {

    [SerializeField]
    private UILabel passiveDescription;
    [SerializeField]
    private UILabel activeDescription;
    [SerializeField]
    private KnightAbilityWidgetAnchorV6 abilityWidgetAnchor;
    
    /// <summary>
    /// Set the data to be displayed.
    /// </summary>
    /// <param name="actor">Actor to define scope of ability data</param>
    /// <param name="ability">ability to display</param>
    public void SetData(AbstractActor actor, Ability ability)
    {
        // Any other actor type is logged as an error and nothing on the widget changes.
        if (!(actor is Knight) && !(actor is Relic) && !(actor is Golem))
        {
            Debug.Error("Abstract actor is not a valid type for this widget: " + actor.GetType().ToString());
            return;
        }
        KnightAbilityWidgetV6 abilityWidget = null;
        bool isPassiveAbility = ability.type == AbilityType.AbilityType_GolemPassive;
        if(isPassiveAbility)
        {
            activeDescription.enabled = false;
            passiveDescription.enabled = true;
            // When the ability is passive, the nested widget from an earlier active ability is
            // destroyed. This way it never shows a stale ability.
            if(abilityWidgetAnchor.ObjectCreated)
            {
                abilityWidgetAnchor.DestroyCreatedObject();
            }
            abilityWidget = null;
        }
        else
        {
            activeDescription.enabled = true;
            passiveDescription.enabled = false;
            // The nested widget is created only once and reused on later calls.
            if (!abilityWidgetAnchor.ObjectCreated)
            {
                abilityWidgetAnchor.CreateObject();
            }
            abilityWidget = abilityWidgetAnchor.Widget;
        }

        string actorType = string.Empty;
        if(actor is Knight)
        {
            actorType = "knight";
        }
        else if(actor is Relic)
        {
            actorType = "relic";
        }
        else if(actor is Golem)
        {
            actorType = "golem";
        }

        // The lookup key is built from the actor type, the figure number and a 1-based ability
        // number. For example, knight figure 12 with Index 0 gives "knight_12_ab1_desc". If the
        // key is missing, uiRep.description is used, formatted with the figure number.
        string description = Localize.ContentStrings.T(System.String.Format("{0}_{1}_ab{2}_desc", actorType, actor.FigureNumber, ability.Index + 1), ability.uiRep.description, actor.FigureNumber);

        if(isPassiveAbility)
        {
            passiveDescription.text = Localize.Strings.T("PASSIVE: {0}", description);
        }
        else
        {
            activeDescription.text = description;
            abilityWidget.SetData(ability);
        }
    }
}
