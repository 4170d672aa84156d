/*
 * Builds a HudModuleV6 as a child on Start and exposes its call-to-action and player info widgets,
 * both hidden at first. The options tray and game superview are added on request; the tray is
 * created once, while each superview call adds a new module.
 */
using UnityEngine;

using GolemArcana;

public class HUDBranch : UIModule
{
    public GameSuperviewModuleV7 gameSuperViewModule;
    private OptionsTrayModuleV6 optionsTray;
    private HudModuleV6 hudModule;

    public HudModuleV6 HUDModule {
    	get {
    		return this.hudModule;
    	}
    }

    public CallToActionWidget CallToActionWidget {
    	get {
    		// Reading this before Start has run fails on the still-null hudModule.
    		return this.hudModule.callToActionAnchor.Widget;
    	}
    }

    public PlayerInfoWidgetV6 PlayerInfoBarWidget {
    	get {
    		return this.hudModule.playerInfoBarAnchor.Widget;    		
    	}
    }

    void Start() {
		hudModule = HudModuleV6.CreateMe();
        AddChild(hudModule);
        PlayerInfoBarWidget.Hide();
        CallToActionWidget.Hide();
    }

    public OptionsTrayModuleV6 OptionsTray {
    	get {
    		return this.optionsTray;
    	}
    }

    public void CreateOptionsTray() {
        if(optionsTray != null) {
            return;
        }

        optionsTray = OptionsTrayModuleV6.CreateMe();
        AddChild(optionsTray);
    }
    
    public void CreateGameSuperViewModule() {
        gameSuperViewModule = GameSuperviewModuleV7.CreateMe();
        AddChild(gameSuperViewModule);
    }
}
