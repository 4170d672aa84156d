/*
 * Shows a pooled summary panel for one golem, with its movement sources, its own abilities, and an
 * assets list built from its knights' passive and regular abilities followed by the carried
 * relic's abilities. SetData links the module to the game root and focus camera, takes a map flood
 * from the active map to darken every region except the golem's own, and fills pre-placed widget
 * anchors. When the ability and asset counts together exceed five, SetData hides the assets
 * section and returns false. A DisplacementHelper receives messages and calls Refresh, which
 * redraws the flood, hides the call-to-action widget and marks the golem selected. OnPooled undoes
 * the flood, camera registration, deep-dive popup, selection state and click callback.
 */
using System.Collections.Generic;
using GolemArcana;
using UnityEngine;

public class GolemInfoOverviewModuleV6 : UIModule
{
    /// <summary>
    /// Shared with GolemInfoOverviewOverflowV7, and used for movement widget clicks as well as
    /// ability clicks.
    /// </summary>
    public delegate void AbilityClickedCallback(Ability abilityClicked);
    
    [SerializeField] private GameObject movementSection;
    [SerializeField] private UILabel movementLabel;
    /// <summary>
    /// The length of each anchor array caps how many entries of that kind are shown, and extra
    /// entries are dropped.
    /// </summary>
    [SerializeField] private GolemMovementSimpleWidgetAnchorV6[] moveAnchors;

    [SerializeField] private GameObject abilitiesSection;
    [SerializeField] private UILabel abilitiesLabel;
    [SerializeField] private AbilitySimpleWidgetAnchorV6[] abilityAnchors;

    [SerializeField] private GameObject assetsSection;
    [SerializeField] private UILabel assetsLabel;
    [SerializeField] private AbilitySimpleWidgetAnchorV6[] assetAnchors;

    [System.NonSerialized] private Golem golem;
    private GameRoot gameRoot;
    [System.NonSerialized] private GameModel gameModel;
    private MapFlood mapFlood;

    private FocusCameraManagerV5 focusCamera;
    private CallToActionWidget callToActionWidget;

    private GolemDeepDiveInfoModuleV6 deepDiveModule;

    /// <summary>
    /// Created once per instance and kept across pooling, so OnPooled resets it rather than
    /// replacing it.
    /// </summary>
    private DisplacementHelper displacementHelper = new DisplacementHelper();

    private AbilityClickedCallback abilityClickedCallback;
    
    private static readonly string prefabName = "UIPrefabs/GolemInfoOverviewModuleV6";

    public static GolemInfoOverviewModuleV6 CreateMe()
    {
        return GetModuleByType<GolemInfoOverviewModuleV6>(prefabName);
    }
    
