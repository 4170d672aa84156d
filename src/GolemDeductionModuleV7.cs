/*
 * Lets the player pick which golem or construct a pending action refers to, then sends that choice
 * back to the game model together with the original message. Initialize turns constructs into
 * golems and builds fixed starting sets of golems and their regions; Reset copies them into
 * working sets that are narrowed as the player chooses. Reset either picks the region itself,
 * offers an off-board option, or asks for a region tap; a chosen region filters the golems and
 * either selects the only one or shows anchors and an info carousel. Input arrives through
 * HandleMessage (buttons, region taps, control cards, carousel render updates) and through stylus
 * banner-clip scans. Every selection path pools the module before sending the selection message,
 * and OnPooled unsubscribes the scan handler.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using ZENVORIA.Logging;

public class GolemDeductionModuleV7 : UIModule
{
    /// <summary>
    /// The anchor, tap-anchor and highlight arrays are indexed from 0 to NUM_ANCHORS - 1, so each
    /// must hold at least this many entries.
    /// </summary>
    private const int NUM_ANCHORS = 4;
    
    [SerializeField]
    private GameObject golemListAnchor;
    [SerializeField]
    private GolemInfoWidgetAnchorV6[] golemListInfoAnchors;

    [SerializeField]
    private GameObject[] golemListTapAnchors;

    [SerializeField]
    private UISprite[] golemListHighlights;

    [SerializeField]
    private UILabel header;
    
    [SerializeField]
    private UILabel whatToDoLabel;

    [SerializeField]
	private GameObject offBoardButton;
    
    /// <summary>
    /// Passed back unchanged in every SendObjectSelectMessage call, so the game model can tie the
    /// chosen golem to the request.
    /// </summary>
    private OIDCodeMessage originalMessage;
    /// <summary>
    /// Counts every dead golem given to Initialize, including those left out of the starting set
    /// because they are not in hand.
    /// </summary>
    private int numDeadParticipants;

    [NonSerialized]
    private GameModel gameModel;
    private FocusCameraManagerV5 camManager;
    private CallToActionWidget callToAction;
    /// <summary>
    /// Decides only the header and instruction texts in InitValues; the selection logic treats
    /// constructs as golems.
    /// </summary>
    private bool workingWithConstructs;
    private UIInfoCarousel carousel;

    private ILog log = Logger.GetLogger("GolemDeductionModuleV7");
    [NonSerialized]
    private List<GolemArcana.Golem> startingGolemSet = new List<GolemArcana.Golem>();
    [NonSerialized]
    private List<GolemArcana.Golem> startingDeadGolemSet = new List<GolemArcana.Golem>();
    [NonSerialized]
    private List<Region> startingRegionSet = new List<Region>();

    [NonSerialized]
    private List<GolemArcana.Golem> currentGolemSet = new List<GolemArcana.Golem>();
    [NonSerialized]
    private List<Region> currentRegionSet = new List<Region>();

    /// <summary>
    /// -1 means no golem is chosen; SelectCurrentGolem then plays the negative tap sound instead of
    /// selecting.
    /// </summary>
    private int currentGolemIndex = -1;
    /// <summary>
    /// Name of the first golem after sorting, inserted into the region prompts; empty when there
    /// are no candidates.
    /// </summary>
    private string golemName = string.Empty;
    
    public static GolemDeductionModuleV7 CreateMe()
    {
        return UIModule.GetModuleByType<GolemDeductionModuleV7>("UIPrefabs/GolemDeductionModuleV7");
    }
    
    void Awake()
    {
        this.isFullscreen = true;
    }

    public void Initialize(List<GolemArcana.Golem> golems, OIDCodeMessage originalMessage)
    {
        workingWithConstructs = false;
        _Initialize(golems, originalMessage);
    }

    /// <summary>
    /// Each construct is added to a Golem list, so from here on constructs follow exactly the same
    /// path as golems.
    /// </summary>
    public void Initialize(List<GolemArcana.Construct> constructs, OIDCodeMessage originalMessage)
    {
        workingWithConstructs = true;
        List<GolemArcana.Golem> golems = new List<GolemArcana.Golem>(constructs.Count);
        foreach (var construct in constructs)
        {
            golems.Add(construct);
        }
        _Initialize(golems, originalMessage);
    }

    private void _Initialize(List<GolemArcana.Golem> golemTypes, OIDCodeMessage originalMessage)
    {
        InitValues();

        this.originalMessage = originalMessage;

        // golems and regions
        foreach (GolemArcana.Golem golem in golemTypes)
        {
            // A dead golem is still a candidate if it is in hand; dead golems in any other
            // deployment state are counted but skipped.
            if (!golem.Alive)
            {
                numDeadParticipants++;
                if (golem.MyDeploymentState != GolemArcana.DeploymentState.DeploymentState_Hand)
                {
                    continue;
                }
            }
            startingGolemSet.Add(golem);

            // Regions are collected once each, and a null location is stored like any other, which
            // is what lets OnRegionSelected(null) accept golems with no location.
            Region region = golem.CurrentLocation;
            if (!startingRegionSet.Contains(region))
            {
                startingRegionSet.Add(region);
            }
        }

        Reset();
    }

    /// <summary>
    /// Must run before Reset: it fetches gameModel, which SortGolems needs, and the camera and
    /// call-to-action widgets that Reset drives.
    /// </summary>
    private void InitValues()
    {
        startingGolemSet.Clear();
        startingRegionSet.Clear();
        currentGolemSet.Clear();
        currentRegionSet.Clear();

        this.offBoardButton.SetActive(false);

        numDeadParticipants = 0;
        currentGolemIndex = -1;
        for (int i = 0; i < NUM_ANCHORS; i++)
        {
            SetAnchorData(null, i);
        }
        golemListAnchor.SetActive(false);

        GameRoot root = manager.Root as GameRoot;
        gameModel = root.GetGameModel();
        camManager = root.FocusCameraManager;
        callToAction = root.GetHudScreenBranch().CallToActionWidget;
        // Removes only the points of interest this module registered, leaving other owners' points
        // in place.
        camManager.ClearPointsOfInterest(this);

        if (carousel != null)
        {
            carousel.Pool();
            carousel = null;
        }

        // The header is built from translated pieces, e.g. "GOLEM " + " SELECTION".
        string headerStr = Localize.Strings.T(" SELECTION");
        string msg = string.Empty;
        if (workingWithConstructs)
        {
            headerStr = Localize.Strings.T("CONSTRUCT ") + headerStr;
            msg = Localize.Strings.T("USE CONTROL CARD, SCREEN, OR THE NEXT BUTTON ON THE STYLUS TO SELECT A CONSTRUCT");
        }
        else
        {
            headerStr = Localize.Strings.T("GOLEM ") + headerStr;
            msg = Localize.Strings.T("USE CONTROL CARD, SCREEN, OR THE NEXT BUTTON ON THE STYLUS TO SELECT A GOLEM");

        }
        this.header.text = headerStr;
        this.whatToDoLabel.text = msg;
    }

    private void Reset()
    {
        // Subscribed before any auto-select can pool the module; the handler is removed first so
        // that a cancel calling Reset again leaves only one attached.
        OIDManager oidManager = SceneSingletonBehavior<OIDManager>.Instance;
        if (oidManager != null)
        {
            oidManager.OnOIDCodeRead -= HandleOnOIDCodeRead;
            oidManager.OnOIDCodeRead += HandleOnOIDCodeRead;
        }

        // clear lists
        currentGolemSet.Clear();
        currentRegionSet.Clear();
        currentGolemIndex = -1;

        // load with all golems & regions
        foreach (GolemArcana.Golem golem in startingGolemSet)
        {
            currentGolemSet.Add(golem);
        }
        currentGolemSet.Sort(SortGolems);

        foreach (Region region in startingRegionSet)
        {
            currentRegionSet.Add(region);
        }
        
		golemName = currentGolemSet.Count > 0 ? currentGolemSet[0].Name : string.Empty;
        
        
        // reset ui
        golemListAnchor.SetActive(false);

        if (carousel != null)
        {
            carousel.Pool();
            carousel = null;
        }

        // Example: if every candidate stands in one region A, A is chosen at once, and a single
        // golem there is selected without any input.
        if (currentRegionSet.Count == 1) // has to be a dead golem
        {
            OnRegionSelected(currentRegionSet[0]);
        }
        else if (numDeadParticipants > 0 && currentGolemSet.Count > 0) // has to include dead golems
        {
            // The off-board button appears only when dead participants exist alongside living
            // candidates; control card index 0 also reaches it while it is visible.
            this.offBoardButton.SetActive(true);
            callToAction.SetData(Localize.Strings.T("TAP REGION OR SELECT OFF-BOARD GOLEMS TO IDENTIFY {0}", golemName)
                , CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
            
            camManager.IsOffset(this, false);
            foreach (Region region in currentRegionSet)
            {
                camManager.AddPointOfInterest(this, region);
            }
        }
        else if (numDeadParticipants > 0 && currentGolemSet.Count < 1) // only has dead golems
        {
            OnNullRegionSelected();
        }
        else
        {
            callToAction.SetData(Localize.Strings.T("TAP REGION TO IDENTIFY {0}", golemName)
                , CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);

            camManager.IsOffset(this, false);
            foreach (Region region in currentRegionSet)
            {
                camManager.AddPointOfInterest(this, region);
            }
        }


    }

    /// <summary>
    /// Only banner-clip codes the game model accepts are handled, and the match is searched across
    /// all player armies, not just the current candidates.
    /// </summary>
    void HandleOnOIDCodeRead(string device, int code)
    {
        if (!gameModel.CanHandleScan(device, code))
        {
            return;
        }

        OIDCode parsedMessage = new OIDCode(code);
        if (parsedMessage.CodeType == OIDCodeType.OIDCode_BannerClip)
        {
            // Example: a code 53 above BANNER_CLIP_START gives iuclip 2, BannerClip value 3 and
            // banner number 4.
            int iuclip = (parsedMessage.ActualCode - OIDCode.BANNER_CLIP_START)/25;
            BannerClip bannerClip = (BannerClip)(iuclip+1);
            int bannerNumber = ((parsedMessage.ActualCode - OIDCode.BANNER_CLIP_START) % 25)+1;

            Debug.Log("Banner clip = " + iuclip + " -- Banner number = " + bannerNumber);

            List<GolemArcana.Army> playerArmies = gameModel.GetPlayerArmies();
            for (int i = 0; i < playerArmies.Count; i++)
            {
                if (playerArmies[i].BannerClip == bannerClip)
                {
                    GolemArcana.Army army = playerArmies[i];
                    
                    army.ForEachGolem((GolemArcana.Golem golem)=>{
                        if (golem.FlagNumber == bannerNumber)
                        {
                            // The carousel reference is dropped and the module pooled before the
                            // selection is sent, the same order SelectCurrentGolem uses.
                            this.carousel = null;
                            this.Pool();
                            this.gameModel.SendObjectSelectMessage(golem, originalMessage);
                            SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
                        }
                     });
                }
            }
        }
    }
    
    /// <summary>
    /// Passes null as the region, which OnRegionSelected accepts only when null is in the current
    /// region set.
    /// </summary>
    public void OnNullRegionSelected()
    {
        OnRegionSelected(null);
    }
    
    private void OnRegionSelected(Region region)
    {
        // After one region is chosen the current set holds only that region, so tapping any other
        // region plays the negative sound until a cancel resets.
        if (!currentRegionSet.Contains(region))
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
            return;
        }
        
        this.offBoardButton.SetActive(false);

        golemListAnchor.SetActive(true);
        if (carousel != null)
        {
            carousel.Pool();
            carousel = null;
        }

        // select region
        currentRegionSet.Clear();
        currentRegionSet.Add(region);

        camManager.IsOffset(this, true);
        camManager.ClearPointsOfInterest(this);
        camManager.AddPointOfInterest(this, region);

        // find golems at location (including figurine select), at most 4 golems
        currentGolemSet.RemoveAll(x => x.CurrentLocation != region);
        currentGolemSet.Sort(SortGolems);

        // Exactly one golem at the region is selected immediately, so the module pools without
        // showing the list.
        if (currentGolemSet.Count == 1)  // only one option, continue
        {
            currentGolemIndex = 0;
            SelectCurrentGolem();
        }
        else  // multiple options, show UI and let player decide
        {
            callToAction.SetData(Localize.Strings.T("TAP ICON TO SELECT GOLEM OR CYCLE WITH NEXT")
                , CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
            
            for (int i = 0; i < NUM_ANCHORS; i++)
            {
                if (i < currentGolemSet.Count)
                {
                    SetAnchorData(currentGolemSet[i], i);
                }
                else
                {
                    SetAnchorData(null, i);
                }
            }

            // One carousel page is added per golem, bookmarked by its index so render updates can
            // tell which golem's page is open.
            UIInfoCarousel infoCarousel = UIInfoCarousel.CreateMe(true);
            AddChild(infoCarousel);
            Transform infoCarouselTransform = infoCarousel.transform;
            infoCarouselTransform.localPosition = new Vector3(538, infoCarouselTransform.localPosition.y, infoCarouselTransform.localPosition.z);
            
            for (int i = 0; i < currentGolemSet.Count; i++)
            {
                GolemArcana.Golem golem = currentGolemSet[i];

                GolemInfoOverviewModuleV6 golemInfo = GolemInfoOverviewModuleV6.CreateMe();
                infoCarousel.AddUIModule(golemInfo, GetBookmarkName(i));
                golemInfo.SetData(golem);
                golemInfo.SetAbilityClickedCallback(null);
            }

            infoCarousel.GoToIdle();
            this.carousel = infoCarousel;

            SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
        }

    }

    /// <summary>
    /// Golems of the same army sort by flag number; the current army's golems come before others;
    /// two different other armies compare equal. Example: the player's flags 3 and 1 and an enemy's
    /// 2 sort as player 1, player 3, enemy 2.
    /// </summary>
    private int SortGolems(GolemArcana.Golem left, GolemArcana.Golem right)
    {
        GolemArcana.Army player = gameModel.GetArmy(gameModel.CurrentArmy);
        if (left.Army == right.Army) // sort in number order
        {
            return left.FlagNumber.CompareTo(right.FlagNumber);
        }
        else if (left.Army == player)  // player always comes first
        {
            return -1;
        }
        else if (right.Army == player)  // player always comes first
        {
            return 1;
        }
        else
        {
            return 0;

        }
    }


    private void JumpToGolem(int index)
    {
        currentGolemIndex = index;
        HighlightCurrentGolem();
    }


    private void NextGolem()
    {
        // make sure you can only select the golem if a region has been selected
        if (currentRegionSet.Count > 1)
        {
            return;
        }
        
        currentGolemIndex++;
        // The index wraps around: with three golems, index 2 becomes 3 % 3 = 0, and -1 becomes 0.
        currentGolemIndex %= currentGolemSet.Count;
        HighlightCurrentGolem();
        log.Info("Next Golem Viewing Index: " + currentGolemIndex);
    }

    
    private void SelectCurrentGolem()
    {
        if (currentGolemIndex >= 0)
        {
            carousel = null;
            // Pooling happens before the message is sent, so the module is already detached when
            // the game model acts on the selection.
            Pool();
            gameModel.SendObjectSelectMessage(currentGolemSet[currentGolemIndex], originalMessage);
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_TARGET_SELECTED_00);
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
        }
    }


    private bool OnCancelClicked()
    {
        // 1st cancel goes back to select region state
        if (currentRegionSet.Count != startingRegionSet.Count)
        {
            Reset();
            return false;
        }
        // cancel otherwise
        else
        {
            return true;
        }
    }


    private void HighlightCurrentGolem()
    {
        for (int i = 0; i < NUM_ANCHORS; i++)
        {
            golemListHighlights[i].enabled = false;
        }
    }

    private void SetAnchorData(GolemArcana.Golem golem, int anchorIndex, bool showTapIcon = true)
    {
        // The widget inside an anchor is created on first use and destroyed when the anchor is
        // emptied, rather than kept hidden.
        if (golem != null)
        {
            golemListTapAnchors[anchorIndex].SetActive(true);

            GolemInfoWidgetAnchorV6 anchor = golemListInfoAnchors[anchorIndex];
            if (!anchor.ObjectCreated)
            {
                anchor.CreateObject();
            }
            anchor.Widget.SetData(golem, true, false);
        }
        else
        {
            GolemInfoWidgetAnchorV6 anchor = golemListInfoAnchors[anchorIndex];
            if (anchor.ObjectCreated)
            {
                anchor.DestroyCreatedObject();
            }
        }

        // The tap icon shows only for a filled anchor with showTapIcon set; the render update
        // passes false when anchor 0 mirrors a carousel page.
        golemListTapAnchors[anchorIndex].SetActive(golem != null && showTapIcon);
        golemListHighlights[anchorIndex].enabled = false;
    }

    
    private void GolemInfoWidgetClicked()
    {
        // Handles only clicks delivered through UIButton.current; the clicked object is matched
        // against each anchor's widget to find the golem index.
        if (UIButton.current == null)
        {
            return;
        }

        // A non-empty bookmark means a carousel detail page is open, and anchor clicks are ignored
        // then.
        if (carousel != null && !string.IsNullOrEmpty(carousel.GetCurrentBookmark())) // we're clicking on things when we shouldn't
        {
            return;
        }
        
        GameObject go = UIButton.current.gameObject;

        for (int i = 0; i < NUM_ANCHORS; i++)
        {
            GameObject anchorGo = golemListInfoAnchors[i].Widget.ThisGameObject;
            if (anchorGo == go)
            {
                if (i < currentGolemSet.Count)
                {
                    currentGolemIndex = i;
                    SelectCurrentGolem();
                }
                else
                {
                    log.Warn("this shouldn't get here because the button should be off");
                }
                break;
            }
        }
    }

    private string GetBookmarkName(int golemIndex)
    {
        // The same string must be produced for a given index when pages are added and when render
        // updates compare bookmarks.
        return "GDM golem index: " + golemIndex;
    }
    
	public override void HandleMessage(UIMessage coreMessage)
	{
        ButtonMessage buttonMessage = coreMessage as ButtonMessage;
        if (buttonMessage != null)
        {
            // Cancel pools the module only when OnCancelClicked reports that no region step
            // remains to undo.
            if (buttonMessage.CancelClicked && OnCancelClicked())
            {
                Pool();
            }

            if (buttonMessage.ConfirmClicked)
            {
                SelectCurrentGolem();
            }

            // Button messages are always consumed and stop here, so they never reach the base
            // handler.
            coreMessage.Consumed = true;
            return;
        }

        ObjectSelectMessage selectMessage = coreMessage as ObjectSelectMessage;
        if (selectMessage != null)
        {
            if (selectMessage.IsRegion)
            {
                OnRegionSelected(selectMessage.Region);
            }

            // Region-select messages are consumed even when they carry no region.
            coreMessage.Consumed = true;
        }
        
        ControlCardMessage ccm = coreMessage as ControlCardMessage;
        if (ccm != null)
        {
            if (ccm.ConfirmPressed)
            {
                SelectCurrentGolem();
                ccm.Consumed = true;
                return;
            }
            else if (ccm.LuckyCharm)
            {
                int actualIndex = ccm.LuckCharmIndex;
                // Example: with the off-board button visible, charm index 0 opens the off-board
                // golems; otherwise index 2 with three candidates selects the third.
                if (this.offBoardButton.activeSelf && actualIndex == 0)
                {
                    OnNullRegionSelected();
                    coreMessage.Consumed = true;
                }
                else if (actualIndex < currentGolemSet.Count) // don't do anything if the index is out of bounds
                {
                    currentGolemIndex = actualIndex;
                    SelectCurrentGolem();
                    coreMessage.Consumed = true;
                }
                else
                {
                    SoundManager.PlaySound(SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01);
                }
            }
        }

        if (coreMessage is UIRenderUpdateMessage)
        {
            if (carousel != null)
            {
                string goDetailBookmark = carousel.GetCurrentBookmark();
                // An empty bookmark means the carousel is idle: all candidates are shown again,
                // and the index returns to -1 so confirm does nothing until a golem is chosen.
                if (string.IsNullOrEmpty(goDetailBookmark))
                {
                    for (int i = 0; i < NUM_ANCHORS; i++)
                    {
                        // turn on all available options that match this region
                        if (i < currentGolemSet.Count)
                        {
                            SetAnchorData(currentGolemSet[i], i);
                        }
                        else
                        {
                            SetAnchorData(null, i);
                        }
                    }
                    currentGolemIndex = -1;
                    callToAction.SetData(Localize.Strings.T("TAP ICON TO SELECT GOLEM OR CYCLE WITH NEXT")
                        , CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
                }
                else
                {
                    // For an open page, anchor 0 mirrors that page's golem without a tap icon;
                    // e.g. opening page 0 while the index is -1 calls NextGolem, which moves the
                    // index to 0.
                    for (int i = 0; i < currentGolemSet.Count; i++)
                    {
                        if (goDetailBookmark == GetBookmarkName(i))
                        {
                            // you're viewing a different golem than the one you had on screen before, go to next golem in carousel
                            if (i != currentGolemIndex)
                            {
                                NextGolem();
                            }
                            
                            SetAnchorData(currentGolemSet[i], 0, false);
                        }
                    }

                    // turn off all other options
                    for (int i = 1; i < NUM_ANCHORS; i++)
                    {
                        SetAnchorData(null, i);
                    }

                    callToAction.SetData(Localize.Strings.T("PRESS CONFIRM TO SELECT GOLEM OR CYCLE WITH NEXT") 
                        , CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_None);
                }
            }
        }
        
        UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
        // Swipe gestures are consumed here so they do not reach the base handler.
        if (gestureMessage != null && gestureMessage.IsSwipe)
        {
            coreMessage.Consumed = true;
            return;
        }

        base.HandleMessage(coreMessage);
	}
    
    // Pool is through Cancel Clicked event
    protected override void OnPooled()
    {
        // Removes the scan handler Reset attached and hides the prompt the module drove.
        OIDManager oidManager = SceneSingletonBehavior<OIDManager>.Instance;
        if (oidManager != null)
        {
            oidManager.OnOIDCodeRead -= HandleOnOIDCodeRead;
        }

        callToAction.Hide();
    }
}
