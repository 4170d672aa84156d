/*
 * Hosts UI widget prefabs under NGUI-style anchors and defines two ability widgets that refresh
 * from an Ability each LateUpdate. UIWidgetAnchor instantiates its prefab under itself, copies its
 * own depth onto every widget in the new object, and wires the found UIModule and click receiver
 * into the object's UIModuleWidget. Hiding is "faux": the instance is deactivated and reused on
 * the next CreateObject rather than destroyed. Each typed anchor subclass only adds a lazily
 * cached Widget property built on GetWidget, which also points the widget back at its anchor.
 */
using System;
using System.Collections.Generic;
using GolemArcana;
using UnityEngine;

/// <summary>
/// Owns at most one instance of its prefab; createdGameObject is set once and then only toggled
/// active/inactive by CreateObject and DestroyCreatedObject.
/// </summary>
public class UIWidgetAnchor : UIWidget {
	/// <summary>
	/// True while the instance exists but is hidden; ObjectCreated reports false in that state even
	/// though createdGameObject is non-null.
	/// </summary>
	private bool fauxDestroyed = false;
	[SerializeField]
	private GameObject prefab;
	[SerializeField]
	private GameObject onClickReceiver;
	private UIModule parentUIModule;
  private GameObject createdGameObject;
	private ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger( "UIWidgetAnchor" );
	[SerializeField]
	public int capturedWidth = -1;
	[SerializeField]
	public int capturedHeight = -1;
	/// <summary>
	/// When false, Awake skips CreateObject and callers must call it themselves before GetWidget or
	/// any Widget property is used.
	/// </summary>
	[SerializeField] // this will actually control if our anchor will auto instantiate a prefab
	private bool autoInstantiate = true;

  /// <summary>
  /// In edit mode (not playing) neither the prefab instantiation nor base.Awake runs, so no
  /// children are spawned into the scene while editing.
  /// </summary>
  protected override void Awake() {
		if(Application.isPlaying) {
			if(AutoInstantiated) {
				CreateObject();
			}
      base.Awake();
		}
  }

  /// <summary>
  /// A second call after DestroyCreatedObject just reactivates the existing instance and clears the
  /// faux flag, so depth, module and click wiring from the first call are kept and not redone.
  /// </summary>
  public virtual void CreateObject() {
		if(createdGameObject != null) {
			fauxDestroyed = false;
			createdGameObject.SetActive(true);
			return;
		}

    if(prefab != null) {
      createdGameObject = Instantiate( prefab ) as GameObject;
      if(createdGameObject != null) {
				// The values read here are the fresh instance's world-space transform, which is
				// its prefab root transform since it has no parent yet; they are reapplied below
				// as local values after parenting.
				Vector3 pos = createdGameObject.transform.position;
				Quaternion rot = createdGameObject.transform.rotation;
				Vector3 scl = createdGameObject.transform.localScale;
				pos = new Vector3( pos.x, pos.y, pos.z ); // force position
				rot = new Quaternion( rot.x, rot.y, rot.z, rot.w ); // force rotation
				scl = new Vector3( scl.x, scl.y, scl.z ); // force scale

        // Assigning transform.parent keeps the world pose, so the three assignments after it are
        // what place the instance relative to the anchor, e.g. a prefab root at (0,10,0) ends up
        // 10 units above the anchor.
        createdGameObject.transform.parent = transform;

				createdGameObject.transform.localPosition = pos;
				createdGameObject.transform.localRotation = rot;
				createdGameObject.transform.localScale = scl;

				// Every widget in the instance gets the anchor's own depth, so the spawned UI
				// draws at the layer where the anchor sits in its panel.
				int foundDepth = this.depth;

				// force depth
				List<UIWidget> widgets = UITools.GetAllUIWidgetsOnThisAndChildren( createdGameObject );
				UITools.ChangeDepthOnUIWidgets( widgets, foundDepth );

				// get parent module
				parentUIModule = UITools.GetParentUIModule( createdGameObject );

				// Go ahead and hook up the new parent module and on click target
				UIModuleWidget baseWidget = GetWidget<UIModuleWidget>();
				if(baseWidget == null) {
					log.Error( "Should have been able to get the widget" );
				}
				else {
					baseWidget.ParentUIModule = parentUIModule;
					baseWidget.OnClickReceiver = onClickReceiver;
				}

				if(parentUIModule == null) {
					log.Warn( "Did NOT find a parent UI Module" );
				}
				else {
					log.Debug( createdGameObject.name + " succesfully added and is owened by " + parentUIModule.name );
				}
      }
      else {
        log.Error( "Could not instantiate prefab!" );
      }
    }
    else {
      log.Error( "No prefab attached to UIWidgetAnchor!" );
    }
  }

