/*
 * Keeps per-UI-module camera focus state and drives one shared FocusCameraV5 from whichever
 * registered module is currently on top. Each module's FocusData holds its focus points, zoom and
 * rotation overrides, and gesture locks. Edits to a module that isn't current are only stored;
 * ApplyCurrentFocusData replays the whole state when that module becomes the top-most visible one.
 * That switch happens on registration and on each UIRenderUpdateMessage. Gestures go through to
 * the camera unless the top module locks them, and the resulting zoom and rotation are saved into
 * the current army's camera settings.
 */
using System.Collections;
using System.Collections.Generic;
using GolemArcana;
using ZENVORIA.Logging;
using UnityEngine;

public class FocusCameraManagerV5
{
    /// <summary>
    /// One static logger is shared by all instances; it is used only for debug messages and
    /// warnings about bad input.
    /// </summary>
    private static ILog log = ZENVORIA.Logging.Logger.GetLogger("FocusCameraModule");
    private GameModel gameModel;

    /**********************************************************************************************/
    
    private FocusData currentFocusData;
    /// <summary>
    /// Kept in registration order. GetTopMostCameraData scans it from the end, so among modules
    /// with equal RenderDepth the later-registered one wins.
    /// </summary>
    private List<FocusData> focusData = new List<FocusData>();

    /// <summary>
    /// Lookup cache for GetCorrespondingFocusData. It can go stale after a removal, so every use
    /// checks its bounds and compares the Module before trusting it.
    /// </summary>
    private int previouslyFoundIndex = -1;

    /// <summary>
    /// A focus target that is either an actor or a fixed world position; IsAbstractActor tells
    /// which one. For actor points Position stays at its default value.
    /// </summary>
    private class FocusPoint
    {
        public FocusPoint(AbstractActor abstractActor)
        {
            Actor = abstractActor;
        }

        public FocusPoint(Vector3 position)
        {
            Position = position;
        }

        public AbstractActor Actor { get; private set; }
        public Vector3 Position { get; private set; }

        public bool IsAbstractActor { get { return Actor != null; } }

        /// <summary>
        /// If either point is an actor, the two match only when both refer to the same actor, so an
        /// actor point never matches a position point. Two position points match by
        /// PositionsSimilar rather than exact equality.
        /// </summary>
        public bool IsSame(FocusPoint other)
        {
            bool IsActor = IsAbstractActor || other.IsAbstractActor;
            bool IsSameActor = IsActor && Actor == other.Actor;
            bool IsSamePosition = !IsActor && FocusCameraV5.PositionsSimilar(Position, other.Position);
            return IsSameActor || IsSamePosition;
        }
    }

    /// <summary>
    /// All focus state for one UIModule. cameraSettings is the army settings object captured at
    /// creation, so Zoom and Rotation read its live values unless they are overridden.
    /// </summary>
    private class FocusData
    {
        public bool IsWander = false;
        public bool IsOffset = false;
        public bool IsOverhead = false;
        public bool IsFixedPan = false;
        public bool IsFixedZoom = false;
        public bool IsFixedRotation = false;
        public Army.CameraSettings cameraSettings;

        public FocusData(UIModule module, Army.CameraSettings cameraSettings)
        {
            Module = module;
            Points = new List<FocusPoint>();
            this.cameraSettings = cameraSettings;
        }

        public UIModule Module { get; set; }
        public List<FocusPoint> Points { get; private set; }
        public bool fixedRotation = false;

        /// <summary>
        /// -1 means no override. Zoom and Rotation then fall back to cameraSettings, or to the
        /// FocusCameraV5 defaults when cameraSettings is null.
        /// </summary>
        public float forcedZoom = -1f;
        public float forcedRotation = -1f;

        public float tempOffsetX = FocusCameraV5.DEFAULT_TRANS_X;
        public float tempOffsetY = FocusCameraV5.DEFAULT_TRANS_Y;

