/*
 * Collects a two-digit die roll one digit at a time and submits it to the game model when
 * confirmed. Digits come from the keypad, the on-screen number buttons or control-card die
 * messages. Initialize must run first: it stores the model and control flag, clears the entry and
 * sets the call-to-action prompt. Every digit goes through SetInputValue, which alternates between
 * the tens and ones slots and redraws the label, while the confirm and clear paths read or reset
 * the shared tens, ones and tensActive fields. While shown, the module swallows selection, gesture
 * and OID messages, so only dice entry gets through.
 */
using Localize;
using System;
using System.Collections.Generic;
using UnityEngine;

public class DiceInputModuleV6 : UIModule {

    private GameModel gameModel;
    [SerializeField]
    private UILabel diceLabel;
    private CallToActionWidget callToActionWidget;

    /// <summary>
    /// Holds the tens digit already multiplied by ten, e.g. 40 for a 4; -1 means no digit yet, and
    /// both slots must be at least zero before a roll can be submitted.
    /// </summary>
    private int tens = -1;
    private int ones = -1;

    /// <summary>
    /// When false, every digit entry is ignored, so a player without control can only watch the
    /// label.
    /// </summary>
    private bool canControl = true;
    private bool tensActive = true;

    [SerializeField]
    private List<UIButton> numPad = new List<UIButton>();

    private static readonly string prefabName = "UIPrefabs/DiceInputModuleV6";

    public static DiceInputModuleV6 CreateMe() {
        return UIModule.GetModuleByType<DiceInputModuleV6>(DiceInputModuleV6.prefabName);
    }

    public void Initialize(GameModel model, bool canControl) {
        this.gameModel = model;

        this.canControl = canControl;

        // Resets both digits and the slot toggle before the label and prompt are set, so a pooled
        // instance starts empty.
        OnClearClicked();

        diceLabel.text = "--";

        GameRoot gameRoot = GetGameRootHelper.GetGameRoot( LazySingletonBehavior<UIManager>.Instance.Root );
        HUDBranch hudBranch = gameRoot.GetHudScreenBranch();
        callToActionWidget = hudBranch.CallToActionWidget;
        // The prompt depends on whether this player enters the roll or waits for another player to
        // enter it.
        if( canControl ) {
            callToActionWidget.SetData( "Press Confirm or scan Enter on the Control Card use use entered roll.", CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Tap );
        }
        else {
            callToActionWidget.SetData( "WAITING FOR OTHER PLAYER TO ENTER DIE ROLL...", CallToActionWidget.ActionType.ActionType_Neutral, CallToActionWidget.IconType.IconType_Confirm );
        }
    }

    protected override void OnPooled() {
        if( callToActionWidget != null ) {
            callToActionWidget.Hide();
        }

        base.OnPooled();
    }

    /// <summary>
    /// A roll of 0, from digits 0 then 0, is sent as 100, so submitted rolls span 1 to 100; the
    /// roll is tagged with the local player's network GUID.
    /// </summary>
    private void setPrimaryDieRoll( int roll ) {
        if( roll == 0 ) {
            roll = 100;
        }
        gameModel.SetPrimaryDieRoll( roll, UnityEngine.Network.player.guid );
    }

    // Update is called once per frame
    private void Update() {
        // Each number-pad key release feeds its digit; the keys are checked independently, so
        // several released in one frame are applied in key order.
        if( Input.GetKeyUp( KeyCode.Keypad0 ) ) {
            SetInputValue( 0 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad1 ) ) {
            SetInputValue( 1 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad2 ) ) {
            SetInputValue( 2 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad3 ) ) {
            SetInputValue( 3 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad4 ) ) {
            SetInputValue( 4 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad5 ) ) {
            SetInputValue( 5 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad6 ) ) {
            SetInputValue( 6 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad7 ) ) {
            SetInputValue( 7 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad8 ) ) {
            SetInputValue( 8 );
        }

        if( Input.GetKeyUp( KeyCode.Keypad9 ) ) {
            SetInputValue( 9 );
        }
    }

    private void SetInputValue( int val ) {
        if( !canControl ) {
            return;
        }
        SoundManager.PlaySound( SoundConstants.SFX_STYLUS_POSITIVE_TAP_01 );

        // Digits alternate slots: 4 then 7 gives tens 40 and ones 7, shown as "47". A third digit
        // goes back to the tens slot while ones keeps its value, so 4, 7, 2 shows "27".
        if( tensActive ) {
            tens = val * 10;
            tensActive = false;
        }
        else {
            ones = val;
            tensActive = true;
        }

        // An empty slot shows as "-", giving "--" before any input and "4-" after a single 4.
        string displayStr = "-";
        if( tens >= 0 ) {
            displayStr = String.Format( "{0:0}", tens / 10 );
        }

        string displayStr2 = "-";
        if( ones >= 0 ) {
            displayStr2 = String.Format( "{0:0}", ones );
        }
        string ftext = String.Format( "{0}{1}", displayStr, displayStr2 );
        diceLabel.text = ftext;
    }