	/// <summary>
	/// Gets the widget script on the created object and hooks this anchor up to it
	/// </summary>
	public T GetWidget<T>() where T : UIModuleWidget {
		T widget = createdGameObject.GetComponent<T>();
		if(widget != null) {
			widget.MyAnchor = this;
		}
		return widget;
	}

	public bool AutoInstantiated {
		get { return autoInstantiate; }
	}

  public bool ObjectCreated {
    get { return createdGameObject != null && !fauxDestroyed; }
  }

  /// <summary>
  /// Hides the instance instead of destroying it: the widget gets OnFauxDestroy first, then the
  /// object is deactivated; a repeat call while already hidden does nothing, so OnFauxDestroy fires
  /// once per hide.
  /// </summary>
  public void DestroyCreatedObject() {
		if(fauxDestroyed) {
			return;
		}
    if(createdGameObject != null) {
			UIModuleWidget baseWidget = GetWidget<UIModuleWidget>();
			if(baseWidget != null) {
				baseWidget.OnFauxDestroy();
			}
			else {
				log.Error( "DestroyCreatedObject::Should have been able to get base Widget!" );
			}
			createdGameObject.SetActive(false);
			fauxDestroyed = true;
    }
  }
}

/// <summary>
/// Shows an ability's cooldown as a row of dot prefabs in a UIGrid, rebuilding the row whenever the
/// ability's current cooldown value changes.
/// </summary>
public class AbilityCooldownWidgetV6 : UIModuleWidget {
	[SerializeField] private UISprite cooldownIcon;
	[SerializeField] private UILabel roundsLabel;
	[SerializeField] private UIGrid cooldownGrid;
	[SerializeField] private GameObject cooldownDotPrefab;
	private Ability ability;
	private List<CooldownDotWidgetV6> cooldownList = new List<CooldownDotWidgetV6>();
	/// <summary>
	/// Last cooldown value drawn; -1 makes the first LateUpdate after SetData rebuild the dots,
	/// since the ability's value will differ from it unless it is also -1.
	/// </summary>
	private int currentCooldown = -1;

	public void SetData( Ability ability ) {
		this.ability = ability;
		roundsLabel.text = Localize.Strings.T( "ROUNDS" );
	}

	public override void LateUpdate() {
		if( ability == null ) {
			return;
		}
		HandleCooldown();
	}

	/// <summary>
	/// Worked example: currentCooldown 2 gives 3 dots, the first two SetData(true) and the last
	/// false; currentCooldown 0 with ability.cooldown 4 gives 4 dots, all false. The loop runs zero
	/// times for any negative count.
	/// </summary>
	private void HandleCooldown() {
		if( ability.currentCooldown.Current != currentCooldown ) {
			for( int i = 0; i < cooldownList.Count; i++ ) {
				CooldownDotWidgetV6 dotWidget = cooldownList[i];
				// Unity's Destroy is deferred to the end of the frame, so the old dot is first
				// detached and deactivated to keep it out of the grid's child list when Reposition
				// runs for the new dots.
				dotWidget.transform.parent = null;
				dotWidget.gameObject.SetActive( false );
				Destroy( dotWidget.gameObject );
			}
			cooldownList.Clear();

			currentCooldown = ability.currentCooldown.Current;

			int loopCount = currentCooldown;
			if( currentCooldown > 0 ) {
				loopCount++;
			}
			else {
				loopCount = ability.cooldown.Current;
			}
			for( int i = 0; i < loopCount; i++ ) {
				GameObject newDot = Instantiate( cooldownDotPrefab ) as GameObject;
				newDot.transform.parent = cooldownGrid.transform;
				newDot.transform.localScale = Vector3.one;
				// Repositioning after each added dot keeps the grid laid out even if the loop is
				// cut short.
				cooldownGrid.Reposition();

				CooldownDotWidgetV6 cooldownScript = newDot.GetComponent<CooldownDotWidgetV6>();
				if( i < currentCooldown ) {
					cooldownScript.SetData( true );
				}
				else {
					cooldownScript.SetData( false );
				}
				cooldownList.Add( cooldownScript );
			}
		}
	}
}

