/*
 * Shows one movement ability in compact form: its current AP cost, a walk or fly icon and a
 * localized movement name. All of these are recomputed on every LateUpdate from the GolemMovement
 * given to SetData. A click hands that movement to the callback registered through
 * SetClickedCallback.
 */
using GolemArcana;
using Localize;
using UnityEngine;

public class GolemMovementSimpleWidgetV6 : UIModuleWidget
{
    [SerializeField]
    private UISprite apPuck;

    [SerializeField]
    private UILabel apValueLabel;

    [SerializeField]
    private UISprite walkIcon;

    [SerializeField]
    private UISprite flyIcon;

    [SerializeField]
    private UILabel nameLabel;

    private GolemMovement movement;

    private ClickedCallback clickedCallback;

    public void SetData(GolemMovement movement)
    {
        this.movement = movement;
    }

    public void SetClickedCallback(ClickedCallback clickedCallback)
    {
        this.clickedCallback = clickedCallback;
    }

    public override void LateUpdate()
    {
        if (movement == null)
        {
            return;
        }
        this.HandleAP();
        this.HandleIcon();
        this.HandleName();
    }

    private void HandleAP()
    {
        // CalculateCost is called with 0, and only the current value of the AP part of the result
        // is displayed.
        Cost cost = movement.CalculateCost(0);
        this.apValueLabel.text = cost.apCost.Current.ToString();
    }

    private void HandleIcon()
    {
        // Walk and WalkAlt share the walk icon; swim and every other type fall to the default
        // branch and show neither icon.
        switch (this.movement.MoveType)
        {
            case MovementType.MovementType_Walk:
            case MovementType.MovementType_WalkAlt:
                this.walkIcon.enabled = true;
                this.flyIcon.enabled = false;
                break;
            case MovementType.MovementType_Fly:
                this.walkIcon.enabled = false;
                this.flyIcon.enabled = true;
                break;
            default:
                this.walkIcon.enabled = false;
                this.flyIcon.enabled = false;
                break;
        }
    }

    private void HandleName()
    {
        this.nameLabel.enabled = true;
        // The label is re-enabled at the start of each call because an unlisted movement type
        // disables it; swim has a name here even though it has no icon.
        switch (this.movement.MoveType)
        {
            case MovementType.MovementType_Walk:
            case MovementType.MovementType_WalkAlt:
                this.nameLabel.text = Strings.T("WALK");
                break;
            case MovementType.MovementType_Fly:
                this.nameLabel.text = Strings.T("FLY");
                break;
            case MovementType.MovementType_Swim:
                this.nameLabel.text = Strings.T("SWIM");
                break;
            default:
                this.nameLabel.enabled = false;
                break;
        }
    }

    public void OnClicked()
    {
        // Both the callback and the movement must be set; the movement is passed through the
        // delegate's Ability parameter.
        if (this.clickedCallback != null && this.movement != null)
        {
            this.clickedCallback(this.movement);
        }
    }

    public delegate void ClickedCallback(Ability ability);
}
