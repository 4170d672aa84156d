/*
 * Hosts a swipeable carousel of info pages for one selected golem or construct. SetData resets the
 * carousel and adds pages in a fixed order, each under a string bookmark: an overview, movement
 * pages (or one deployment page for an undeployed golem), golem abilities, knight pages, then
 * relic abilities. It then jumps to the page matching the scanned OIDCode and moves the selection
 * lights onto the golem's representation. Selection messages either jump within the current
 * golem's pages or rebuild for another golem, and swipes page forward or back. LateUpdate rebuilds
 * once when a shown golem dies. Init, called from CreateMe, must run before SetData or Reset,
 * because both use focusCamera.
 */
using ZENVORIA.Logging;

using GolemArcana;

using UnityEngine;

public class GolemInfoCarouselV6 : UIModule
{
    /// <summary>
    /// Holds one of three widgets; ShowGolemInfo, ShowGolemAbility and ShowGolemMovement keep only
    /// one of them active at a time.
    /// </summary>
    [SerializeField]
    private GolemInfoWidgetAnchorV6 infoAnchor;

    [SerializeField]
    private GolemAbilityWidgetAnchorV6 abilityAnchor;

    [SerializeField]
    private GolemMovementWidgetAnchorV6 movementAnchor;

    /// <summary>
    /// SetData parents these lights under the selected golem's representation, and OnPooled moves
    /// them back under this module. Their layer changes with each move.
    /// </summary>
    [SerializeField]
    private GameObject selectedGolemLights;

    /// <summary>
    /// Replaced by a new carousel on every Reset. All pages and their bookmarks live here.
    /// </summary>
    UIInfoCarousel infoCarousel;
    GameRoot gameRoot;
    FocusCameraManagerV5 focusCamera;

	// For tracking purposes - "UPDATE" updates the carousel if deployed golem dies while it is selected
	bool isAlive = false;
    /// <summary>
    /// The golem shown now; Reset and OnPooled read it to restore its layer.
    /// </summary>
    Golem golem = null;
    
    static readonly string prefabName = "UIPrefabs/GolemInfoCarouselV6";
    ILog log = ZENVORIA.Logging.Logger.GetLogger("GolemInfoCarousel");

    //
    // public interface(s)
    //

    // game-side interface

    public UIInfoCarousel InfoCarousel
    {
        get
        {
            return infoCarousel;
        }
    }

    /// <summary>
    /// Bookmark builders shared by SetData, GetMatchingBookmark and OnAbilityClickedCallback; each
    /// side must build the same strings for a jump to land.
    /// </summary>
    private string OverviewBookmark()
    {
        return "overview";
    }

    private string MovementBookmark(int i)
    {
        return ("movement" + i);
    }

    private string AbilityBookmark(int i)
    {
        // Golem ability pages use i + 1, so ability index 0 gets the bookmark ability1.
        return ("ability" + i);
    }

    private string KnightBookmark(int i)
    {
        return ("knight" + i);
    }

    private string KnightAbilityBookmark(int k, int a)
    {
        // For example, knight 1 with slot 2 gives knight1_ability2. Slot 0 is the knight's
        // passive, and slots from 1 up are its abilities.
        return (KnightBookmark(k) + "_" + AbilityBookmark(a));
    }

    private string RelicBookmark(int i)
    {
        return ("relic" + i);
    }

    public static GolemInfoCarouselV6 CreateMe()
    {
        // Init runs here, so instances obtained any other way lack gameRoot and focusCamera.
        GolemInfoCarouselV6 result = UIModule.GetModuleByType<GolemInfoCarouselV6>(prefabName);
        result.Init();
        return result;
    }

    private void Init()
    {
        // Marks the module fullscreen and registers it with the focus camera; OnPooled calls
        // UnregisterModule.
        isFullscreen = true;

        gameRoot = UIManager.Instance.Root as GameRoot;
        focusCamera = gameRoot.FocusCameraManager;
        focusCamera.IsOffset(this, true);
    }

