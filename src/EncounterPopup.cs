/*
 * Shows a scenario encounter or help popup with a title, a message, an optional image and up to
 * two responses, and turns the player's choice into game actions. SetData resets the instance,
 * records its inputs in saveData, wires up the HUD widgets and the focus camera, and fills the
 * labels. It also requests the image, which ImageLoaded fits into the anchor box when it arrives.
 * A lucky-charm control-card message picks a response, which either runs a help trigger or looks
 * up a named scenario trigger and reports the choice to the tracker. Pooling unregisters from the
 * focus camera, restores the player bar, runs encounter-closed triggers and unloads the image.
 */
using System.Collections.Generic;
using Localize;
using GolemArcana;
using System;
using UnityEngine;

public class EncounterPopup : UIModule {

  /// <summary>
  /// Serializable copy of the popup inputs; the focus regions are marked NonSerialized, so a
  /// serialized copy keeps the texts, actions and flags but not the regions.
  /// </summary>
  [Serializable]
  public struct SaveData {
    public string imageName;

    public string titleText;
    public string messageText;

    public string response1Text;
    public string response1Action;

    public string response2Text;
    public string response2Action;

    [NonSerialized]
    public Region focus1;
    [NonSerialized]
    public Region focus2;
    [NonSerialized]
    public Region focus3;
    [NonSerialized]
    public Region focus4;

    public bool isFullscreen;
    /// <summary>
    /// Filled from the helpPopup argument of SetData.
    /// </summary>
    public bool checkTriggers;

    public SaveData( string imageName, string titleText, string messageText, string response1Text, string response1Action,
                     string response2Text, string response2Action, Region focus1, Region focus2, Region focus3, Region focus4,
                     bool fullScreenPopup, bool checkTriggers ) {
      this.imageName = imageName;
      this.titleText = titleText;
      this.messageText = messageText;
      this.response1Text = response1Text;
      this.response1Action = response1Action;
      this.response2Text = response2Text;
      this.response2Action = response2Action;
      this.focus1 = focus1;
      this.focus2 = focus2;
      this.focus3 = focus3;
      this.focus4 = focus4;
      this.isFullscreen = fullScreenPopup;
      this.checkTriggers = checkTriggers;
    }
  }

  public SaveData saveData;

  [SerializeField]
  protected UILabel titleLabel;
  [SerializeField]
  protected UILabel messageLabel;
  [SerializeField]
  protected UITexture popupImage;

  [SerializeField]
  protected GameObject responseObject1;
  [SerializeField]
  protected UILabel responseLabel1;

  [SerializeField]
  protected GameObject responseObject2;
  [SerializeField]
  protected UILabel responseLabel2;

  [SerializeField]
  protected GameObject closeButton;
  [SerializeField]
  protected GameObject closeButton_X;

  [SerializeField]
  protected Transform leftAnchor;
  [SerializeField]
  protected Transform rightAnchor;
  [SerializeField]
  protected Transform topAnchor;
  [SerializeField]
  protected Transform bottomAnchor;


  protected CallToActionWidget callToActionWidget;
  protected PlayerInfoWidgetV6 playerInfoWidget;
  protected FocusCameraManagerV5 focusCameraManager;
  
  protected GameModel gameModel;

  /// <summary>
  /// Number of non-empty response texts from the last SetData; zero means Confirm closes the popup
  /// instead of a response being picked.
  /// </summary>
  protected int numberOfResponses;
  protected bool fullscreenPopup;
  /// <summary>
  /// Decides, when a response is picked, between help-module triggers and named scenario triggers.
  /// </summary>
  protected bool helpPopup = true;

  protected List<Region> focusRegions = new List<Region>();


  public static EncounterPopup CreateMe() {
    EncounterPopup popup = UIModule.GetModuleByType<EncounterPopup>( "UIPrefabs/EncounterPopup" );
    return popup;
  }

