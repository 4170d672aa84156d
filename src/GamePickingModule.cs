/*
 * Turns screen taps into selections of flags, golems and regions in the 3D scene. HandleMessage
 * takes gesture messages, consumes those that hit a UI collider, and for taps the active scenario
 * allows, runs PickingUpdate once per pickable type against its physics layer. The results are
 * ranked flag, then golem, then region, and the winner becomes an object-select message sent under
 * the fake pen device name. Update notes whether an immediate-mode GUI control held hot control at
 * the last left press, which blocks picking. Awake must fill pickingInfos and Initialize must
 * supply the camera before any tap arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using GolemArcana;

public class GamePickingModule : UIModule
{
    const int LEFT_MOUSE_BUTTON = 0;

    FocusCameraV5 focusCamera;
    Camera mainCamera;

    /// <summary>
    /// Set by Update at each left-button press when a GUI control is hot; while true, PickingUpdate
    /// skips its first raycast and HandleMessage sets ignorePicking.
    /// </summary>
    bool hotControl;
    /// <summary>
    /// Reset at the start of every HandleMessage call so suppression from one tap does not carry to
    /// the next.
    /// </summary>
    bool ignorePicking;

    /// <summary>
    /// Per-type picking state: picking is cleared at the end of every PickingUpdate, while
    /// pickedObject keeps its last value between calls.
    /// </summary>
    private class PickingInfo
    {
        public bool picking;
        public object pickedObject;
    }

    private GameModel gameModel;
    /// <summary>
    /// PickingUpdate indexes this directly, so only types registered in Awake can be picked; any
    /// other type throws KeyNotFoundException.
    /// </summary>
    private Dictionary<System.Type, PickingInfo> pickingInfos = new Dictionary<System.Type, PickingInfo>();

    public GamePickingModule() { }

    public static GamePickingModule CreateMe()
    {
        return UIModule.GetModuleByType<GamePickingModule>(null);
    }

    void Awake()
    {
        this.isFullscreen = false;
        
        pickingInfos.Add(typeof(GolemFlag3D), new PickingInfo());
        pickingInfos.Add(typeof(RegionRepresentation), new PickingInfo());
        pickingInfos.Add(typeof(GolemRepresentation), new PickingInfo());
    }

    void OnDestroy()
    {
        log.Debug("GamePickingModule destroyed");
    }

    /// <summary>
    /// Must run before the first tap, since CheckPicking raycasts through mainCamera; gameModel is
    /// captured once here.
    /// </summary>
    public void Initialize(FocusCameraV5 focus)
    {
        focusCamera = focus;
        if (focusCamera != null)
        {
            mainCamera = focusCamera.thisCamera;
        }

        gameModel = GameModelAccessors.Model;
    }

    public override void HandleMessage( UIMessage coreMessage )
    {
        ignorePicking = false;

        UIGestureMessage gestureMessage = coreMessage as UIGestureMessage;
        if ( gestureMessage != null )
        {
            // A collider on the last UI camera hit means the touch landed on an interface element,
            // so the world is not picked.
            if ( UICamera.lastHit.collider != null )
            {
                coreMessage.Consumed = true;
                return;
            }

            if ( gestureMessage.IsTap )
            {
                // When this is false the tap is still consumed below, so nothing further handles
                // it.
                bool takeTaps = gameModel != null && gameModel.activeScenario != null && gameModel.activeScenario.AllowScreenTaps;

                if (takeTaps)
                {
                    if (hotControl)
                    {
                        // All three PickingUpdate calls still run, but each returns null because
                        // its confirming raycast requires ignorePicking to be false.
                        ignorePicking = true;
                    }

                    // All picks run before ranking; flags and golems share the Golem layer.
                    object foundNewFlag = PickingUpdate<GolemFlag3D>(LayerHelper.Golem);
                    object foundNewGolem = PickingUpdate<GolemRepresentation>( LayerHelper.Golem );
                    object foundNewRegion = PickingUpdate<RegionRepresentation>( LayerHelper.TouchInput );

                    // Ranking: a tap hitting both a flag and a region selects only the flag; a
                    // golem is chosen only when no flag was found.
                    if ( !ignorePicking )
                    {
                        GolemFlag3D flag = foundNewFlag as GolemFlag3D;
                        if (flag != null)
                        {
                            if (flag.IsConstruct)
                            {
                                // Send an OID message that is generated from *this* pen rather than on the player's client
                                gameModel.SendObjectSelectMessage(flag.GetConstruct(), FakePen.FAKE_PEN_DEVICE_NAME, null);
                            }
                            else if (gameModel.activeScenario.AllowScreenTaps)
                            {
                                // -1 marks a flag with no disambiguation code, so no code is
                                // forced.
                                int flagOID = flag.DisambiguationOID;
                                if (flagOID != -1)
                                {
                                    OIDManager.ForceOIDCode(FakePen.FAKE_PEN_DEVICE_NAME, flagOID);
                                }
                            }
                        }
                        else 
                        {
                            GolemRepresentation golemRep = foundNewGolem as GolemRepresentation;
                            if ( golemRep != null )
                            {
                                //this gets golem.  golemRep gets golemRepresentation
                                Golem g = golemRep.parentActor as Golem;
                                // The select message goes out first, then the golem-selected
                                // broadcast.
                                gameModel.SendObjectSelectMessage( g, FakePen.FAKE_PEN_DEVICE_NAME, null );
                                gameModel.BroadcastGolemSelected( g );
                            } 
                            else
                            {
                                RegionRepresentation regionRep = foundNewRegion as RegionRepresentation;
                                if ( regionRep != null )
                                {
                                    //this gets region.  regionRep gets regionRepresentation
                                    Region r = regionRep.parentActor as Region;
                                    gameModel.SendObjectSelectMessage( r, FakePen.FAKE_PEN_DEVICE_NAME, null );
                                    gameModel.BroadcastRegionSelected( r );
                                }
                            }
                        }
                        
                    }
                }
                coreMessage.Consumed = true;
            }
        }
    }

    void Update()
    {
        // hotControl is recalculated only on a left-button press, so its value holds for every
        // gesture until the next press.
        if (UIGestures.GetLMBDown())
        {
            hotControl = false;
            
            if(GUIUtility.hotControl != 0)
            {
                hotControl = true;
            }
        }
    }

    /// <summary>
    /// Two raycasts: the first records the T component on the hit collider's object or its parent;
    /// the second checks the same component is still under the pointer and returns it, otherwise
    /// null.
    /// </summary>
    object PickingUpdate<T>( int layer ) where T : Component
    {
        object pickedObj = null;
        PickingInfo pickingInfo = pickingInfos[typeof(T)];    // presumes type will be one of GolemFlag3D, RegionRepresentation, GolemRepresentation

        //has the picking state changed?
        if (!hotControl)
        {
            RaycastHit hit;
            if (CheckPicking( out hit, layer ) && hit.collider != null)
            {
                GameObject goRay = hit.collider.gameObject;                // ray'ed go
                // transform.gameObject is the collider's own object; it is replaced by the parent
                // object when there is one.
                GameObject parentGo = hit.collider.transform.gameObject;   // parent go
                if (hit.collider.transform.parent != null)
                {
                    parentGo = hit.collider.transform.parent.gameObject;   // grandparent go
                }

                pickingInfo.picking = true;                
                pickingInfo.pickedObject = goRay.GetComponent<T>();
                if(pickingInfo.pickedObject == null)
                {
                    pickingInfo.pickedObject = parentGo.GetComponent<T>();
                }
            }
        }

        RaycastHit hitChild;
        // Entered only if the first phase recorded a component in this same call, because picking
        // is cleared before returning.
        if (pickingInfo.picking &&                  // may have flipped to true just above....
            pickingInfo.pickedObject != null && 
            !ignorePicking &&
            CheckPicking(out hitChild, layer) && 
            hitChild.collider != null)
        {
            GameObject goRay = hitChild.collider.gameObject;                    // ray'ed go
            GameObject parentGolemRepresentation = hitChild.collider.transform.gameObject;   // parent go
            if (hitChild.collider.transform.parent != null)
            {
                parentGolemRepresentation = hitChild.collider.transform.parent.gameObject;   // grandparent go
            }

            object isSame = goRay.GetComponent<T>();
            if(isSame == null)
            {
                isSame = parentGolemRepresentation.GetComponent<T>();
            }

            // Reference comparison between the two lookups; a match confirms the component under
            // the pointer.
            if(isSame == pickingInfo.pickedObject)     // still hitting same gameobject, quite possibly
            {
                pickedObj = isSame;
            }
        }

        // Cleared so the next call must find a hit again before confirming anything.
        pickingInfo.picking = false;
        return pickedObj;
    }

    
    bool CheckPicking( out RaycastHit hit, int layer )
    {
        // Uses the mouse position rather than any position carried by the gesture; the ray reaches
        // the far clip plane.
        Ray ray = mainCamera.ScreenPointToRay( Input.mousePosition );
        // Turns a layer index into a one-bit mask, e.g. layer 8 gives 256, so only that layer is
        // hit.
        int layerMask = (1 << layer);

        if( Physics.Raycast( ray, out hit, mainCamera.farClipPlane, layerMask ) )
        {
            return true;
        }

        return false;
    }


    /// <summary>
    /// Blocks selection during the handshake, broadcasts the golem or region choice, then forwards
    /// the message; a missing root or model returns without forwarding.
    /// </summary>
    private void ObjectPicked( ObjectSelectMessage message )
    {
        GameRoot gameRoot = manager.Root as GameRoot;

        if ( gameRoot != null )
        {
            GameModel model = gameRoot.GetGameModel();
            if ( model != null )
            {
                if ( model.WaitingForHandshake() )
                {
                    log.Debug("Selection not allowed during handshake");
                    return;
                }

                if ( message.IsGolem )
                {
                    model.BroadcastGolemSelected( message.Golem );
                }
                else if ( message.IsRegion )
                {
                    model.BroadcastRegionSelected ( message.Region );
                }
            }
            else
            {
                log.Debug( "GamePickingModule Couldn't find GameModel" );
                return;
            }
        }
        else
        {
            log.Debug( "GamePickingModule Couldn't find GameRoot" );
            return;
        }

        // Reached only with a root and model present and no pending handshake, and also when the
        // message is neither golem nor region.
        manager.DeployMessage( message );
    }


}