    /// <summary>
    /// Restores the golem's layer and brings the lights back under this module before the golem
    /// reference is dropped.
    /// </summary>
    protected override void OnPooled()
    {
        if(focusCamera != null)
        {
            focusCamera.UnregisterModule(this);
        }

        if(golem != null) {
            Utilities.SetLayerInChildrenOnly(golem.GameRep.transform, LayerHelper.Golem);
        }

        Utilities.SetLayerInChildren(selectedGolemLights.transform, LayerHelper.Default);
        selectedGolemLights.transform.parent = this.transform;

        golem = null;

        base.OnPooled();
    }

    private bool ShouldSpawnOverview(Golem golem)
    {
        // Non-constructs always get an overview. A construct gets one only with more than one
        // ability or a valid passive. For example, a construct with one ability and no passive
        // gets none, and GetMatchingBookmark then falls back to its first ability page.
        bool isConstruct = golem is Construct;

        return !isConstruct ||
            (golem.AbilityCount > 1) ||
            ((golem.passiveAbility != null) && golem.passiveAbility.IsValid);
    }

    public void SetData(Golem golem, OIDCode code)
    {

        // Reset restores the previous golem's layer, pools the old pages and builds a fresh
        // carousel, so SetData can be called again for another golem.
        this.Reset();

        this.golem = golem;
        GameModel model = GameModelAccessors.Model;
        model.SetLastGolemSelected(golem);

        // Only a deployed golem becomes a camera target.
        if( golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed )
        {
			focusCamera.AddPointOfInterest(this, golem);
        }

        if (!infoAnchor.ObjectCreated) {
            infoAnchor.CreateObject();
        }

        GolemInfoWidgetV6 basic = infoAnchor.Widget;
        basic.SetData (golem );

        if (!abilityAnchor.ObjectCreated) {
            abilityAnchor.CreateObject();
        }

        // The ability and movement widgets start hidden; the info widget stays as it is.
        ShowGolemAbility(false);

        if (!movementAnchor.ObjectCreated) {
            movementAnchor.CreateObject();
        }
        ShowGolemMovement(false);

        if(ShouldSpawnOverview(golem ))
        {
            GolemInfoOverviewModuleV6 overviewModule = GolemInfoOverviewModuleV6.CreateMe();
            infoCarousel.AddUIModule(overviewModule, OverviewBookmark(), basic.SetDetailsVisible );

            // When the overview's SetData returns false, an overflow page without a bookmark is
            // added right after it, with the same ability-click callback.
            if (overviewModule.SetData(golem ) == false)
            {
                GolemInfoOverviewOverflowV7 overview = GolemInfoOverviewOverflowV7.CreateMe(golem);
                overview.SetAbilityClickedCallback(this.OnAbilityClickedCallback);
                infoCarousel.AddUIModule(overview, string.Empty, basic.SetDetailsVisible);
            }

            overviewModule.SetAbilityClickedCallback(this.OnAbilityClickedCallback);
        }

		// A dead golem that is still on the map stops after the overview. isAlive stays false, so
		// LateUpdate does not reload it again.
		if (!golem.Alive && (golem.MyDeploymentState != DeploymentState.DeploymentState_Undeployed))
		{
			// this will get updated elsewhere
			return;
		}

		// Flag this as an alive golem
		isAlive = true;

		// add module - movement
		if (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed) {
            // Skipped None entries keep their index, so the bookmark movementN always matches
            // GetGolemMovement(N) for click and scan lookups.
            for (int i = 0; i < golem.MovementCount; i++) {
                GolemMovement move = golem.GetGolemMovement(i);
                
				if (move.MoveType == MovementType.MovementType_None) {
					continue;
				}

                GolemMovementModuleV6 v6 = GolemMovementModuleV6.CreateMe();
                infoCarousel.AddUIModule(v6, MovementBookmark(i), basic.SetDetailsVisible);
                v6.SetData(golem, move, this);
            }
        } else {
            // An undeployed golem gets a single deployment page under movement0, whatever its
            // movement count.
            GolemDeploymentModuleV6 deployment = GolemDeploymentModuleV6.CreateMe();
            infoCarousel.AddUIModule(deployment, MovementBookmark(0), basic.SetDetailsVisible);
            deployment.SetData(golem, this);
        }

        for (int i = 0; i < golem.AbilityCount; i++) {
            Ability item = golem.GetAbility(i);
            if (!item.IsValid) {
                continue;
            }
            GolemAbilityModuleV6 v6 = GolemAbilityModuleV6.CreateMe();
            infoCarousel.AddUIModule(v6, AbilityBookmark(i + 1), basic.SetDetailsVisible);
            v6.SetData(golem, item, this, false);
        }

		// Add module - Knight
		for(int k = 0; k < golem.KnightCount; ++k) {
			Knight knight = golem.GetKnight(k);
			// The passive counts as one more ability, and the knight gets an overview page only
			// above one. For example, one ability plus a non-null passive gives 2, so an overview
			// is added.
			int abilityCount = knight.passiveAbility == null ? knight.AbilityCount : knight.AbilityCount+1;
			if (abilityCount > 1) {
				KnightOverviewModuleV6 knightOverview = KnightOverviewModuleV6.CreateMe();
				// Knight and relic pages hide the details of the info widget; golem pages show
				// them.
				infoCarousel.AddUIModule(knightOverview, KnightBookmark(k), basic.SetDetailsHidden);
				knightOverview.SetData(knight);
			}   

            if( knight.passiveAbility != null && knight.passiveAbility.IsValid) {
                GolemKnightModuleV7 v6 = GolemKnightModuleV7.CreateMe();
                infoCarousel.AddUIModule(v6, KnightAbilityBookmark(k, 0), basic.SetDetailsHidden);
                v6.SetData(knight, knight.passiveAbility, this);
            }

			for(int a = 0; a < knight.AbilityCount; ++a) {
				Ability ability = knight.GetAbility(a);
				if (!ability.IsValid) {
					continue;
				}
				GolemKnightModuleV7 v6 = GolemKnightModuleV7.CreateMe();
				infoCarousel.AddUIModule(v6, KnightAbilityBookmark(k, a + 1), basic.SetDetailsHidden);
				v6.SetData(knight, ability, this);
			}
		}

		// Add module - Relic
		Relic relic = golem.CarriedRelic;
		if (relic != null) {
			for(int i = 0; i < relic.AbilityCount; ++i) {
				Ability item = relic.GetAbility(i);
				if (!item.IsValid) {
					continue;
				}
				RelicAbilityModuleV6 v6 = RelicAbilityModuleV6.CreateMe();
				infoCarousel.AddUIModule(v6, RelicBookmark(i), basic.SetDetailsHidden);
                v6.SetData(golem, relic, item, this, false);
			}
		}

		// Jump to matching module
		string bookmark = GetMatchingBookmark(code);
		// No jump is made for an empty bookmark or for the overview, which is the first page added
		// whenever it exists.
		if ((bookmark != string.Empty) && (bookmark != OverviewBookmark())) {
			infoCarousel.JumpToBookmark(bookmark);
		}


		// update the representation
		GolemRepresentation rep = golem.GameRep;
		// Only the golem's child objects and the lights move to the selected-lighting layer.
		// OnPooled and Reset put the golem back on LayerHelper.Golem.
		Utilities.SetLayerInChildrenOnly(rep.transform, LayerHelper.SelectedGolemLighting);

		Utilities.SetLayerInChildren(selectedGolemLights.transform, LayerHelper.SelectedGolemLighting);
		// The lights are parented to the representation and their local transform is zeroed, so
		// they follow the golem.
		selectedGolemLights.transform.parent = rep.transform;
		selectedGolemLights.transform.localRotation = Quaternion.identity;
		selectedGolemLights.transform.localScale = Vector3.one;
		selectedGolemLights.transform.localPosition = Vector3.zero;
    }
    