  public void SetData( string imageName, string titleText, string messageText,
                       string response1Text, string response1Action,
                       string response2Text, string response2Action,
                       Region focus1, Region focus2, Region focus3, Region focus4,
                       bool fullScreenPopup, bool helpPopup = false ) {

    // Reset runs first so a pooled instance keeps no response count, active response slots or
    // focus regions from its last use.
    Reset();

    saveData = new SaveData(
      imageName: imageName,
      titleText: titleText,
      messageText: messageText,
      response1Text: response1Text,
      response1Action: response1Action,
      response2Text: response2Text,
      response2Action: response2Action,
      focus1: focus1,
      focus2: focus2,
      focus3: focus3,
      focus4: focus4,
      fullScreenPopup: fullScreenPopup,
      checkTriggers: helpPopup );

    GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
    gameModel = GameModelAccessors.Model;
    focusCameraManager = gameRoot.FocusCameraManager;

    // The camera is offset for a windowed popup and not offset for a fullscreen one.
    this.focusCameraManager.IsOffset( this, !fullScreenPopup );

    this.callToActionWidget = gameRoot.GetHudScreenBranch().CallToActionWidget;
    this.callToActionWidget.HideUntilNoEncounterPopups( false );

    this.playerInfoWidget = gameRoot.GetHudScreenBranch().PlayerInfoBarWidget;

    this.isFullscreen = true;

    this.fullscreenPopup = fullScreenPopup;
    this.helpPopup = helpPopup;

    // The image stays hidden until the texture arrives; only ImageLoaded enables it.
    if( string.IsNullOrEmpty( imageName ) ) {
      popupImage.enabled = false;
    }
    else {
      popupImage.enabled = false;
      GolemArcana.TextureManager.RequestPopupTexture( imageName, ImageLoaded );
    }

    this.titleLabel.text = Strings.T( titleText );
    this.messageLabel.text = Strings.T( messageText );

    this.closeButton.SetActive( true );
    this.closeButton_X.SetActive( true );

    // Each non-empty response text activates its slot and adds one to numberOfResponses, so two
    // texts give 2.
    if( !string.IsNullOrEmpty( response1Text ) ) {
      this.closeButton.SetActive( false );
      this.closeButton_X.SetActive( false );
      this.responseObject1.SetActive( true );
      this.numberOfResponses++;
      this.responseLabel1.text = Strings.T( response1Text );
    }

    if( !string.IsNullOrEmpty( response2Text ) ) {
      this.closeButton.SetActive( false );
      this.closeButton_X.SetActive( false );
      this.responseObject2.SetActive( true );
      this.numberOfResponses++;
      this.responseLabel2.text = Strings.T( response2Text );
    }

    // With no responses, the second response slot shows a "Press Confirm to Continue" prompt, and
    // HandleMessage then closes the popup on Confirm.
    if( numberOfResponses < 1 ) {
      this.closeButton.SetActive( false );
      this.closeButton_X.SetActive( false );
      this.responseObject2.SetActive( true );
      this.responseLabel2.text = Strings.T( "Press Confirm to Continue" );
    }

    // A fullscreen popup hides the player bar and the call-to-action prompt; OnPooled shows the
    // player bar again.
    if( this.fullscreenPopup ) {
      this.playerInfoWidget.Hide();
      this.callToActionWidget.Hide();
    }

    if( focus1 != null ) {
      focusRegions.Add( focus1 );
    }

    if( focus2 != null ) {
      focusRegions.Add( focus2 );
    }

    if( focus3 != null ) {
      focusRegions.Add( focus3 );
    }

    if( focus4 != null ) {
      focusRegions.Add( focus4 );
    }

    // This module's old points of interest are cleared before the new regions are added, so the
    // camera focuses only on this popup's regions.
    if( focusRegions.Count > 0 ) {
      this.focusCameraManager.ClearPointsOfInterest( this );
      this.focusCameraManager.AddPointOfInterest( this, focusRegions.ToArray() );
    }

    SoundManager.PlaySound( SoundConstants.SFX_POPUP_00 );
  }

  protected void Reset() {
    this.numberOfResponses = 0;
    this.fullscreenPopup = false;
    this.responseObject1.SetActive( false );
    this.responseObject2.SetActive( false );
    this.focusRegions.Clear();
  }

