/*
 * Hosts the army selection screen as a fullscreen module with one child, the army list module.
 * SetData stores the account, player id and army index, shows the map background, creates and
 * attaches the child, then enters army selection. Entering army selection activates the child and
 * hands it these values, along with a reference back to this module for Back and Select.
 */
using UnityEngine;

using GolemArcana;

public class ArmySelectionModuleV7 : UIModule
{
	public enum State
	{
		NONE = 0,
        REGIMENT_SELECTION = 1,
        ARMY_SELECTION = 2,
        GOLEM_SELECTION = 3
	};

    [SerializeField] private GameObject leftSection;

    [SerializeField] private UISprite background;

    /// <summary>
    /// Tracks the active stage, so OnExit can run the matching exit handler before the next Enter
    /// sets a new state.
    /// </summary>
    private State state = State.NONE;
    
    private ArmySelectionArmyModuleV7 armyModule;
    
    private Account workingAccount;

    private string playerId = "-1";
    private int armyIndex = -1;


    private static readonly string prefabName = "UIPrefabs/ArmySelectionModuleV7";
	
    public static ArmySelectionModuleV7 CreateMe()
    {
        ArmySelectionModuleV7 module = UIModule.GetModuleByType<ArmySelectionModuleV7>(ArmySelectionModuleV7.prefabName);
        module.Initialize();

        return module;
    }

    private void Initialize()
    {
        this.isFullscreen = true;
    }

    public void SetData(Account workingAccount, string playerId, int armyIndex)
    {
        this.workingAccount = workingAccount;

        this.playerId = playerId;
        this.armyIndex = armyIndex;

        BackgroundManager.ShowMapBackground();

        this.armyModule = ArmySelectionArmyModuleV7.CreateMe();
        this.AddChild(this.armyModule);

        // The first OnArmyEnter finds the state NONE, so OnExit does nothing before the child is
        // activated.
        this.OnArmyEnter();
    }

    private void OnExit()
	{
		switch(this.state)
		{
		case State.REGIMENT_SELECTION:
			this.OnRegimentExit();
			break;

        case State.ARMY_SELECTION:
            this.OnArmyExit();
            break;

		default:
			break;
		}
	}

	private void OnRegimentEnter()
	{
		this.OnExit();		
		this.state = State.REGIMENT_SELECTION;
	}

	private void OnRegimentExit()
	{

	}

    private void OnArmyEnter()
    {
        this.OnExit();       
        this.state = State.ARMY_SELECTION;

        this.armyModule.gameObject.SetActive(true);
        this.armyModule.SetData(this, this.workingAccount, this.playerId, this.armyIndex);
    }

    private void OnArmyExit()
    {
        this.armyModule.gameObject.SetActive(false);
    }

	public void OnBack()
	{
		// The child's Back button also routes here.
		SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);

        this.Pool();
    }
}