/// <summary>
/// Shows one ability as either an active card (cost puck, type icon, name) or a passive line,
/// refreshed from the ability on a frame timer.
/// </summary>
public class AbilitySimpleWidgetV6 : UIModuleWidget {
	[SerializeField] private GameObject activateRoot;
	[SerializeField] private GameObject apPuck;
	[SerializeField] private GameObject hpPuck;
	[SerializeField] private GameObject manaPuck;
	[SerializeField] private UILabel costValueLabel;
	[SerializeField] private UISprite meleeIcon;
	[SerializeField] private UISprite rangeIcon;
	[SerializeField] private UISprite knightIcon;
  [SerializeField] private UISprite relicIcon;
	[SerializeField] private UILabel nameLabel;
	[SerializeField] private GameObject passiveRoot;
	[SerializeField] private UILabel passiveNameLabel;
	private ClickedCallback clickedCallback;
	private Ability ability;
	private ICombatParticipant owner;
	private int abilityIndex;
	private bool isPassive;
	private bool forceRefresh;
	/// <summary>
	/// Counts LateUpdate calls; refresh happens on frames 0, 31, 62 and so on, or immediately after
	/// SetData sets forceRefresh.
	/// </summary>
	private uint frameCount;

	public delegate void ClickedCallback( Ability ability );

	/// <summary>
	/// Owner and index are captured at this point; the display always reads through the stored
	/// Ability, so later changes to it show on the next refresh.
	/// </summary>
	public void SetData( Ability ability, bool isPassive = false ) {
		this.ability = ability;
		owner = ability.Owner;
		abilityIndex = ability.Index;
		this.isPassive = isPassive;
		forceRefresh = true;
	}

	public void SetClickedCallback( ClickedCallback clickedCallback ) {
		this.clickedCallback = clickedCallback;
	}

	public override void LateUpdate() {
		if( ability == null ) {
			return;
		}
		if( forceRefresh || frameCount % 31 == 0 ) {
			if( !isPassive ) {
				activateRoot.SetActive( true );
				passiveRoot.SetActive( false );
				HandleCost();
				HandleIcon();
				HandleName();
			}
			else {
				activateRoot.SetActive( false );
				passiveRoot.SetActive( true );
				HandlePassiveName();
			}
		}
		frameCount++;
		// Cleared after the refresh check so a SetData call between frames causes exactly one
		// forced refresh.
		forceRefresh = false;
	}

	/// <summary>
	/// Priority is AP, then HP, then mana; a cost with all three at zero still shows the AP puck
	/// with "0". Example: AP 0, HP 2, mana 3 shows the HP puck labelled "2". If none of the
	/// branches match, the pucks keep their previous state.
	/// </summary>
	private void HandleCost() {
		Cost cost = ability.CalculateCost( 0 );
		if( cost.apCost.Current > 0 || ( cost.apCost.Current == 0 && cost.manaCost.Current == 0 && cost.hpCost.Current == 0 ) ) {
			apPuck.SetActive( true );
			hpPuck.SetActive( false );
			manaPuck.SetActive( false );
			costValueLabel.text = cost.apCost.Current.ToString();
		}
		else if( cost.hpCost.Current > 0 ) {
			apPuck.SetActive( false );
			hpPuck.SetActive( true );
			manaPuck.SetActive( false );
			costValueLabel.text = cost.hpCost.Current.ToString();
		}
		else if( cost.manaCost.Current > 0 ) {
			apPuck.SetActive( false );
			hpPuck.SetActive( false );
			manaPuck.SetActive( true );
			costValueLabel.text = cost.manaCost.Current.ToString();
		}
	}