  /// <summary>
  /// Texture callback: it sizes the image to its pixel size, reads that width, height and aspect
  /// ratio, then re-anchors it inside the box spanned by the four anchor transforms.
  /// </summary>
  protected void ImageLoaded( UnityEngine.Texture2D texture ) {
    this.popupImage.enabled = true;
    this.popupImage.mainTexture = texture;

    popupImage.keepAspectRatio = UIWidget.AspectRatioSource.Free;
    popupImage.MakePixelPerfect();

    int texWidth = this.popupImage.width;
    int texHeight = this.popupImage.height;
    float anchorWidth = UnityEngine.Mathf.Abs( this.leftAnchor.localPosition.x - this.rightAnchor.localPosition.x );
    float anchorHeight = UnityEngine.Mathf.Abs( this.topAnchor.localPosition.y - this.bottomAnchor.localPosition.y );
    // Captured before the anchors change and written back at the end, so the fitted image keeps
    // the texture's proportions.
    float aspectRatio = popupImage.aspectRatio;

    if( fullscreenPopup ) {
      popupImage.topAnchor.absolute = -10;

      if( texHeight > texWidth ) { //If tall image, set height to anchor, and move on.
        popupImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

        popupImage.topAnchor.absolute = -10;
        popupImage.bottomAnchor.absolute = 0;
      }
      else {
        // Width the image would need if filled to the box height: a 400-high box with aspect 2.5
        // needs 1000, wider than an 800-wide box, so it fits the width; aspect 1.5 needs 600 and
        // fits the height.
        float dx = anchorHeight * aspectRatio;

        if( dx > anchorWidth ) {
          popupImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;

          popupImage.leftAnchor.absolute = 0;
          popupImage.rightAnchor.absolute = 0;
        }

        else {
          popupImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnHeight;

          popupImage.topAnchor.absolute = -10;
          popupImage.bottomAnchor.absolute = 0;
        }
      }

      popupImage.aspectRatio = aspectRatio;
    }
    else {
      // Windowed popups size by width: a texture wider than the box stretches edge to edge, and a
      // narrower one is centred.
      popupImage.keepAspectRatio = UIWidget.AspectRatioSource.BasedOnWidth;
      popupImage.topAnchor.absolute = -10;

      if( texWidth > anchorWidth ) {

        popupImage.leftAnchor.absolute = 0;
        popupImage.rightAnchor.absolute = 0;
      }
      else {
        // Equal inset on each side: a box 600 wide and a texture 400 wide give 100, so the left
        // anchor moves in by 100 and the right by -100.
        float delta = ( anchorWidth - texWidth ) * 0.5f;
        popupImage.leftAnchor.absolute = (int)delta;
        popupImage.rightAnchor.absolute = (int)-delta;

      }

      popupImage.aspectRatio = aspectRatio;
    }

  }

  /// <summary>
  /// Each response button injects its own fixed code through OIDManager under the fake pen device
  /// name.
  /// </summary>
  public void Response1Clicked() {
    OIDManager.ForceOIDCode( FakePen.FAKE_PEN_DEVICE_NAME, 89510 );
  }

  public void Response2Clicked() {
    OIDManager.ForceOIDCode( FakePen.FAKE_PEN_DEVICE_NAME, 89511 );
  }

  /// <summary>
  /// Removes the popup from the model's scenario popup list before pooling it.
  /// </summary>
  public void CloseButtonClicked() {
    SoundManager.PlaySound( SoundConstants.SFX_ACTION_INITIATE_00 );

    gameModel.scenarioPopups.Remove( this );
    Pool();
  }

  public void DialogClicked() {
    // Opens a link in the message text if the last UI camera hit falls on one; clicks elsewhere on
    // the text do nothing.
    string resultURL = messageLabel.GetUrlAtPosition( UICamera.lastHit.point );
    if( !String.IsNullOrEmpty( resultURL ) ) {
      log.Debug( "URL CLICKED: " + resultURL );
      SoundManager.PlaySound( SoundConstants.SFX_POPUP_00 );
      Application.OpenURL( resultURL );
    }
  }

