/*
 * Shows a fullscreen popup that offers three deployment-order choices, each tied to a callback
 * from the caller. CreateMe fetches the module and runs Init, which stores the callbacks (a no-op
 * stands in for any that are missing), hides the player info bar and shows the map background.
 * Each click handler runs its callback and then pools the popup, and pooling clears all three
 * events.
 */
using UnityEngine;


using GolemArcana;

public class ArmyDeploymentOrderPopup : UIModule
{
    public delegate void ClickCallback();
    
    [SerializeField] private UILabel titleLabel;
    [SerializeField] private UILabel bodyLabel;
    [SerializeField] private UILabel apvButtonLabel;
    [SerializeField] private UILabel playerOrderButtonLabel;
    [SerializeField] private UILabel randomButtonLabel;


    private static string prefabName = "UIPrefabs/ArmyDeploymentOrderPopup";

    /// <summary>
    /// Init adds one handler to each event per call. OnPooled clears them, so a reused popup never
    /// also fires the previous caller's handlers.
    /// </summary>
    private event ClickCallback apvCallback;
    private event ClickCallback playerOrderCallback;
    private event ClickCallback randomCallback;


    public static ArmyDeploymentOrderPopup CreateMe(ClickCallback apv = null, ClickCallback playerOrder = null, ClickCallback random = null, bool playSound = true)
    {
        ArmyDeploymentOrderPopup module = UIModule.GetModuleByType<ArmyDeploymentOrderPopup>(prefabName);
        module.Init(apv, playerOrder, random);

        if (playSound)
        {
            SoundManager.PlaySound(SoundConstants.SFX_POPUP_00);
        }

        return module;
    }

    private void Init(ClickCallback apv = null, ClickCallback playerOrder = null, ClickCallback random = null)
    {
        this.isFullscreen = true;

        if (apv != null)
        {
            this.apvCallback += apv;
        }
        else
        {
            // Subscribing a no-op keeps the event non-null. A click on a button with no callback
            // therefore still pools the popup instead of taking the sound branch.
            this.apvCallback += () => { return; };
        }

        if (playerOrder != null)
        {
            this.playerOrderCallback += playerOrder;
        }
        else
        {
            this.playerOrderCallback += () => { return; };
        }

        if (random != null)
        {
            this.randomCallback += random;
        }
        else
        {
            this.randomCallback += () => { return; };
        }

        // @HACK hide the rename/MaxAP bar
        GameRoot gameRoot = LazySingletonBehavior<UIManager>.Instance.Root.GetGameRoot();
        HUDBranch hudBranch = gameRoot.GetHudScreenBranch();
        hudBranch.PlayerInfoBarWidget.Hide();

        BackgroundManager.ShowMapBackground();
    }

    public void HandleAPVClick()
    {
        // The sound branch runs only when the event is null. After Init that happens only once
        // Invalidate has cleared the events on pooling.
        if (this.apvCallback != null)
        {
            this.apvCallback();
            this.Pool();
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        }
    }

    public void HandlePlayerOrderClick()
    {
        if (this.playerOrderCallback != null)
        {
            this.playerOrderCallback();
            this.Pool();
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        }
    }

    public void HandleRandomClick()
    {
        if (this.randomCallback != null)
        {
            this.randomCallback();
            this.Pool();
        }
        else
        {
            SoundManager.PlaySound(SoundConstants.SFX_ACTION_INITIATE_00);
        }
    }

    private void Invalidate()
    {
        // The chained assignment nulls all three events, which drops every handler subscribed to
        // them.
        this.apvCallback = this.playerOrderCallback = this.randomCallback = null;
    }

    protected override void OnPooled()
    {
        this.Invalidate();
        base.OnPooled();
    }
}