	/// <summary>
	/// The owner's type wins over the ability keyword: Knight and Relic owners always get their own
	/// icon, and only other owners fall through to Melee/Ranged; any other keyword hides all four
	/// icons.
	/// </summary>
	private void HandleIcon() {
		if( owner is Knight ) {
			meleeIcon.enabled = false;
			rangeIcon.enabled = false;
      relicIcon.enabled = false;
			knightIcon.enabled = true;
		}
    else if ( owner is Relic ) {
      meleeIcon.enabled = false;
      rangeIcon.enabled = false;
      knightIcon.enabled = false;
      relicIcon.enabled = true;
    }
		else {
			switch( ability.CurrentAbilityKeyword ) {
				case AbilityKeyword.AbilityKeyword_Melee:
					rangeIcon.enabled = false;
					knightIcon.enabled = false;
          relicIcon.enabled = false;
					meleeIcon.enabled = true;
					break;
				case AbilityKeyword.AbilityKeyword_Ranged:
					meleeIcon.enabled = false;
					knightIcon.enabled = false;
          relicIcon.enabled = false;
					rangeIcon.enabled = true;
					break;
				default:
					meleeIcon.enabled = false;
					rangeIcon.enabled = false;
					knightIcon.enabled = false;
          relicIcon.enabled = false;
					break;
			}
		}
	}

	private void HandleName() {
		nameLabel.text = ability.NameLocalize.ToUpperInvariant();
	}

	private void HandlePassiveName() {
		passiveNameLabel.text = Localize.Strings.T( "PASSIVE: {0}", ability.NameLocalize.ToUpperInvariant() );
	}

	/// <summary>
	/// Does nothing until both SetClickedCallback and SetData have been called; the callback
	/// receives the currently stored ability.
	/// </summary>
	public void OnClicked() {
		if( clickedCallback != null && ability != null ) {
			clickedCallback( ability );
		}
	}
}

public class AbilityCooldownWidgetAnchorV6 : UIWidgetAnchor {
  /// <summary>
  /// Cached once a non-null widget is found; while GetWidget returns null the lookup is retried on
  /// every access. The first access requires the anchor's object to have been created.
  /// </summary>
  public AbilityCooldownWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AbilityCooldownWidgetV6>();
      }
      return cachedObject;
    }
  }

  private AbilityCooldownWidgetV6 cachedObject;
}

public class AbilitySimpleWidgetAnchorV6 : UIWidgetAnchor {
  /// <summary>
  /// Same lazy cache as the other anchor subclasses; the first successful read also sets the
  /// widget's MyAnchor to this anchor.
  /// </summary>
  public AbilitySimpleWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AbilitySimpleWidgetV6>();
      }
      return cachedObject;
    }
  }

  private AbilitySimpleWidgetV6 cachedObject;
}

public class AncientOneAbilityWidgetAnchorV6 : UIWidgetAnchor {
  public AncientOneAbilityWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AncientOneAbilityWidgetV6>();
      }
      return cachedObject;
    }
  }

  private AncientOneAbilityWidgetV6 cachedObject;
}

public class AncientOneInfoWidgetAnchorV6 : UIWidgetAnchor {
  public AncientOneInfoWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AncientOneInfoWidgetV6>();
      }
      return cachedObject;
    }
  }

  private AncientOneInfoWidgetV6 cachedObject;
}

public class AncientOnePortraitWidgetAnchorV7 : UIWidgetAnchor {
  public AncientOnePortraitWidgetV7 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AncientOnePortraitWidgetV7>();
      }
      return cachedObject;
    }
  }

  private AncientOnePortraitWidgetV7 cachedObject;
}

public class AncientOneSelectionWidgetAnchor : UIWidgetAnchor {
  public AncientOneSelectionWidget Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<AncientOneSelectionWidget>();
      }
      return cachedObject;
    }
  }

  private AncientOneSelectionWidget cachedObject;
}

public class BannerTabWidgetAnchorV7 : UIWidgetAnchor {
  public BannerTabWidgetV7 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<BannerTabWidgetV7>();
      }
      return cachedObject;
    }
  }

  private BannerTabWidgetV7 cachedObject;
}