    public override void HandleMessage( UIMessage coreMessage ) {
        ButtonMessage message = coreMessage as ButtonMessage;
        if( message != null ) {
            // Every button message is marked consumed here, but a Confirm with a missing digit
            // falls through to the later checks and the base handler.
            coreMessage.Consumed = true;

            if( message.ConfirmClicked ) {
                if( tens >= 0 && ones >= 0 ) {
                    SoundManager.PlaySound( SoundConstants.SFX_DIE_ROLL_CONFIRM_01 );
                    setPrimaryDieRoll( tens + ones );
                    return;
                }
                else {
                    SoundManager.PlaySound( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
                }
            }
            else if( message.InfoClicked ) {
                SoundManager.PlaySound( SoundConstants.SFX_STYLUS_BACK_TAP_00 );
                tens = -1;
                ones = -1;
                tensActive = true;
                diceLabel.text = "--";
                return;
            }
            else if( message.CancelClicked ) {
                // Cancel cannot leave dice entry; it only shows a popup saying the entry must be
                // completed.
                Popup.ShowPopup( this, Strings.T( "Attack Confirmed" ), Strings.T( "Dice Entry must be completed" ), null, null, Popup.PopupSize.Small, true );
                return;
            }
        }

        ControlCardMessage cMessage = coreMessage as ControlCardMessage;
        if( cMessage != null ) {
            // Unlike button messages, a control-card message is consumed only when it is acted on,
            // so an Enter with a missing digit stays unconsumed.
            if( cMessage.DiceEnterButton ) {
                if( tens >= 0 && ones >= 0 ) {
                    SoundManager.PlaySound( SoundConstants.SFX_DIE_ROLL_CONFIRM_01 );
                    coreMessage.Consumed = true;
                    setPrimaryDieRoll( tens + ones );
                    return;
                }
                else {
                    SoundManager.PlaySound( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
                }
            }
            else if( cMessage.DiceClearButton ) {
                SoundManager.PlaySound( SoundConstants.SFX_STYLUS_BACK_TAP_00 );
                tens = -1;
                ones = -1;
                tensActive = true;
                coreMessage.Consumed = true;
                diceLabel.text = "--";
                return;
            }
            else if( cMessage.EnteredDie ) {
                SoundManager.PlaySound( SoundConstants.SFX_STYLUS_POSITIVE_TAP_01 );
                // The card's digit uses the same slot toggle as key and button entry and is
                // ignored when canControl is false.
                SetInputValue( cMessage.DieNumber );
                coreMessage.Consumed = true;
                return;
            }
        }

        // These message types are consumed and dropped, so nothing but dice entry can happen while
        // this module is up.
        bool golemSelection = coreMessage is UIBlockGolemSelectionMessage;
        if( golemSelection || coreMessage is OIDCodeMessage || coreMessage is ObjectSelectMessage || coreMessage is UIGestureMessage ) {
            //BLOCK MOST INPUT WHILE WE'VE GOT A MODAL UI!

            log.Info( "Dice Input Is Blocking These Messages (YOU MAY ONLY ENTER DICE): OIDCodeMessage, ObjectSelectMessage, UIGestureMessage, UIBlockGolemSelectionMessage" );

            if( golemSelection ) {
                log.Info( "Not allowing you to select a golem!" );
            }

            coreMessage.Consumed = true;
            return;
        }

        base.HandleMessage( coreMessage );
    }

    public void OnNumberEntered() {
        // Button index i stands for digit i, so numPad must hold at least ten buttons ordered 0 to
        // 9; UIButton.current is the NGUI button that fired this callback.
        for( int i = 0; i < 10; ++i ) {
            UIButton btn = numPad[i];
            if( UIButton.current == btn ) {
                SetInputValue( i );
            }
        }
    }

    /// <summary>
    /// Submits the same way as Confirm, with the tap sound instead of the confirm sound; a missing
    /// digit only plays the negative tap.
    /// </summary>
    public void OnEnterClicked() {
        if( tens >= 0 && ones >= 0 ) {
            SoundManager.PlaySound( SoundConstants.SFX_STYLUS_POSITIVE_TAP_01 );
            setPrimaryDieRoll( tens + ones );
        }
        else {
            SoundManager.PlaySound( SoundConstants.SFX_STYLUS_NEGATIVE_TAP_01 );
        }
    }

    /// <summary>
    /// Also called from Initialize, so its tap sound plays on setup as well.
    /// </summary>
    public void OnClearClicked() {
        SoundManager.PlaySound( SoundConstants.SFX_STYLUS_POSITIVE_TAP_01 );
        tens = -1;
        ones = -1;
        tensActive = true;
        diceLabel.text = "--";
    }
}
