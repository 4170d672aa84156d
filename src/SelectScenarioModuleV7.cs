/*
 * Hosts the scenario selection screen as a full-screen module with a
 * SelectScenarioScenarioModuleV7 child. SetData stores the working account, shows the map
 * background, creates the child and then enters the SCENARIO_SELECTION state. Entering a state
 * first runs the exit step of the current one through OnExit. OnBack plays a tap sound and pools
 * the module.
 */
using GolemArcana;
using UnityEngine;

public class SelectScenarioModuleV7 : UIModule
{
#pragma warning disable 0649
	
	[SerializeField] private GameObject leftSection;  
	[SerializeField] private UISprite background;  
	
#pragma warning restore 0649
	
	#region public properties

	public enum State { NONE, SCENARIO_SELECTION }
	/// <summary>
	/// Stays NONE until SetData; OnExit reads it to choose which exit step to run.
	/// </summary>
	private State state = State.NONE;
	
	#endregion

	#region initialization

	private static readonly string prefabName = "UIPrefabs/SelectScenarioModuleV7";
	
	/// <summary>
	/// Creates the module from its prefab and initializes it.
	/// </summary>	
	public static SelectScenarioModuleV7 CreateMe()
	{
		SelectScenarioModuleV7 me = UIModule.GetModuleByType<SelectScenarioModuleV7>( prefabName );
		me.Initialize();
		return me;
	}	

	private void Initialize()
	{
		this.isFullscreen = true;
	}
	
	private SelectScenarioScenarioModuleV7 scenarioModule;
	private Account workingAccount;
	
	public void SetData( Account workingAccount )
	{
		this.workingAccount = workingAccount;
		
		BackgroundManager.ShowMapBackground();
		
		// The child must exist before OnScenarioEnter, which activates it and passes it this
		// module and the account.
		scenarioModule = SelectScenarioScenarioModuleV7.CreateMe();
		AddChild(scenarioModule);

		OnScenarioEnter();
	}
	
	#endregion

	#region state change
	private void OnExit()
	{
		switch( this.state )
		{
		default: break;
		case State.SCENARIO_SELECTION: OnScenarioExit(); break;
		}
	}


	private void OnScenarioEnter()
	{
		// On the first entry from SetData the state is NONE, so no exit step runs.
		this.OnExit();
		this.state = State.SCENARIO_SELECTION;
		this.scenarioModule.gameObject.SetActive(true);
		this.scenarioModule.SetData(this, this.workingAccount);
	}
	
	private void OnScenarioExit()
	{
		this.scenarioModule.gameObject.SetActive(false);
	}
	
	#endregion
	
	#region input
	public void OnBack()
	{
		SoundManager.PlaySound(SoundConstants.SFX_STYLUS_BACK_TAP_00);
		
		// The back sound plays before the module leaves the screen.
		this.Pool();
	}
	
	#endregion
}