        /// <summary>
        /// Example: forcedZoom -1 and no cameraSettings gives DEFAULT_ZOOM; forcedZoom 1800 gives
        /// 1800 whatever the army settings say.
        /// </summary>
        public float Zoom
        {
            get { return (forcedZoom == -1f) ? ((cameraSettings==null)? FocusCameraV5.DEFAULT_ZOOM : cameraSettings.zoom) : forcedZoom; }
        }

        public float Rotation
        {
            get { return (forcedRotation == -1f) ? ((cameraSettings == null) ? FocusCameraV5.DEFAULT_ROTATION_Y : cameraSettings.rotationY) : forcedRotation; }
        }

        /// <summary>
        /// Duplicates are rejected. It returns true only when a point was actually added, and
        /// callers use that to decide whether to tell the camera.
        /// </summary>
        public bool AddPoint(AbstractActor abstractActor)
        {
            if (GetCorrespondingFocusPoint(abstractActor) == null) {
                Points.Add(new FocusPoint(abstractActor));
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Positions close enough for PositionsSimilar to count as equal are treated as duplicates,
        /// so a near-identical position is not added twice.
        /// </summary>
        public bool AddPoint(Vector3 position)
        {
            if (GetCorrespondingFocusPoint(position) == null) {
                Points.Add(new FocusPoint(position));
                return true;
            } else {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the actor has no point, which lets callers skip the camera update.
        /// </summary>
        public bool RemovePoint(AbstractActor abstractActor)
        {
            FocusPoint corrFocusPoint = GetCorrespondingFocusPoint(abstractActor);
            if (corrFocusPoint != null) {
                Points.Remove(corrFocusPoint);
                return true;
            }
            
            return false;
        }

        private FocusPoint GetCorrespondingFocusPoint(AbstractActor abstractActor)
        {
            for (int i = 0; i < Points.Count; i++) {
                FocusPoint point = Points[i];
                if (point.IsAbstractActor && point.Actor == abstractActor) { // we must use Actor and not Position since Position can never be null
                    return point;
                }
            }

            return null;
        }

        /// <summary>
        /// Only position points are considered here, so a position never matches an actor point
        /// even if the actor stands at that spot.
        /// </summary>
        private FocusPoint GetCorrespondingFocusPoint(Vector3 position)
        {
            for (int i = 0; i < Points.Count; i++) {
                FocusPoint point = Points[i];
                if (!point.IsAbstractActor && FocusCameraV5.PositionsSimilar(position, point.Position)) {
                    return point;
                }
            }

            return null;
        }
    }

    /**********************************************************************************************/

    public FocusCameraV5 focusCamera { get; private set; }

    /// <summary>
    /// This only stores the reference. The camera receives module state the next time
    /// ApplyCurrentFocusData sees a change of top module.
    /// </summary>
    public void SetFocusCamera(FocusCameraV5 focusCamera)
    {
        log.Debug("SET FOCUS CAMERA");
        this.focusCamera = focusCamera;
    }

    /// <summary>
    /// The game model supplies the current army's camera settings for newly created FocusData, and
    /// map extents for the full-board view. Most callers tolerate it being null.
    /// </summary>
    public void SetGameModel(GameModel gameModel)
    {
        this.gameModel = gameModel;
    }

    /**********************************************************************************************/

    public UIModule FocusedModule
    {
        get
        {
            // Null when no registered module is both top-most and visible, because
            // currentFocusData is cleared in that case.
            if (currentFocusData == null) {
                return null;
            } else {
                return currentFocusData.Module;
            }
        }
    }

    /**********************************************************************************************/

    private FocusData GetCorrespondingFocusData(UIModule module)
    {
        // Checks the cached index first, then scans linearly and updates the cache on a hit.
        // Returns null for an unregistered module.
        FocusData data = null;
        
        if (previouslyFoundIndex >= 0 && previouslyFoundIndex < focusData.Count) {
            data = focusData[previouslyFoundIndex];
            if (data.Module == module) {
                return data;
            }
        }

        for (int i = 0; i < focusData.Count; i++) {
            data = focusData[i];
            if (data.Module == module) {
                previouslyFoundIndex = i;
                return data;
            }
        }

        return null;
    }

    /// <summary>
    /// Registers a module implicitly on first use, so every public setter that calls this also
    /// registers the module.
    /// </summary>
    private FocusData GetOrCreateFocusData(UIModule module)
    {
        FocusData data = GetCorrespondingFocusData(module);

        if (data == null) {
            Army army = null;
            if (gameModel != null) {
                // The new data captures the settings of whichever army is current at this moment.
                army = gameModel.GetArmy(gameModel.CurrentArmy);
            }
            data = new FocusData(module, (army==null)?null:army.cameraSettings);
            focusData.Add(data);
        
            // Update it to ensure that the underlying camera doesn't get behind.
            this.ApplyCurrentFocusData();
        }

        return data;
    }

    /// <summary>
    /// The removed data can still be currentFocusData; the camera switches to another module only
    /// on a later ApplyCurrentFocusData, such as the next UIRenderUpdateMessage.
    /// </summary>
    public void UnregisterModule(UIModule module)
    {
        FocusData corrFocusData = GetCorrespondingFocusData(module);

        if (corrFocusData != null) {
            focusData.Remove(corrFocusData);
        } else {
            // The log line dereferences module, so a null module fails here instead of being
            // ignored.
            log.Debug("Module < " + module.gameObject.name + " > isn't registered!");
            return;
        }
    }

    /**********************************************************************************************/

    public void AddPointOfInterest(UIModule module, AbstractActor entity)
    {
        // Null actors are rejected before the module is registered, so a bad call creates no
        // FocusData.
        if (entity == null) {
            log.Warn("Trying to add null entity as focus target!");
            return;
        }

        FocusData data = this.GetOrCreateFocusData(module);
        bool change = data.AddPoint(entity);

        // Non-current modules only store the point; it reaches the camera later when
        // ApplyCurrentFocusData replays their points.
        if (change && data == currentFocusData && focusCamera != null) {
            focusCamera.AddFocusPoint(entity);
        }
    }

    /* Add multiple units at once using the method above
     */
    public void AddPointOfInterest(UIModule module, IEnumerable<AbstractActor> entities)
    {
        // Each entity goes through the single-entity overload, so nulls are skipped with a warning
        // and duplicates are ignored one by one.
        foreach (AbstractActor entity in entities) {
            this.AddPointOfInterest(module, entity);
        }
    }
    public void RemovePointOfInterest(UIModule module, AbstractActor entity)
    {
        // Unlike the actor overload of AddPointOfInterest there is no null check, and removing
        // from an unregistered module still registers it.
        FocusData data = this.GetOrCreateFocusData(module);
        bool change = data.RemovePoint(entity);

        if (change && data == currentFocusData && focusCamera != null) {
            focusCamera.RemoveFocusPoint(entity);
        }
    }

    public void AddPointOfInterest(UIModule module, Vector3 position)
    {
        FocusData data = this.GetOrCreateFocusData(module);
        bool change = data.AddPoint(position);

        if (change && data == currentFocusData && focusCamera != null) {
            focusCamera.AddFocusPoint(position);
        }
    }

    /// <summary>
    /// Replaces the module's points with the map centre and sets zoom from half the larger map
    /// extent in tiles. Example: X from 0 to 20 and Z from 0 to 10 gives Max(10, 5) = 10, so the
    /// zoom is DEFAULT_ZOOM + 2500.
    /// </summary>
    public void SetPointOfInterestToFullBoard(UIModule module)
    {
        this.ClearPointsOfInterest(module);

        if(gameModel != null) {
            if (focusCamera != null) {
                // The centre point is added only when a camera exists, but the zoom override below
                // is stored either way.
                AddPointOfInterest(module, gameModel.activeMap.GetCenter());
            }
            // The extents are passed as int to ForcedZoomTileDistance, so the halving truncates:
            // an extent of 21 gives 10.
            ForcedZoomTileDistance(module, Mathf.Max((gameModel.activeMap.mapMaxX-gameModel.activeMap.mapMinX)/2, (gameModel.activeMap.mapMaxZ-gameModel.activeMap.mapMinZ)/2));
        }
    }

    public void ClearPointsOfInterest(UIModule module)
    {
        // Uses lookup rather than creation, so clearing an unregistered module does not register
        // it.
        FocusData data = this.GetCorrespondingFocusData(module);

        if (data != null) {
            data.Points.Clear();
        }

        // If the module is unregistered and no data is current, both sides are null and the
        // camera's points are still cleared.
        if (data == currentFocusData && focusCamera != null) {
            focusCamera.ClearFocusPoints();
        }
    }

    public void SetFixedTopDownMap(UIModule module, bool value, bool isOffset)
    {
        FocusData data = this.GetOrCreateFocusData(module);

        // Nothing happens unless the module currently owns the camera; otherwise only its
        // FocusData is created.
        if (data == currentFocusData && focusCamera != null) {
            this.IsOverhead(module, value);
            this.IsOffset(module, isOffset);
            // This also sets forcedZoom from the full-board radius. The top-down branch overwrites
            // it below, and the other branch restores that value through data.Zoom.
            this.SetPointOfInterestToFullBoard(module);

            if(gameModel == null) {
                return;
            }

            if (value) {
                data.forcedZoom = 2300f;
                Map map = gameModel.activeMap;
                float vSize = 0, hSize = 0;// vSize = vertical axis, hSize = horizontal axis
                
                // The longer map side is always put in vSize. A deeper-than-wide map is rotated 90
                // degrees so its long side lies along the screen's horizontal axis.
                if(map.mapDepth>map.mapWidth) {
                    data.forcedRotation = 90f;
                    vSize = (map.mapDepth) * 100 * 1.6f;
                    hSize = (map.mapWidth) * 100 * 1.6f;
                } else {
                    hSize = (map.mapDepth) * 100 * 1.6f;
                    vSize = (map.mapWidth) * 100 * 1.6f;

                    data.forcedRotation = 0f;
                }

                // Unity's Camera.fieldOfView is the vertical angle in degrees, so half of it is
                // the vertical half-angle.
                float YHalfAngle = focusCamera.thisCamera.fieldOfView * .5f;
                float aspect = focusCamera.thisCamera.aspect;
                // Horizontal half angle is derived from the vertical half angle via
                // atan(tan * aspect). With a 60 degree field of view and 16:9 aspect this
                // gives about 45.7 degrees.
                float XHalfAngle = Mathf.Atan(Mathf.Tan(YHalfAngle * Mathf.Deg2Rad) * aspect) * Mathf.Rad2Deg;

                // Distance needed to fit half of a side within a half-angle is
                // (size/2)/tan(halfAngle). Example: vSize 3200 with a 45.7 degree half-angle gives
                // about 1561; hSize 1600 with 30 degrees gives about 1386.
                float XleftSideTempZoom = (vSize * .5f) / Mathf.Tan(XHalfAngle * Mathf.PI/180); // works on the X axis
                float YleftSideTempZoom = (hSize * .5f) / Mathf.Tan(YHalfAngle * Mathf.PI/180); // works on the Y axis

                // The larger distance is kept so that both axes fit; in the example that is 1561.
                if(XleftSideTempZoom > YleftSideTempZoom) {
                    data.forcedZoom = XleftSideTempZoom;
                } else {
                    data.forcedZoom = YleftSideTempZoom;
                }

                // The final zoom is the larger of the two axis fits chosen above, floored at 1500.
                data.forcedZoom = Mathf.Max(data.forcedZoom, 1500);

                data.tempOffsetX = .045f;
                data.tempOffsetY = 0f;

                // Locks zoom: HandleGestureMessage drops pinch gestures while the top module has
                // this flag set.
                data.IsFixedZoom = true;

                focusCamera.SetRotation(data.Rotation);
                // The fitted zoom is passed for all three arguments, while the other call sites
                // pass -1 for the last two.
                focusCamera.SetZoomLevel(data.Zoom, data.forcedZoom, data.forcedZoom);
                focusCamera.projTransX = data.tempOffsetX;
                focusCamera.projTransY = data.tempOffsetY;
            } else {
                // Releases the fixed zoom. The zoom returns to data.Zoom, which is the full-board
                // value stored above, and the projection offsets go back to the defaults.
                focusCamera.FixedRotation(false);
                data.IsFixedZoom = false;
                focusCamera.SetZoomLevel(data.Zoom, -1f, -1f);
                focusCamera.projTransX = FocusCameraV5.DEFAULT_TRANS_X;
                focusCamera.projTransY = FocusCameraV5.DEFAULT_TRANS_Y;
            }
        }
    }

    /**********************************************************************************************/

    public void IsOffset(UIModule module, bool value)
    {
        // Stored on the module so it can be replayed later, and pushed to the camera at once only
        // if the module is current.
        FocusData data = this.GetOrCreateFocusData(module);
        data.IsOffset = value;

        if (data == currentFocusData && focusCamera != null) {
            focusCamera.IsOffset(value);
        }
    }

    public void IsOverhead(UIModule module, bool value)
    {
        FocusData data = this.GetOrCreateFocusData(module);
        data.IsOverhead = value;

        if (data == currentFocusData && focusCamera != null) {
            focusCamera.IsOverhead(value);
        }
    }

    /// <summary>
    /// Passing -1, the default, clears the override. The camera is then sent the fallback from
    /// data.Zoom instead of -1.
    /// </summary>
    public void ForcedZoom(UIModule module, float value = -1)
    {
        FocusData data = this.GetOrCreateFocusData(module);
        data.forcedZoom = value;

        if (data == currentFocusData && focusCamera != null) {
            if (value == -1f) {
                value = data.Zoom;
            }
            focusCamera.SetZoomLevel(value, -1f, -1f);
        }
    }

    /**********************************************************************************************/
    
    public void SetWander(UIModule module)
    {
        // Only marks the module as allowed to wander; Wander performs the moves. Nothing in this
        // class sets IsWander back to false.
        FocusData data = this.GetOrCreateFocusData(module);
        data.IsWander = true;
    }

    /// <summary>
    /// Picks one of four coroutines with equal chance, since Random.Range(int, int) excludes its
    /// upper bound. Returns null when the top module isn't wandering, isn't current, or there is no
    /// camera, so callers must check for null before starting it.
    /// </summary>
    public IEnumerator Wander()
    {
        FocusData data = GetTopMostCameraData();

        if (data != null && data.IsWander && data == currentFocusData && focusCamera != null) {
            int option = UnityEngine.Random.Range(0, 4);

            switch (option) {
                case 0:
                    return WanderToArmy(data.Module);
                case 1:
                    return WanderToGolem(data.Module);
                case 2:
                    return WanderToRegion(data.Module);
                case 3:
                    return WanderToMap(data.Module);
            }
        }

        return null;
    }

    private IEnumerator WanderToArmy(UIModule module)
    {
        Army army = null;

        // Keeps drawing random armies until it gets one that is neither the world army nor the
        // local participant's army.
        while (army == null) {
            army = this.gameModel.GetArmyByIndex(UnityEngine.Random.Range(0, this.gameModel.Armies.Count));
            if (army == this.gameModel.WorldArmy || army==this.gameModel.participant.Army) {
                army = null;
            }
        }

        this.ClearPointsOfInterest(module);

        // Armies with undeployed units are framed by the whole board. Otherwise zoom is fitted to
        // the grid bounding box of the living golems.
        if (army.HasUndeployedUnits()) {
            this.SetPointOfInterestToFullBoard(module);
        } else {
            int minX = int.MaxValue;
            int minY = int.MaxValue;
            int maxX = int.MinValue;
            int maxY = int.MinValue;

            // Each living golem becomes a focus point and widens the bounding box. Example: x from
            // 3 to 9 and y from 2 to 6 gives Max(3, 2) = 3, so the zoom is DEFAULT_ZOOM + 750.
            army.ForEachGolem((Golem g) => {
                if (g.Alive) {
                    this.AddPointOfInterest(module, g);

                    GridPoint point = g.CurrentLocation.worldGridPos;
                    if (point.x < minX) minX = point.x;
                    if (point.x > maxX) maxX = point.x;
                    if (point.y < minY) minY = point.y;
                    if (point.y > maxY) maxY = point.y;
             }
                }
            );

            ForcedZoomTileDistance(module, Mathf.Max((maxX - minX) / 2, (maxY - minY) / 2));
        }

        // A random rotation from 0 to 360 degrees is applied after the focus is set.
        this.focusCamera.SetRotation(360 * UnityEngine.Random.value);

        // The coroutine finishes only once the camera has stopped moving, so the caller can chain
        // the next wander after it.
        while (this.focusCamera.IsMoving) {
            yield return null;
        }
    }

    private IEnumerator WanderToGolem(UIModule module)
    {
        Army army = null;

        // Checks up front that at least one eligible active army exists, so the random draw loop
        // below has something to find.
        bool anyActiveArmy = false;
        for (int i = 0; i < this.gameModel.Armies.Count; i++) {
            Army candidate = this.gameModel.GetArmyByIndex(i);
            if (candidate != null && candidate != this.gameModel.WorldArmy && candidate != this.gameModel.participant.Army && candidate.BattleState == Army.ArmyBattleState.ArmyBattleState_Active) {
                anyActiveArmy = true;
                break;
            }
        }
        if (!anyActiveArmy) {
            yield break;
        }

        while (army == null) {
            army = this.gameModel.GetArmyByIndex(UnityEngine.Random.Range(0, this.gameModel.Armies.Count));
            if (army == null || army == this.gameModel.WorldArmy || army == this.gameModel.participant.Army || army.BattleState != Army.ArmyBattleState.ArmyBattleState_Active) {
                army = null;
            }
        }

        Golem golem = null;

        // Each deployed golem has a 29 in 100 chance, since Range(0, 100) > 70 allows 71 to 99,
        // and the first hit is kept. If none is picked, golem stays null and AddPointOfInterest
        // only logs a warning, leaving the focus cleared.
        army.ForEachGolem((Golem g) => {
            if (golem == null && g.MyDeploymentState == DeploymentState.DeploymentState_Deployed && UnityEngine.Random.Range(0, 100) > 70) {
                golem = g;
            }
        });

        this.ClearPointsOfInterest(module);
        this.AddPointOfInterest(module, golem);

        // A radius of 0 gives DEFAULT_ZOOM, for a close view of a single target.
        ForcedZoomTileDistance(module, 0);

        this.focusCamera.SetRotation(360 * UnityEngine.Random.value);

        while (this.focusCamera.IsMoving) {
            yield return null;
        }
    }

    private IEnumerator WanderToRegion(UIModule module)
    {
        Map map = this.gameModel.activeMap;
        
        Region region = null;

        // Draws random cells from the 2D region grid until GetRegion returns something other than
        // map.invalidRegion.
        while (region == null) {
            int w = UnityEngine.Random.Range(0, map.MapRegions.GetLength(0));
            int h = UnityEngine.Random.Range(0, map.MapRegions.GetLength(1));
            region = map.GetRegion(w, h, false);
            if (region == map.invalidRegion) {
                region = null;
            }
        }

        this.ClearPointsOfInterest(module);
        this.AddPointOfInterest(module, region);

        ForcedZoomTileDistance(module, 0);

        this.focusCamera.SetRotation(360 * UnityEngine.Random.value);

        while (this.focusCamera.IsMoving) {
            yield return null;
        }
    }

    private IEnumerator WanderToMap(UIModule module)
    {
        this.ClearPointsOfInterest(module);
        this.SetPointOfInterestToFullBoard(module);

        this.focusCamera.SetRotation(360 * UnityEngine.Random.value);

        while (this.focusCamera.IsMoving) {
            yield return null;
        }
    }

    /**********************************************************************************************/

    public void HandleGestureMessage(UIGestureMessage message)
    {
        // The top-most module's locks drop matching gestures completely. Otherwise the gesture
        // goes to the camera and its new state is saved.
        FocusData module = GetTopMostCameraData();

        if (module != null) {
            if (module.IsFixedZoom && message.IsPinch) return;
            else if (module.IsFixedRotation && message.IsRotation) return;
            else if (module.IsFixedPan && message.IsDrag) return;
        }

        if (focusCamera != null) {
            focusCamera.HandleGestureMessage(message);
            UpdateCurrentFocusData();
        }
    }

    /// <summary>
    /// Clears the top module's overrides so that its Zoom and Rotation fall back to the army
    /// settings, then writes the camera's actual values into the current army's settings.
    /// </summary>
    private void UpdateCurrentFocusData()
    {
        float zoom = focusCamera.GetZoomLevel();
        float rotation = focusCamera.GetRotation();

        FocusData module = GetTopMostCameraData();
        if (module != null) {
            module.forcedZoom = -1f;
            module.forcedRotation = -1f;
        }

        if(gameModel != null) {
            Army army = gameModel.GetArmy(gameModel.CurrentArmy);
            if (army != null) {
                army.cameraSettings.zoom = zoom;
                army.cameraSettings.rotationY = rotation;
            }
        }
    }

    /// <summary>
    /// Does nothing unless the top-most visible module has changed. On a change it replays that
    /// module's full state into the camera, or deactivates the camera's GameObject when no module
    /// qualifies.
    /// </summary>
    private void ApplyCurrentFocusData()
    {
        FocusData willBeImplicitActiveData = GetTopMostCameraData();
        
        if (willBeImplicitActiveData != currentFocusData) {
            currentFocusData = willBeImplicitActiveData;

            if (focusCamera != null) {
                // Points from the previous module are cleared first so that only the new module's
                // points remain.
                focusCamera.ClearFocusPoints();

                if (willBeImplicitActiveData != null) {
                    focusCamera.gameObject.SetActive(true);
                    focusCamera.IsOffset(willBeImplicitActiveData.IsOffset);
                    focusCamera.IsOverhead(willBeImplicitActiveData.IsOverhead);
                    focusCamera.SetZoomLevel(willBeImplicitActiveData.Zoom, -1f, -1f);
                    focusCamera.SetRotation(willBeImplicitActiveData.Rotation);

                    List<FocusPoint> points = willBeImplicitActiveData.Points;

                    for (int i = 0; i < points.Count; i++)
                    {
                        FocusPoint point = points[i];
                        if (point.IsAbstractActor) {
                            focusCamera.AddFocusPoint(point.Actor);
                        } else {
                            focusCamera.AddFocusPoint(point.Position);
                        }
                    }
                } else {
                    focusCamera.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Picks the module with the highest RenderDepth. If that module is hidden the result is null,
    /// even when a lower module is visible.
    /// </summary>
    private FocusData GetTopMostCameraData()
    {
        int topMostCameraIndex = -1;
        UIModule topMostCameraModule = null;
        
        for (int i = focusData.Count - 1; i >= 0; i--)
        {
            UIModule module = focusData[i].Module;
            if (topMostCameraModule == null || module.RenderDepth > topMostCameraModule.RenderDepth) {
                topMostCameraIndex = i;
                topMostCameraModule = module;
            }
        }
        
        if (topMostCameraModule != null && topMostCameraModule.Visible) {
            return focusData[topMostCameraIndex];
        } else {
            return null;
        }
    }

    /// <summary>
    /// Converts a tile radius to zoom at 250 per tile above DEFAULT_ZOOM; for example, 4 tiles
    /// gives DEFAULT_ZOOM + 1000.
    /// </summary>
    public void ForcedZoomTileDistance(UIModule module, int tileRad)
    {
        ForcedZoom(module, FocusCameraV5.DEFAULT_ZOOM + (float) tileRad * 250f);
    }

    /// <summary>
    /// Render updates are the only message that re-evaluates which module owns the camera, so depth
    /// and visibility changes take effect here.
    /// </summary>
    public void HandleMessage(UIMessage coreMessage)
    {
        if (coreMessage is UIRenderUpdateMessage) {
            ApplyCurrentFocusData();
        }
    }

    /**********************************************************************************************/
}
