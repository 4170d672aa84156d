/*
 * Draws a golem's health as a current/base text label and two bars whose widths are fractions of
 * barWidth, recomputed on every LateUpdate unless the widget is frozen. SetPotential makes the red
 * bar show a projected health while the gray bar keeps showing current health. SetData clears both
 * the projection and the freeze, so a newly bound golem starts with both bars following its
 * current health.
 */
using GolemArcana;
using UnityEngine;

public class GolemHealthBarWidgetV6 : UIModuleWidget
{
    [SerializeField]
    private UISprite frame;

    [SerializeField]
    private UISprite redBar;

    [SerializeField]
    private UISprite grayBar;

    [SerializeField]
    private int barWidth;

    [SerializeField]
    private UILabel healthLabel;


    private Golem golem;

    private bool frozen;

    /// <summary>
    /// Projected health shown on the red bar; -1 means no projection, and both bars then follow
    /// current health.
    /// </summary>
    private int potentialHealth;

    public GolemHealthBarWidgetV6()
    {
        this.potentialHealth = -1;
    }

    public void SetData(Golem golem)
    {
        if (golem != null)
        {
            this.golem = golem;
        }
        this.potentialHealth = -1;
        this.frozen = false;
    }

    public void SetPotential(int potentialHealth)
    {
        this.potentialHealth = potentialHealth;
    }

    public void SetFrozen(bool frozen)
    {
        this.frozen = frozen;
    }

    public override void LateUpdate()
    {
        if (golem == null)
        {
            return;
        }
        if (!frozen)
        {
            HandleHealth();
        }
    }

    private void HandleHealth()
    {
        int currentHealth = golem.CurrentHealth;
        int baseHealth = golem.BaseHealth;
        healthLabel.text = currentHealth.ToString() + "/" + baseHealth.ToString();
        if (baseHealth > 0)
        {
            // Example: baseHealth 20, barWidth 200 and potentialHealth 5 give a red bar of
            // (int)(0.25 * 200) = 50 pixels, while the gray bar still uses the golem's current
            // percentage.
            if (potentialHealth > -1)
            {
                float currentHealthPercentage = golem.CurrentHealthPercentage;
                // Clamp01 keeps a projection above baseHealth from drawing the red bar wider than
                // barWidth.
                float potentialHealthPercentage = Mathf.Clamp01((float)potentialHealth / (float)baseHealth);
                redBar.width = (int)(potentialHealthPercentage * (float)barWidth);
                grayBar.width = (int)(currentHealthPercentage * (float)barWidth);
            }
            else
            {
                float currentHealthPercentage2 = golem.CurrentHealthPercentage;
                redBar.width = (int)(currentHealthPercentage2 * (float)barWidth);
                grayBar.width = (int)(currentHealthPercentage2 * (float)barWidth);
            }
        }
        else
        {
            // A base health of zero or less skips the ratio entirely and draws both bars at full
            // width.
            redBar.width = barWidth;
            grayBar.width = barWidth;
        }
    }
}