    // Returns true if we are able to successfully set the data, or false if we need to fall back
    public bool SetData(Golem golem)
    {
        this.golem = golem;
        gameRoot = UIManager.Instance.Root as GameRoot;
        gameModel = gameRoot.GetGameModel();
        focusCamera = gameRoot.FocusCameraManager;
        // OnPooled later calls UnregisterModule on this same camera manager.
        focusCamera.IsOffset(this, true);

        if (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
        {
            // Only deployed golems are added as a point of interest.
            focusCamera.AddPointOfInterest(this, golem);
        }

        callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;

        movementLabel.text = Localize.Strings.T("MOVEMENT");
        abilitiesLabel.text = Localize.Strings.T("ABILITIES");
        assetsLabel.text = Localize.Strings.T("ASSETS");

        // generate movement flood
        if (mapFlood != null)
        {
            // SetData may run again on the same module, so any flood it already holds goes back to
            // the map's pool first and only one flood is held at a time.
            gameModel.activeMap.PoolMapFlood(mapFlood);
        }

        mapFlood = gameModel.activeMap.GetMapFlood();
        mapFlood.gameObject.layer = 0;

        // Needs golem and mapFlood set first, because it reads the golem's location and writes
        // into the flood.
        UpdateMovementFlood();

        // Refresh is handed over as the callback the helper uses to redraw this panel.
        displacementHelper.SetData(gameModel, this, callToActionWidget, Refresh);

        // put together the abilities
        int abilityCount = 0;
        // abilityCount is the next free anchor. Invalid abilities are skipped without using an
        // anchor, and filling stops when anchors run out. For example, six valid abilities and
        // four anchors give abilityCount 4.
        for (int i = 0; i < golem.AbilityCount; ++i)
        {
            if (abilityCount >= abilityAnchors.Length)
            {
                break;
            }
            
            Ability ability = golem.GetAbility(i);
            if (!ability.IsValid)
            {
                continue;
            }

            AbilitySimpleWidgetAnchorV6 anchor = abilityAnchors[abilityCount];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            
            anchor.Widget.SetData(ability, false);
            anchor.Widget.SetClickedCallback(OnAbilityClicked);
            
            ++abilityCount;
        }

        // build the knight abilities and passive abilities list
        List<Ability> assetAbilities = new List<Ability>();

        // Constructs hide the movement section and skip the movement loop entirely.
        bool isConstruct = golem is Construct;
        movementSection.SetActive(!isConstruct);

        if (!isConstruct)
        {
            // show the movement sources
            int movementCount = 0;
            for (int i = 0; i < golem.MovementCount; ++i)
            {
                if (movementCount >= moveAnchors.Length)
                {
                    break;
                }
                
                GolemMovement movement = golem.GetGolemMovement(i);
                if (movement.MoveType == MovementType.None)
                {
                    continue;
                }
                
                GolemMovementSimpleWidgetAnchorV6 anchor = moveAnchors[movementCount];
                if (!anchor.ObjectCreated)
                {
                    anchor.CreateObject();
                }
            
                anchor.Widget.SetData(movement);
                anchor.Widget.SetClickedCallback(OnAbilityClicked);
            
                ++movementCount;
            }
        }

        int assetCount = 0;
        // assetCount always equals assetAbilities.Count and never exceeds assetAnchors.Length. The
        // check at the top of this loop leaves room for the knight's passive ability, and the
        // inner check guards each further ability.
        for (int i = 0; i < golem.KnightCount; ++i)
        {
            if (assetCount >= assetAnchors.Length)
            {
                break;
            }
            
            Knight knight = golem.GetKnight(i);
            if (knight.passiveAbility != null && knight.passiveAbility.IsValid)
            {
                assetAbilities.Add(knight.passiveAbility);
                ++assetCount;
            }

            for (int j = 0; j < knight.AbilityCount; ++j)
            {
                if (assetCount >= assetAnchors.Length)
                {
                    break;
                }
                
                Ability ability = knight.GetAbility(j);
                if (!ability.IsValid)
                {
                    continue;
                }
                
                assetAbilities.Add(ability);
                ++assetCount;
            }
        }

        Relic relic = golem.CarriedRelic;
        if (relic != null)
        {
            for (int i = 0; i < relic.AbilityCount; ++i)
            {
                if (assetCount >= assetAnchors.Length)
                {
                    break;
                }

                Ability ability = relic.GetAbility(i);
                if (!ability.IsValid)
                {
                    continue;
                }

                assetAbilities.Add(ability);
                ++assetCount;
            }
        }

        // Both counts are already capped by their anchor arrays. For example, four abilities plus
        // two assets make 6, so the assets are hidden and false is returned, while the ability and
        // movement widgets filled above remain set.
        if ((abilityCount + assetCount) > 5)
        {
            assetsSection.SetActive(false);
            return false;
        }

        // With four abilities the assets section sits lower, at -450; with fewer it sits at -350.
        if (abilityCount == 4)
        {
            assetsSection.transform.localPosition = new Vector3(0, -450, 0);
        }
        else
        {
            assetsSection.transform.localPosition = new Vector3(0, -350, 0);
        }

        assetsSection.SetActive(assetAbilities.Count > 0);

        for (int i = 0; i < assetAbilities.Count; ++i)
        {
            // The index stays in bounds because the list never holds more entries than
            // assetAnchors.Length.
            AbilitySimpleWidgetAnchorV6 anchor = assetAnchors[i];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            
            anchor.Widget.SetData(assetAbilities[i], false);
            anchor.Widget.SetClickedCallback(OnAbilityClicked);
        }

        assetAbilities.Clear();
        assetAbilities = null;

        return true;
    }

    public void SetAbilityClickedCallback(AbilityClickedCallback abilityClickedCallback)
    {
        this.abilityClickedCallback = abilityClickedCallback;
    }

    protected override void OnPooled()
    {
        displacementHelper.Reset();

        if (mapFlood != null)
        {
            // Without a game model the flood cannot go back to the pool, so mapFlood stays set and
            // only an error is logged.
            if (gameModel != null)
            {
                gameModel.activeMap.PoolMapFlood(mapFlood);
                mapFlood = null;
            }
            else
            {
                Debug.LogError("Game Model is NULL can't pull MAP FLOOD!");
            }
        }

        if (focusCamera != null)
        {
            focusCamera.UnregisterModule(this);
        }

        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }

        if (golem != null)
        {
            // Reverses the Selected state that Refresh applies.
            golem.GameRep.SetSelectionState(SelectionState.SelectionState_Default);
        }

        // Clears the callback so a pooled module does not forward clicks to its previous owner.
        SetAbilityClickedCallback(null);
        base.OnPooled();
    }

