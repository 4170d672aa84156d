using System;

using UnityEngine;

using GolemArcana;

public class GolemDodgeArmorWidgetV6 : UIModuleWidget
{
    [SerializeField] private GameObject armorRoot;
    [SerializeField] private UISprite armorPuck;
    [SerializeField] private UILabel armorLabel;
    [SerializeField] private UISprite armorIcon;
    [SerializeField] private UISprite armorBuffIcon;
    [SerializeField] private UISprite armorDebuffIcon;
    [SerializeField] private GameObject dodgeRoot;
    [SerializeField] private UISprite dodgePuck;
    [SerializeField] private UILabel dodgeLabel;
    [SerializeField] private UISprite dodgeIcon;
    [SerializeField] private UISprite dodgeBuffIcon;
    [SerializeField] private UISprite dodgeDebuffIcon;

    private GolemArcana.Golem golem;
    private Boolean forceRefresh;
    private UInt32 frameCount;

    /// <summary>
    /// Int32.MinValue as a starting value makes sure the first refresh always writes the labels.
    /// </summary>
    private Int32 lastArmor = Int32.MinValue;
    private Int32 lastDodge = Int32.MinValue;

    public void SetData(GolemArcana.Golem golem)
    {
        forceRefresh = true;
        this.golem = golem;
    }

    public override void LateUpdate()
    {
        if (golem == null)
            return;

        // Refreshes on demand or every 45 frames, and sooner is not needed for these stats.
        forceRefresh = forceRefresh || frameCount % 45 == 0;

        if (forceRefresh)
        {
            HandleDodge();
            HandleArmor();
        }
        
        frameCount++;
        forceRefresh = false;
    }

    private void HandleDodge()
    {
        // current value in an Int32 in our current game.
        GolemArcana.Statistic<int> dodgeKey = golem.GetStatisticDodge();
        Int32 dodge = dodgeKey.Current;

        // change in value - cull for performance. compares an int to an int(cheap operation.)
        if (dodge != lastDodge)
        {
            // if blessed, give blue shield sign, if accursed give red shield sign. simple stuff.
            EnableBuffDebuffBasedOnStatistc(dodgeKey, dodgeBuffIcon, dodgeDebuffIcon);
            // setting label with new state.
            dodgeLabel.text = dodge.ToString();
        }

        lastDodge = dodge; // cache
    }

    private void HandleArmor()
    {
        // current value in an Int32 in our current game.
        GolemArcana.Statistic<int> armorKey = golem.GetStatisticArmor();
        Int32 armor = armorKey.Current;

        // change in value - cull for performance. compares an int to an int(cheap operation.)
        if (armor != lastArmor)
        {
            // if blessed, give blue shield sign, if accursed give red shield sign. simple stuff.
            EnableBuffDebuffBasedOnStatistc(armorKey, armorBuffIcon, armorDebuffIcon);
            // setting label with new state.
            armorLabel.text = armor.ToString();
        }

        lastArmor = armor; //cache
    }
}
