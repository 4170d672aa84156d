/*
 * Shows one golem movement ability in detail: AP cost, speed and diagonal-movement state, each
 * with buff or debuff markers, along with the walk or fly icon, the name and a cooldown child
 * widget. SetData binds the golem and movement, creates the cooldown widget if it is missing and
 * forces a refresh. LateUpdate then redraws everything on that forced frame, and otherwise only
 * when its frame counter is a multiple of 34.
 */
using GolemArcana;
using Localize;
using UnityEngine;

public class GolemMovementWidgetV6 : UIModuleWidget
{
    [SerializeField]
    private UISprite walkIcon;

    [SerializeField]
    private UISprite flyIcon;

    [SerializeField]
    private UILabel nameLabel;

    [SerializeField]
    private GameObject apPuck;

    [SerializeField]
    private UILabel apValueLabel;

    [SerializeField]
    private UISprite apBuffIcon;

    [SerializeField]
    private UISprite apDebuffIcon;

    [SerializeField]
    private GameObject speedPuck;

    [SerializeField]
    private UILabel speedValueLabel;

    [SerializeField]
    private UISprite speedBuffIcon;

    [SerializeField]
    private UISprite speedDebuffIcon;

    [SerializeField]
    private UISprite uniIcon;

    [SerializeField]
    private UISprite allIcon;

    [SerializeField]
    private UISprite directionBuffIcon;

    [SerializeField]
    private UISprite directionDebuffIcon;

    [SerializeField]
    private AbilityCooldownWidgetAnchorV6 cooldownAnchor;

    private Golem golem;

    private GolemMovement movement;

    /// <summary>
    /// Set by SetData so that the next LateUpdate redraws whatever the frame counter says; cleared
    /// at the end of every LateUpdate.
    /// </summary>
    private bool forceRefresh;

    /// <summary>
    /// Counts LateUpdate calls while a movement is bound; as a uint it wraps to 0 after its maximum
    /// value.
    /// </summary>
    private uint frameCount;

    public void SetData(Golem golem, GolemMovement movement)
    {
        this.golem = golem;
        this.movement = movement;
        if (!this.cooldownAnchor.ObjectCreated)
        {
            this.cooldownAnchor.CreateObject();
        }
        this.cooldownAnchor.Widget.SetData(movement);
        this.forceRefresh = true;
    }

    public override void LateUpdate()
    {
        if (movement == null)
        {
            return;
        }
        // Example: frames 0, 34 and 68 redraw, while frames 1 to 33 do not unless forceRefresh was
        // set since the last LateUpdate.
        if (this.forceRefresh || this.frameCount % 34u == 0u)
        {
            this.HandleAP();
            this.HandleIcon();
            this.HandleName();
            this.HandleSpeed();
            this.HandleDirection();
        }
        this.frameCount += 1u;
        this.forceRefresh = false;
    }

    private void HandleAP()
    {
        Cost cost = movement.CalculateCost(0);
        Statistic<int> apCostBonus = movement.APCostBonus;
        // The break-away cost is added to the AP cost bonus. If the sum is positive, the debuff
        // marker shows even when the bonus alone would not: a bonus of -1 with a cost of 2 gives
        // 1, so debuff shows. A bonus of -2 with a cost of 2 gives 0, which falls back to judging
        // the bonus statistic alone.
        int breakAwayCost = Rules.GetBreakAwayCost(golem, golem.location.Current, movement.MoveType);
        if (breakAwayCost > 0)
        {
            if (apCostBonus.Current + breakAwayCost > 0)
            {
                this.apDebuffIcon.enabled = true;
                this.apBuffIcon.enabled = false;
            }
            else
            {
                // The debuff icon is passed before the buff icon here, which is the reverse of the
                // order used in HandleSpeed.
                this.EnableBuffDebuffBasedOnStatistc(apCostBonus, this.apDebuffIcon, this.apBuffIcon);
            }
        }
        else
        {
            this.EnableBuffDebuffBasedOnStatistc(apCostBonus, this.apDebuffIcon, this.apBuffIcon);
        }
        apValueLabel.text = cost.apCost.Current.ToString();
    }

    private void HandleIcon()
    {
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

    private void HandleSpeed()
    {
        Statistic<int> speed = movement.speed;
        this.EnableBuffDebuffBasedOnStatistc(speed, this.speedBuffIcon, this.speedDebuffIcon);
        this.speedValueLabel.text = this.movement.speed.Current.ToString();
    }

    /// <summary>
    /// Compares the current and base diagonal permission. Allowed now but not by base lights the
    /// buff marker, allowed by base but not now lights the debuff marker, and matching values show
    /// neither.
    /// </summary>
    private void HandleDirection()
    {
        if (this.movement.canMoveDiagonally.Current)
        {
            this.uniIcon.enabled = false;
            this.allIcon.enabled = true;
            if (!this.movement.canMoveDiagonally.Base)
            {
                this.directionBuffIcon.enabled = true;
            }
            else
            {
                this.directionBuffIcon.enabled = false;
            }
            this.directionDebuffIcon.enabled = false;
        }
        else
        {
            this.uniIcon.enabled = true;
            this.allIcon.enabled = false;
            if (this.movement.canMoveDiagonally.Base)
            {
                this.directionDebuffIcon.enabled = true;
            }
            else
            {
                this.directionDebuffIcon.enabled = false;
            }
            this.directionBuffIcon.enabled = false;
        }
    }

    /// <summary>
    /// Hides the whole cooldown anchor; nothing in this class activates it again, so it stays
    /// hidden through later SetData calls.
    /// </summary>
    public void HideCooldown()
    {
        this.cooldownAnchor.gameObject.SetActive(false);
    }
}
