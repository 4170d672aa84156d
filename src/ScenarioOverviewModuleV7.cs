/*
 * Shows a full-screen overview of the active scenario: its localized name and description, plus
 * one pooled list widget per army in the game model except the world army. When the module becomes
 * visible, Refresh hides the HUD, rebuilds the list and shows the map background. OnSleep later
 * restores the HUD and, once the game has started, hides the loading background. Clicking a widget
 * opens an ArmyOverviewModuleV7 child for that army. That child is pooled again when the module
 * sleeps, is pooled or refreshes.
 */
using GolemArcana;
using UnityEngine;
using System.Collections.Generic;

public class ScenarioOverviewModuleV7 : UIModule
{
	// Editor variables satisfied from inside prefab.
	
	#pragma warning disable 0649
	
	[SerializeField] UILabel scenarioLabel;
	[SerializeField] UILabel scenarioNameLabel; 
	[SerializeField] UILabel scenarioDescriptionLabel;
	
	[SerializeField] Transform listRoot;
	[SerializeField] UIScrollView listScrollView;
	[SerializeField] UIGrid listGrid;
	[SerializeField] UIPanel[] sortPanels;
	
	[SerializeField] GameObject listItemPrefab;  // The item prefab for the list items.
	/// <summary>
	/// Built from listItemPrefab in Initialize. Active widgets go back with PoolAllActive, and idle
	/// pooled ones are dropped on a memory warning.
	/// </summary>
	ComponentPool<ScenarioOverviewListWidgetV7> listItems;
	
	#pragma warning restore
	
	// Non editor variables.
	GameRoot gameRoot;
	GameModel gameModel;
	/// <summary>
	/// The army overview opened by ArmyClicked; ClearArmyInfo pools it and clears this reference.
	/// </summary>
	ArmyOverviewModuleV7 info;
	
	// Creation & Initialization.
	private static readonly string prefabName = "UIPrefabs/ScenarioOverviewModuleV7";
	
	/// <summary>
	/// Initialize runs before the module is returned, so the pool and the grid hook exist before
	/// any visibility change can call Refresh.
	/// </summary>
	static public ScenarioOverviewModuleV7 CreateMe()
	{
		ScenarioOverviewModuleV7 me = UIModule.GetModuleByType<ScenarioOverviewModuleV7>( prefabName );
		me.Initialize();
		return me;
	}
	
	void Initialize()
	{
		this.isFullscreen = true;
		
		// Set up the pool for list items.
		this.listItems = new ComponentPool<ScenarioOverviewListWidgetV7>( this.listItemPrefab );
		
		// Set up the grid
		this.listGrid.onReposition = delegate() 
		{
			this.listScrollView.ResetPosition();
		};
	}
	
	protected override void HandleVisibility()
	{
		// Refresh and the trigger coroutine run only when the representation actually changed, so
		// repeated visibility calls do not rebuild the list.
		bool changed = SetRepresentationActive( this.Visible );
		
		if( changed && this.Visible ) Refresh();
		if( changed && this.representationOn ) StartCoroutine(HandleVisibilityTriggers());
	}
	
	public override void HandleMessage(UIMessage coreMessage)
	{
		if( this.sortPanels != null )
		{
			UIRenderUpdateMessage renderUpdateMessage = coreMessage as UIRenderUpdateMessage;
			if( renderUpdateMessage != null )
		    {
				// Get the depth value from the incoming message.
				for( int i = 0; i < this.sortPanels.Length; ++i )
					this.sortPanels[ i ].depth = renderUpdateMessage.GetModuleDepth();
			}
		}
		
		if( coreMessage is MemoryWarningMessage )
		{
			// Only idle pooled widgets are released; widgets shown in the list stay.
			this.listItems.ClearPooled();
		}
		
		base.HandleMessage(coreMessage);
	}
	
	public override void OnSleep()
	{
		if( this.gameRoot != null )
		{
			gameRoot.GetHudScreenBranch().HUDModule.Hidden = false;
		}
		if( this.gameModel != null && this.gameModel.GameStarted == true )
		{
			BackgroundManager.HideLoadingBackground();
		}
		ClearArmyInfo();
	}
	
	protected override void OnPooled()
	{
		ClearArmyInfo();
		this.listItems.PoolAllActive();
     	
		base.OnPooled();
	}
	
	void Refresh()
	{
		ClearArmyInfo();
		gameRoot = LazySingletonBehavior<UIManager>.Instance.Root as GameRoot;
		gameModel = gameRoot.GetGameModel();
		if( this.gameRoot != null )
		{
			gameRoot.GetHudScreenBranch().HUDModule.Hidden = true;
		}
		
		Scenario currentScenario = gameModel.activeScenario;
		
		// Widgets from the last refresh go back to the pool first, so repeated refreshes reuse
		// them rather than stacking duplicates.
		this.listItems.PoolAllActive();
		List<Army> armies = gameModel.Armies;
		for( int i = 0; i < armies.Count; ++i )
		{
			Army army = armies[ i ];
			// For example, a model holding the world army and two others yields two rows.
			if( army != this.gameModel.WorldArmy ) // want only the armies
			{
				ScenarioOverviewListWidgetV7 creature = this.listItems.GetOrCreateComponent();
				creature.SetData( army, currentScenario, ArmyClicked );
				AddListWidget( creature );
			}
		}
		
		this.scenarioLabel.text = Localize.Strings.T("SCENARIO");
		this.scenarioNameLabel.text = Localize.Strings.T(currentScenario.uiRep.name);
		this.scenarioDescriptionLabel.text = Localize.Strings.T(currentScenario.uiRep.description);
	
		BackgroundManager.ShowMapBackground();
	}
	
	void AddListWidget( ScenarioOverviewListWidgetV7 widget )
	{
		// Add the items to the scroll list.
		widget.transform.parent = this.listRoot;
		// Scale and position are reset after reparenting so the grid, not the old transform,
		// decides where the widget sits.
		widget.transform.localScale = Vector3.one;
		widget.transform.localPosition = Vector3.zero;
		
		this.listGrid.repositionNow = true;
	}
	
	void ArmyClicked( Army army )
	{
		// Create an army widget.
		info = ArmyOverviewModuleV7.CreateMe();
		info.OverrideCurrentArmy( army );
		AddChild( info );
	}
	
	void ClearArmyInfo()
	{
		// Does nothing when no overview is open, so OnSleep, OnPooled and Refresh can each call it
		// freely.
		if( info != null )
		{
			info.Pool();
			info = null;
		}
	}
}