public class CallToActionWidgetAnchor : UIWidgetAnchor {
  public CallToActionWidget Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<CallToActionWidget>();
      }
      return cachedObject;
    }
  }

  private CallToActionWidget cachedObject;
}

public class DeepDiveInfoWidgetAnchorV6 : UIWidgetAnchor {
  public DeepDiveInfoWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<DeepDiveInfoWidgetV6>();
      }
      return cachedObject;
    }
  }

  private DeepDiveInfoWidgetV6 cachedObject;
}

public class GolemAbilityWidgetAnchorV6 : UIWidgetAnchor {
  public GolemAbilityWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemAbilityWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemAbilityWidgetV6 cachedObject;
}

public class GolemAccuracyDamageWidgetAnchorV6 : UIWidgetAnchor {
  public GolemAccuracyDamageWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemAccuracyDamageWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemAccuracyDamageWidgetV6 cachedObject;
}

public class GolemDodgeArmorWidgetAnchorV6 : UIWidgetAnchor {
  public GolemDodgeArmorWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemDodgeArmorWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemDodgeArmorWidgetV6 cachedObject;
}

public class GolemHealthBarWidgetAnchorV6 : UIWidgetAnchor {
  public GolemHealthBarWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemHealthBarWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemHealthBarWidgetV6 cachedObject;
}

public class GolemInfoWidgetAnchorV6 : UIWidgetAnchor {
  public GolemInfoWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemInfoWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemInfoWidgetV6 cachedObject;
}

public class GolemMovementSimpleWidgetAnchorV6 : UIWidgetAnchor {
  public GolemMovementSimpleWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemMovementSimpleWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemMovementSimpleWidgetV6 cachedObject;
}

public class GolemMovementWidgetAnchorV6 : UIWidgetAnchor {
  public GolemMovementWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemMovementWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemMovementWidgetV6 cachedObject;
}

public class GolemSilhouetteWidgetAnchorV7 : UIWidgetAnchor {
  public GolemSilhouetteWidgetV7 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemSilhouetteWidgetV7>();
      }
      return cachedObject;
    }
  }

  private GolemSilhouetteWidgetV7 cachedObject;
}

public class GolemTargetingInfoSimpleWidgetAnchorV6 : UIWidgetAnchor {
  public GolemTargetingInfoSimpleWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemTargetingInfoSimpleWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemTargetingInfoSimpleWidgetV6 cachedObject;
}

public class GolemTargetingInfoWidgetAnchorV6 : UIWidgetAnchor {
  public GolemTargetingInfoWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<GolemTargetingInfoWidgetV6>();
      }
      return cachedObject;
    }
  }

  private GolemTargetingInfoWidgetV6 cachedObject;
}

public class KnightAbilityWidgetAnchorV6 : UIWidgetAnchor {
  public KnightAbilityWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<KnightAbilityWidgetV6>();
      }
      return cachedObject;
    }
  }

  private KnightAbilityWidgetV6 cachedObject;
}

public class KnightPortraitWidgetAnchorV6 : UIWidgetAnchor {
  public KnightPortraitWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<KnightPortraitWidgetV6>();
      }
      return cachedObject;
    }
  }

  private KnightPortraitWidgetV6 cachedObject;
}

public class KnightPortraitWidgetAnchorV7 : UIWidgetAnchor {
  public KnightPortraitWidgetV7 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<KnightPortraitWidgetV7>();
      }
      return cachedObject;
    }
  }

  private KnightPortraitWidgetV7 cachedObject;
}

public class MainMenuBluetoothOptionsWigetAnchorV6 : MonoBehaviour {
	void Start () {
	}

	void Update () {
	}
}

/// <summary>
/// Lazily cached like the other anchors; access before CreateObject has produced an object fails
/// inside GetWidget.
/// </summary>
public class PlayerInfoWidgetAnchorV6 : UIWidgetAnchor {
  public PlayerInfoWidgetV6 Widget {
    get {
      if(cachedObject == null) {
				cachedObject = this.GetWidget<PlayerInfoWidgetV6>();
      }
      return cachedObject;
    }
  }

  private PlayerInfoWidgetV6 cachedObject;
}