  public override void HandleMessage( UIMessage coreMessage ) {

    ButtonMessage message = coreMessage as ButtonMessage;
    if( message != null ) {
      // Confirm closes the popup only when it has no responses; otherwise the message falls
      // through to the handling below.
      if( message.ConfirmClicked && numberOfResponses < 1 ) {
        CloseButtonClicked();
        coreMessage.Consumed = true;
        return;
      }
    }

    ControlCardMessage cMessage = coreMessage as ControlCardMessage;
    if( cMessage != null ) {
      // Every lucky-charm message is consumed, but only number 1 or 2 whose response slot is
      // active acts on it.
      if( cMessage.LuckyCharm ) {
        coreMessage.Consumed = true;

        if( ( responseObject1.activeSelf && cMessage.LuckCharmNumber == 1 ) || ( responseObject2.activeSelf && cMessage.LuckCharmNumber == 2 ) ) {
          Pool();

          // Counts the triggers run for the choice; when none runs, a generic action sound plays
          // instead.
          int triggersFlers = 0;

          // Only the scenario path below reports to the tracker and removes the popup from
          // scenarioPopups.
          if( helpPopup ) {
            Outcome triggerForResponse = HelpModuleV7.GetTriggerForResponse( cMessage.LuckCharmNumber );
            if( triggerForResponse != null ) {
              triggersFlers++;
              ActionEngine.ActionInvocation helpInvocation = new ActionEngine.ActionInvocation( gameModel.Environment, triggerForResponse );
              helpInvocation.RunImmediate();
            }
          }
          else {
            ScenarioTrigger trigger = null;

            string eventText = string.Empty;

            if( cMessage.LuckCharmNumber == 1 ) {
              // The response text is quoted in the tracker event: the text Flee gives Response 1
              // Selected "Flee", and a null text gives empty quotes.
              eventText = @"Response 1 Selected """ + ( saveData.response1Text != null ? saveData.response1Text : string.Empty ) + @"""";
              trigger = gameModel.activeScenario.GetTriggerByName( saveData.response1Action );
            }
            else if( cMessage.LuckCharmNumber == 2 ) {
              eventText = @"Response 2 Selected """ + ( saveData.response2Text != null ? saveData.response2Text : string.Empty ) + @"""";
              trigger = gameModel.activeScenario.GetTriggerByName( saveData.response2Action );
            }

            GameModelAccessors.Model.Tracker.OnEncounterOptionSelected( eventText );

            if( trigger != null ) {
              triggersFlers++;
              ActionEngine.ActionInvocation triggerInvocation = new ActionEngine.ActionInvocation( gameModel.Environment, trigger );
              triggerInvocation.RunImmediate();
            }

            //Remove the scenario popup we've just selected
            gameModel.scenarioPopups.Remove( this );
          }

          if( triggersFlers < 1 ) {
            SoundManager.PlaySound( SoundConstants.SFX_ACTION_INITIATE_00 );
          }

          return;
        }
      }
    }

    base.HandleMessage( coreMessage );
    // Every message except render updates is marked consumed after base handling, so the popup
    // blocks input to the modules beneath it.
    coreMessage.Consumed = !( coreMessage is UIRenderUpdateMessage );
  }

  protected override void OnPooled() {
    if( focusCameraManager != null ) {
      focusCameraManager.UnregisterModule( this );
    }

    if( fullscreenPopup && playerInfoWidget != null ) {
      playerInfoWidget.Show();
    }

    // Encounter-closed triggers are popped off the stack and each is run at once before the next.
    Stack<ScenarioTrigger> pops = gameModel.activeScenario.GetTriggersForEvent( StatusEffectEvent.StatusEffectEvent_OnEncounterClosed, false );
    while( pops.Count > 0 ) {
      ScenarioTrigger current = pops.Pop();

      ActionEngine.ActionInvocation popupInvocation = new ActionEngine.ActionInvocation( gameModel.Environment, current );

      popupInvocation.RunImmediate();
    }

    // The image is enabled only after ImageLoaded has run, so the texture is unloaded only when
    // one was actually loaded.
    if( popupImage.enabled ) {
      GolemArcana.TextureManager.UnloadTexture( GolemArcana.TextureManager.TextureType.Popup, saveData.imageName );
    }

    base.OnPooled();
  }
}