	/// <summary>
	/// Deaths are polled every frame. A golem shown alive and deployed that is now dead triggers
	/// one rebuild with OIDCode(-1), and that rebuild leaves isAlive false, so it runs only once.
	/// </summary>
	protected override void LateUpdate() {
        // UPDATE destroyed golems
        bool hasGolem       = null != golem;
		bool isDead         = (hasGolem && (false == golem.Alive));
        bool isDeployed     = (hasGolem && (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed));

        if (isAlive && isDead && isDeployed)
        {
            // Reload the screen
            SetData(golem,new OIDCode(-1));
        }

        base.LateUpdate();
    }

    public void Reset()
    {
        // The outgoing golem's layer is reverted before its pages are pooled.
        if(golem != null) {
            Utilities.SetLayerInChildrenOnly(golem.GameRep.transform, LayerHelper.Golem);
        }

        isAlive = false;
        PoolChildren();

        focusCamera.ClearPointsOfInterest(this);
        
		// Each reset makes a new carousel, so bookmarks from the previous golem cannot match.
		infoCarousel = UIInfoCarousel.CreateMe(false);
        AddChild( infoCarousel );        
    }
    
    public void RefreshStatusTicker()
    {
        // Assumes the info widget exists, which SetData guarantees on its first run.
        infoAnchor.Widget.RefreshTickerData();
    }

