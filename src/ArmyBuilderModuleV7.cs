/*
 * Builds the full-screen army builder screen. SetData stores the account, localizes the two tab
 * labels, creates the army child module and runs the exit and enter hooks so that army selection
 * is the section shown. The state field records the current section, and each enter hook calls
 * OnExit first so that the previous section's exit hook runs. Leaving through OnBack pools the
 * module, and OnPooled re-syncs the primary account's inventory and wallet before base pooling.
 */
using UnityEngine;
using Ionic.Zip;
using Parse;

public class ArmyBuilderModuleV7 : UIModule
{
    public enum State
    {
        NONE,

        REGIMENT_SELECTION,
        ARMY_SELECTION,
        GOLEM_SELECTION,
    }

    [SerializeField]
    private GameObject leftSection;

    [SerializeField]
    private UISprite background;

    [SerializeField]
    private UILabel regimentButtonLabel;
    [SerializeField]
    private UILabel armyButtonLabel;

    private State state;

    private ArmyBuilderRegimentModuleV7 regimentModule;
    private ArmyBuilderArmyModuleV7 armyModule;

    private Account workingAccount;

    private static readonly string prefabName = "UIPrefabs/ArmyBuilderModuleV7";
    public static ArmyBuilderModuleV7 CreateMe()
    {
        // The module comes from the shared prefab path, and Initialize then marks it fullscreen.
        ArmyBuilderModuleV7 component = UIModule.GetModuleByType<ArmyBuilderModuleV7>(prefabName);
        component.Initialize();
        return component;
    }

    private void Initialize()
    {
        isFullscreen = true;
    }

    public void SetData(Account workingAccount)
    {
        this.workingAccount = workingAccount;

        regimentButtonLabel.text = Localize.Strings.T("REGIMENT");
        armyButtonLabel.text = Localize.Strings.T("ARMY");

        BackgroundManager.ShowMapBackground();

        // The army module must exist before OnArmyExit below, which dereferences it.
        armyModule = ArmyBuilderArmyModuleV7.CreateMe();
        AddChild(armyModule);

        OnRegimentExit();
        OnArmyExit();
        // On a first call the state is still NONE, so OnExit inside does nothing. On a repeat call
        // the state is ARMY_SELECTION, so OnExit hides the module again before it is reactivated.
        OnArmyEnter();

        BackgroundManager.ShowMapBackground();
    }

    private void OnExit()
    {
        switch (state)
        {
            case State.REGIMENT_SELECTION:
                OnRegimentExit();
                break;
            case State.ARMY_SELECTION:
                OnArmyExit();
                break;
        }
    }

    private void OnRegimentEnter()
    {
        OnExit();
    }

    private void OnRegimentExit()
    {
    }

    private void OnArmyEnter()
    {
        OnExit();
        state = State.ARMY_SELECTION;

        armyModule.gameObject.SetActive(true);
        // The child is reactivated first, then given this parent and the account.
        armyModule.SetData(this, workingAccount);
    }
    private void OnArmyExit()
    {
        armyModule.gameObject.SetActive(false);
    }

    public void OnBack()
    {
        SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
        Pool();
    }

    protected override void OnPooled()
    {
        Account primaryAccount = AccountManager.PrimaryAccount;
        // The primary account can be null, so both syncs are skipped in that case.
        if (primaryAccount != null)
        {
            primaryAccount.SyncInventory(null);
            primaryAccount.SyncWallet(null);
        }

        base.OnPooled();
    }
}