    protected override void HandleVisibility()
    {
        bool renderToggled = SetRepresentationActive(Visible);

        // Refresh runs only when SetRepresentationActive reports a toggle and the module is
        // visible.
        if (renderToggled && Visible)
        {
            Refresh();
        }

        // The flood object follows Visible on every call, even when nothing was toggled.
        if (mapFlood != null)
        {
            if (Visible)
            {
                mapFlood.gameObject.SetActive(true);
            }
            else
            {
                mapFlood.gameObject.SetActive(false);
            }
        }

        if (renderToggled && representationOn)
        {
            StartCoroutine(HandleVisibilityTriggers());
        }
    }
    
    /// <summary>
    /// Sleeping closes any open deep-dive popup.
    /// </summary>
    public override void OnSleep()
    {
        if (deepDiveModule != null)
        {
            deepDiveModule.Pool();
            deepDiveModule = null;
        }
    }

    public override void HandleMessage(UIMessage coreMessage)
    {
        // While the helper is displacing, the deep-dive button is ignored and every message goes
        // to the helper and the base class.
        if (!displacementHelper.IsDisplacing)
        {
            ButtonMessage buttonMessage = coreMessage as ButtonMessage;
            if (null != buttonMessage)
            {
                // The button toggles the popup: the first click creates it, and the next one pools
                // it. The message is consumed and the method returns, so neither the helper nor
                // the base class sees it.
                if (buttonMessage.DeepDiveClicked)
                {
                    if (deepDiveModule == null)
                    {
                        deepDiveModule = GolemDeepDiveInfoModuleV6.CreateMe();
                        gameRoot.GetHudScreenBranch().AddChild(deepDiveModule);
                        deepDiveModule.transform.position = Vector3.zero;
                        deepDiveModule.SetData(golem);
                        SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
                    }
                    else
                    {
                        deepDiveModule.Pool();
                        deepDiveModule = null;
                        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
                    }

                    coreMessage.Consumed = true;
                    return;
                }
            }
        }

        displacementHelper.HandleMessage(coreMessage);
        base.HandleMessage(coreMessage);
    }

    /// <summary>
    /// Widgets are bound to this method instead of the callback itself, so the callback can be set
    /// or cleared after the widgets are filled. Clicks are ignored while it is null.
    /// </summary>
    private void OnAbilityClicked(Ability ability)
    {
        if (abilityClickedCallback != null)
        {
            abilityClickedCallback(ability);
        }
    }

    /// <summary>
    /// Clears the old flood, then darkens every region except the golem's current one. A 3×3 map
    /// therefore gets 8 regions darkened.
    /// </summary>
    private void UpdateMovementFlood()
    {
        mapFlood.ClearAllRegionFloods();

        Region[,] regions = gameModel.activeMap.MapRegions;
        int regionsX = regions.GetLength(0);
        int regionsZ = regions.GetLength(1);

        for (int i = 0; i < regionsX; ++i)
        {
            for (int j = 0; j < regionsZ; ++j)
            {
                // Casting both sides to object compares references and bypasses any == overload on
                // Region.
                if ((object)regions[i, j] == (object)golem.CurrentLocation)
                {
                    continue;
                }

                mapFlood.SetFloodColor(regions[i, j], MapFlood.darkenColor, MapFlood.darkenColor);
            }
        }
    }

    /// <summary>
    /// Called by the displacement helper and whenever the panel becomes visible. Each part is
    /// skipped when its reference is null.
    /// </summary>
    private void Refresh()
    {
        if (mapFlood != null)
        {
            UpdateMovementFlood();
        }

        if (callToActionWidget != null)
        {
            callToActionWidget.Hide();
        }

        if (golem != null)
        {
            golem.GameRep.SetSelectionState(SelectionState.SelectionState_Selected);
        }
    }
}