    private void OnAbilityClickedCallback(Ability clickedAbility)
    {
        // Searches in the order pages were added and jumps to the first match; an ability that
        // matches nothing does nothing. An undeployed golem matches only movement 0, which fits
        // its single deployment page.
        if (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
        {
            for (int i = 0; i < golem.MovementCount; ++i)
            {
                if (clickedAbility == golem.GetGolemMovement(i))
                {
                    infoCarousel.JumpToBookmark(MovementBookmark(i));
                    return;
                }
            }
        }
        else if (clickedAbility == golem.GetGolemMovement(0))
        {
            infoCarousel.JumpToBookmark(MovementBookmark(0));
            return;
        }

        if (golem.passiveAbility == clickedAbility)
        {
            infoCarousel.JumpToBookmark(AbilityBookmark(0));
            return;
        }

        for (int i = 0; i < golem.AbilityCount; ++i)
        {
            Ability ability = golem.GetAbility(i);
            if (clickedAbility == ability)
            {
                infoCarousel.JumpToBookmark(AbilityBookmark(i + 1));
                return;
            }
        }

        for (int i = 0; i < golem.KnightCount; ++i)
        {
            Knight knight = golem.GetKnight(i);

            if (knight.passiveAbility == clickedAbility)
            {
                infoCarousel.JumpToBookmark(KnightAbilityBookmark(i, 0));
                return;
            }
            
            for (int j = 0; j < knight.AbilityCount; ++j)
            {
                if (knight.GetAbility(j) == clickedAbility)
                {
                    infoCarousel.JumpToBookmark(KnightAbilityBookmark(i, j + 1));
                    return;
                }
            }
        }

        Relic relic = golem.CarriedRelic;
        if (relic != null)
        {
            for (int i = 0; i < relic.AbilityCount; ++i)
            {
                if (clickedAbility == relic.GetAbility(i))
                {
                    infoCarousel.JumpToBookmark(RelicBookmark(i));
                    return;
                }
            }
        }
    }

    //
    // private interface(s)
    //
    public override void HandleMessage(UIMessage coreMessage)
    {
        // Each handler filters by message type itself. All four run, and then the base handler
        // runs.
        HandleOIDCodeMessage(coreMessage);
        HandleObjectSelectMessage(coreMessage);
        HandleScanMessage(coreMessage);
        HandleSwipeMessage(coreMessage);

        base.HandleMessage(coreMessage);
    }

    protected virtual void HandleSwipeMessage(UIMessage message)
    {
        UIGestureMessage uiGestureMessage = message as UIGestureMessage;
        if (uiGestureMessage == null)
        {
            return;
        }

        if (uiGestureMessage.IsSwipe)
        {
            // A leftward swipe (negative x) goes forward and a rightward one goes back. A swipe
            // with zero x is consumed without moving.
            if (uiGestureMessage.Delta.x < 0)
            {
                infoCarousel.Forward();
            }
            else if (uiGestureMessage.Delta.x > 0)
            {
                infoCarousel.Backward();
            }

            uiGestureMessage.Consumed = true;
        }
    }

    protected virtual void HandleOIDCodeMessage(UIMessage message)
    {
    }

    protected virtual void HandleObjectSelectMessage(UIMessage message)
    {
        ObjectSelectMessage objectSelectMessage = message as ObjectSelectMessage;
        if (objectSelectMessage == null)
        {
            return;
        }

        // Region-only selections return early and are left unconsumed.
        if (!objectSelectMessage.IsGolem && !objectSelectMessage.IsRelic && !objectSelectMessage.IsConstruct && objectSelectMessage.IsRegion)
            return;

        // Constructs are checked before golems. The same construct only jumps pages, and another
        // one rebuilds the carousel.
        if(objectSelectMessage.IsConstruct )
        {
            if (golem == objectSelectMessage.Construct)
            {
                infoCarousel.JumpToBookmark(GetMatchingBookmark(objectSelectMessage.Code));
            }
            else
            {
                SetData(objectSelectMessage.Construct, objectSelectMessage.Code);
            }
        }
        else if (golem == objectSelectMessage.Golem)
        {
            infoCarousel.JumpToBookmark(GetMatchingBookmark(objectSelectMessage.Code));
        }
        else if (objectSelectMessage.IsRelic)
        {
            Relic relic = objectSelectMessage.Relic;

            // NOTE: this selects things it probably shouldnt if the player
            // scans carried golem's relics. but that should be super rare.
            if (!golem.IsCarryingRelic || (golem.CarriedRelic != relic))
            {
                return;
            }

            relic.ConfirmOwnership();
            infoCarousel.JumpToBookmark(GetMatchingBookmark(objectSelectMessage.Code));
        }
        else
        {
            Golem selectedGolem = objectSelectMessage.Golem;            
            SetData(selectedGolem, objectSelectMessage.Code);

            // The sound is chosen in order: a deployed, alive golem under 25 percent health comes
            // first, then the model's active army, then the target sound. For example, an own
            // golem at 0.2 plays the low-health sound.
            if( selectedGolem.Alive &&
               (selectedGolem.MyDeploymentState == DeploymentState.DeploymentState_Deployed) &&
               selectedGolem.CurrentHealthPercentage < 0.25f)
            {
                SoundManager.PlaySound(SoundConstants.SFX_GOLEM_LOW_HEALTH_00);
            }
            else if (selectedGolem.Army == selectedGolem.ActiveModel.CurrentActiveArmy)
            {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
            }
            else
            {
                SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
            }
        }

        message.Consumed = true;
    }

    protected virtual void HandleScanMessage(UIMessage message)
    {
    }

    private string GetMatchingBookmark(OIDCode code)
    {
        // Flags are tested in a fixed order, so a code with several flags set takes the first.
        // With no flag set the result is empty, and SetData then makes no jump.
        if (code.AttackSelected)
        {
            // For example, attack index 0 gives ability1, the same +1 offset SetData uses when
            // adding pages.
            return AbilityBookmark(code.AttackIndexSelected + 1);
        }
        else if (code.MoveSelected)
        {
            // An undeployed golem only has the deployment page, under movement0.
            if (golem.MyDeploymentState == DeploymentState.DeploymentState_Deployed)
            {
                return MovementBookmark(code.MoveIndexSelected);
            }

            return MovementBookmark(0);
        }
        else if (code.KnightSelected)
        {
            // Tries knight 0's overview, passive and first ability pages in the order SetData adds
            // them, taking the first one present.
            if (infoCarousel.ContainsBookmark(KnightBookmark(0)))
            {
                return KnightBookmark(0);
            }
            else if (infoCarousel.ContainsBookmark(KnightAbilityBookmark(0, 0)))
            {
                return KnightAbilityBookmark(0, 0);
            }
            else if (infoCarousel.ContainsBookmark(KnightAbilityBookmark(0, 1)))
            {
                return KnightAbilityBookmark(0, 1);
            }
            else
            {
                return "Nope. Sorry.";
            }
        }
        else if (code.GolemNameSelected)
        {
            if (ShouldSpawnOverview(golem))
            {
                return OverviewBookmark();
            }
            else
            {
                // Reached only for a construct without an overview; the first ability page present
                // is returned.
                for (int i = 0; i < golem.AbilityCount; i++)
                {
                    string abilityBookmark = AbilityBookmark(i + 1);
                    if (infoCarousel.ContainsBookmark(abilityBookmark))
                    {
                        return abilityBookmark;
                    }
                }

                return "invalid construct?";
            }
        }
        else if (code.RelicSelected)
        {
            if (golem != null && golem is Construct)
            {
                // For a construct, the code's ability index is tried as an ability bookmark before
                // the relic page.
                int index = code.ConstructAbilityIndexSelected;

                if (infoCarousel.ContainsBookmark(AbilityBookmark(index)))
                {
                    return AbilityBookmark(index);
                }
            }

            if (infoCarousel.ContainsBookmark(RelicBookmark(0)))
            {
                return RelicBookmark(0);
            }
            else
            {
                return "Nope. Sorry.";
            }
        }
        else if (code.EquipmentSelected)
        {
            if (golem != null && golem.OIDCode == 70) // Valkali's Mask Special Case
            {
                GameModel.ValkaliMetaData metaDataCode = gameRoot.GetGameModel().GetValkaliMaskMetaData(code.RootCode);
                if (metaDataCode.IsValid)
                {
                    for (int i = 0; i < golem.Abilities.Count; i++)
                    {
                        // The page is chosen by a case-insensitive match between the ability's
                        // uiRep name and the metadata description.
                        if (golem.Abilities[i].uiRep.name.Equals(metaDataCode.uiRep.description, System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            return AbilityBookmark(i + 1); // abilities start at 1
                        }
                    }
                }
            }

            return "Nope. Sorry.";
        }
        return string.Empty;
    }

    public void ShowGolemInfo(bool show)
    {
        // Showing one widget hides the other two. The nested calls pass false, so they never
        // recurse further.
        infoAnchor.gameObject.SetActive(show);

        if (show)
        {
            ShowGolemAbility(false);
            ShowGolemMovement(false);
        }
    }

    public void ShowGolemAbility(bool show, Ability ability = null)
    {
        abilityAnchor.gameObject.SetActive(show);
        // The ability widget is rebound only when an ability is passed; with null the call only
        // toggles visibility.
        if (ability != null)
        {
            abilityAnchor.Widget.SetData(ability);
        }

        if( show)
        {
            ShowGolemInfo(false);
            ShowGolemMovement(false);
        }
    }

    public void ShowGolemMovement(bool show, GolemMovement move = null)
    {
        movementAnchor.gameObject.SetActive(show);

        // Rebound with the current golem field, so the move passed in should belong to the golem
        // shown now.
        if (move != null)
        {
            movementAnchor.Widget.SetData(golem, move);
        }

        if( show)
        {
            ShowGolemInfo(false);
            ShowGolemAbility(false);
        }
    }
}
