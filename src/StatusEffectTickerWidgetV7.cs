/// <summary>
/// Builds a scrolling list of item widgets that describe the effects on one combat participant, and
/// each frame either moves that list or manages a manual scroll bar. Callers first gather data with
/// AddCurrentEffectsForParticipant or AddEffectsFromAbility, which fill the effect and
/// prefix/suffix lists and store the target. RefreshTicker then destroys the old items, creates one
/// item per supported entry plus any region entries and spacers, and measures the total scroll
/// length into tickerSize. LateUpdate either scrolls by tickerSpeed and rewinds once the clip
/// offset passes tickerSize, or, with auto-scroll off, shows or hides the scroll bar based on the
/// item count. ClearData empties both the gathered lists and the spawned items.
/// </summary>
public class StatusEffectTickerWidgetV7 : UIModuleWidget {
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject representation;
    [UnityEngine.SerializeField]
    private UIWidget rootWidget;
    [UnityEngine.SerializeField]
    private UIPanel tickerPanel;
    [UnityEngine.SerializeField]
    private UIScrollView tickerScrollView;
    [UnityEngine.SerializeField]
    private UITable tickerTable;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject tickerItemPrefab;
    [UnityEngine.SerializeField]
    private UnityEngine.GameObject scrollBarRoot;
    [UnityEngine.SerializeField]
    private UIScrollBar scrollBar;
    [UnityEngine.SerializeField]
    private UIWidget scrollBarWidget;
    [UnityEngine.SerializeField]
    private UISprite scrollBarForeground;
    [UnityEngine.SerializeField]
    private UISprite scrollBarBackground;
    [UnityEngine.SerializeField]
    private int defaultWidth = 150;
    [UnityEngine.SerializeField]
    private int defaultHeight = 150;
    /// <summary>
    /// Passed to every effect and prefix/suffix item's SetData when items are built.
    /// </summary>
    public bool showOriginInfo;
    /// <summary>
    /// Read by SetDimensions and SetScrollbar to choose the scroll axis, the table column count and
    /// where the scroll bar sits.
    /// </summary>
    public bool isVertical;
    /// <summary>
    /// Multiplies Time.smoothDeltaTime in LateUpdate to give the scroll step per frame; zero turns
    /// scrolling off in ShouldTickerItemsScroll, and RefreshTicker may force it to zero.
    /// </summary>
    public float tickerSpeed = 150f;
    /// <summary>
    /// Total scroll length computed in RefreshTicker; once the clip offset's magnitude exceeds it,
    /// LateUpdate rewinds the view to the start.
    /// </summary>
    private float tickerSize = 1f;
    private bool autoScroll;
    private System.Collections.Generic.List<GolemArcana.StatusEffect> statusEffects = new System.Collections.Generic.List<GolemArcana.StatusEffect>();
    private System.Collections.Generic.List<AbstractActor.PrefixSuffixAction> prefSufActions = new System.Collections.Generic.List<AbstractActor.PrefixSuffixAction>();
    /// <summary>
    /// Spawned description items; they are destroyed and rebuilt on every RefreshTicker.
    /// </summary>
    private System.Collections.Generic.List<StatusEffectDescriptionWidgetV7> tickerItems = new System.Collections.Generic.List<StatusEffectDescriptionWidgetV7>();
    /// <summary>
    /// Spacer items kept apart from real items so they don't count toward ShouldTickerItemsScroll.
    /// </summary>
    private System.Collections.Generic.List<StatusEffectDescriptionWidgetV7> bufferItems = new System.Collections.Generic.List<StatusEffectDescriptionWidgetV7>();
    /// <summary>
    /// Reset to zero whenever the items are cleared.
    /// </summary>
    private float tickerDelta;
    /// <summary>
    /// Set by both data-gathering methods; RefreshTicker and the conditional checks read it later.
    /// </summary>
    private GolemArcana.ICombatParticipant target;

    public StatusEffectTickerWidgetV7() {
    }
    
    /// <summary>
    /// The setter reapplies the scroll bar, so it is shown exactly when auto-scroll is off.
    /// </summary>
    public bool AutoScroll {
        get {
            return this.autoScroll;
        }
        set {
            this.autoScroll = value;
            this.SetScrollbar(!this.autoScroll);
        }
    }

    /// <summary>
    /// Counts spawned widgets, spacers included.
    /// </summary>
    private int TotalItemCount {
        get {
            return this.tickerItems.Count + this.bufferItems.Count;
        }
    }

    /// <summary>
    /// Counts gathered data rather than spawned widgets, so it also includes entries that
    /// SupportsTickerDescription later rejects. The region term is zero unless the target is a
    /// Region, because the cast yields null and GetRegionItemCount returns 0 for null.
    /// </summary>
    private int TotalEffectsCount {
        get {
            return this.statusEffects.Count + this.prefSufActions.Count + this.GetRegionItemCount(this.target as Region);
        }
    }

    /// <summary>
    /// Passing -1 for both sizes restores the default width and height each time the widget is
    /// enabled.
    /// </summary>
    private void OnEnable() {
        this.SetDimensions(-1, -1);
    }

    /// <summary>
    /// Spacers are ignored here. More than one real item always scrolls. A single item scrolls only
    /// if 1.5 times its width exceeds the root width: with a root width of 150, an item 120 wide
    /// gives 180 and scrolls, while one 90 wide gives 135 and does not.
    /// </summary>
    private bool ShouldTickerItemsScroll {
        get {
            if (this.tickerSpeed == 0.0) {
                return false;
            }
            if (this.tickerItems.Count > 1) {
                return true;
            }
            bool shouldScroll = false;
            if (this.tickerItems.Count > 0) {
                StatusEffectDescriptionWidgetV7 descriptionWidgetV7 = this.tickerItems[0];
                shouldScroll = (double) ((float) descriptionWidgetV7.Width * 1.5f) > (double) this.rootWidget.width;
            }
            return shouldScroll;
        }
    }

    /// <summary>
    /// Sizes the bar to the root widget and assigns it to just the scroll view axis that matches
    /// isVertical. With a 150 by 150 root, the vertical bar sits at x = 134 along the right edge
    /// with a 16 by 130 foreground. The horizontal bar sits at y = -122 along the bottom with a 130
    /// by 16 foreground.
    /// </summary>
    private void SetScrollbar(bool show) {
        if (show) {
            this.scrollBarRoot.SetActive(true);
            this.scrollBarWidget.SetDimensions(this.rootWidget.width, this.rootWidget.height);
            if (this.isVertical) {
                this.scrollBar.fillDirection = UIProgressBar.FillDirection.TopToBottom;
                this.scrollBarForeground.SetDimensions(16, this.rootWidget.height - 20);
                this.scrollBarForeground.SetDirty();
                this.scrollBarBackground.SetDimensions(28, this.rootWidget.height);
                this.scrollBarBackground.SetDirty();
                this.scrollBarRoot.transform.localPosition = new UnityEngine.Vector3((float) (this.rootWidget.width - 16), 0.0f);
                this.tickerScrollView.horizontalScrollBar = null;
                this.tickerScrollView.verticalScrollBar = this.scrollBar;
            }
            else {
                this.scrollBar.fillDirection = UIProgressBar.FillDirection.LeftToRight;
                this.scrollBarForeground.SetDimensions(this.rootWidget.width - 20, 16);
                this.scrollBarForeground.SetDirty();
                this.scrollBarBackground.SetDimensions(this.rootWidget.width, 28);
                this.scrollBarBackground.SetDirty();
                this.scrollBarRoot.transform.localPosition = new UnityEngine.Vector3(0.0f, (float) (this.rootWidget.height - 28) * -1f);
                this.tickerScrollView.horizontalScrollBar = this.scrollBar;
                this.tickerScrollView.verticalScrollBar = null;
            }
        }
        else {
            // Hiding also detaches the bar from both scroll view axes, so the view stops driving
            // it.
            this.scrollBarRoot.SetActive(false);
            this.tickerScrollView.horizontalScrollBar = null;
            this.tickerScrollView.verticalScrollBar = null;
        }
    }

    /// <summary>
    /// activeInHierarchy is also false when any parent is inactive, not only when the bar root
    /// itself is.
    /// </summary>
    private bool ScrollBarVisible {
        get {
            return this.scrollBarRoot.activeInHierarchy;
        }
    }

    /// <summary>
    /// Treats an effect as a duplicate when a tracked effect has the same Source and the same
    /// ShortDescription, both compared with ==. Both gathering methods use this check to keep each
    /// pair at most once.
    /// </summary>
    private bool TrackingStatusEffect(GolemArcana.StatusEffect se) {
        System.Collections.Generic.List<GolemArcana.StatusEffect> list = this.statusEffects.FindAll(x => {
            if (x.Source == se.Source) {
                return true;
            }
            else {
                return false;
            }
        });
        if (list == null || list.Count == 0) {
            return false;
        }
        GolemArcana.StatusEffect statusEffect = list.Find(x => {
            if (x.ShortDescription == se.ShortDescription) {
                return true;
            }
            else {
                return false;
            }
        });
        return statusEffect != null;
    }

    /// <summary>
    /// Modifications go to the overload below. Other effects are checked against their conditional
    /// description when they have one, and are otherwise always shown.
    /// </summary>
    private bool StatusEffectAppliesToCurrentTarget(GolemArcana.StatusEffect se) {
        GolemArcana.Modification mod = se as GolemArcana.Modification;
        if (mod != null) {
            return this.StatusEffectAppliesToCurrentTarget(mod);
        }
        else if (se.conditionalDescription != null) {
            return this.EvaluateConditionalDescription(se.conditionalDescription, se);
        }
        else {
            return true;
        }
    }

    /// <summary>
    /// A modification without a conditional description is tested with its own Evaluate against the
    /// stored target.
    /// </summary>
    private bool StatusEffectAppliesToCurrentTarget(GolemArcana.Modification mod) {
        if (mod.conditionalDescription != null) {
            return this.EvaluateConditionalDescription(mod.conditionalDescription, mod);
        }
        else {
            return mod.Evaluate(this.target);
        }
    }

    /// <summary>
    /// Returns false when no target is stored. Otherwise it points a targeting info at the target
    /// and pushes it as both the preview and the active info, then runs the description at once.
    /// The removal calls in reverse order come after the result is read, so the pushed info does
    /// not stay on the model. The check passes only when the outcome converts to true and the
    /// description reports that its conditionals passed.
    /// </summary>
    private bool EvaluateConditionalDescription(ActionEngine.ConditionalDescription description, GolemArcana.StatusEffect source) {
        if (this.target == null) {
            return false;
        }
        GameModel activeModel = this.target.ActiveModel;
        GolemArcana.TargetingInfo info = new GolemArcana.TargetingInfo(activeModel, source.Source, 0);
        info.TriggeringStatusEffect = source.StatusEffectSource;
        info.ActiveStatusEffect = source;
        info.SetTarget(GolemArcana.ICombatParticipantHelperMethods.TargetableParticipant(this.target), true);
        activeModel.PushTargetingInfoPreview(info);
        activeModel.PushTargetingInfo(info);
        bool passed = false;
        ActionEngine.ActionInvocation actionInvocation = new ActionEngine.ActionInvocation(activeModel.Environment, description);
        actionInvocation.RunImmediate();
        passed = GolemArcana.Outcome.ToBool(actionInvocation.Result) && description.PassedConditionals;
        activeModel.RemoveTargetingInfo(info);
        activeModel.RemoveTargetingInfoPreview(info);
        return passed;
    }

    /// <summary>
    /// Stores the new defaults and applies them at once, because -1 makes SetDimensions fall back
    /// to them.
    /// </summary>
    public void SetDefaultDimensions(int width, int height) {
        this.defaultWidth = width;
        this.defaultHeight = height;
        this.SetDimensions(-1, -1);
    }

    /// <summary>
    /// A width or height of zero or less means the stored default. Vertical mode uses one table
    /// column so items stack; horizontal mode uses 0 columns, which NGUI's UITable treats as no
    /// column limit, so items stay in one row.
    /// </summary>
    public void SetDimensions(int width, int height) {
        if (width > 0) {
            this.rootWidget.width = width;
        }
        else {
            this.rootWidget.width = this.defaultWidth;
        }
        if (height > 0) {
            this.rootWidget.height = height;
        }
        else {
            this.rootWidget.height = this.defaultHeight;
        }
        this.tickerScrollView.movement = this.isVertical ? UIScrollView.Movement.Vertical : UIScrollView.Movement.Horizontal;
        this.tickerTable.columns = this.isVertical ? 1 : 0;
        // Moves the table origin to the root's top-left corner, using integer division: a 150 by
        // 150 root gives (-75, 75).
        this.tickerTable.transform.localPosition = new UnityEngine.Vector3((float) -(this.rootWidget.width / 2), (float) (this.rootWidget.height / 2), 0.0f);
        this.rootWidget.SetDirty();
        // Reapplied last so the scroll bar picks up the new root size.
        this.SetScrollbar(!this.autoScroll);
    }

    /// <summary>
    /// Appends without clearing earlier data. It takes the army's effects for this ability plus the
    /// target's modifications whose Source is the ability, and skips duplicates. No applicability
    /// check runs here, unlike AddCurrentEffectsForParticipant.
    /// </summary>
    public void AddEffectsFromAbility(GolemArcana.ICombatParticipant target, GolemArcana.Ability source) {
        this.target = target;
        System.Collections.Generic.List<GolemArcana.StatusEffect> armyEffects = target.Army.CopyStatusEffectsForSource(source);
        for (int index = 0; index < armyEffects.Count; ++index) {
            if (!this.TrackingStatusEffect(armyEffects[index])) {
                this.statusEffects.Add(armyEffects[index]);
            }
        }
        System.Collections.Generic.List<GolemArcana.Modification> mods = target.Mods;
        for (int index = 0; index < mods.Count; ++index) {
            if (mods[index].Source == source && !this.TrackingStatusEffect(mods[index])) {
                this.statusEffects.Add(mods[index]);
            }
        }
    }

    /// <summary>
    /// True when the short description starts with '!' followed by 'Y' or 'y'; such an effect is
    /// kept even when it comes from the excluded passive ability.
    /// </summary>
    private bool IgnoreSkipPassive(string description) {
        return !string.IsNullOrEmpty(description) && description[0] == '!' && (description[1] == 'Y' || description[1] == 'y');
    }

    /// <summary>
    /// True when the short description starts with '!' followed by 'N' or 'n'; such an effect is
    /// dropped whatever its source.
    /// </summary>
    private bool ForceSkipAsPassive(string description) {
        return !string.IsNullOrEmpty(description) && description[0] == '!' && (description[1] == 'N' || description[1] == 'n');
    }

    /// <summary>
    /// Appends without clearing earlier data. It collects the target's targeted effects and
    /// modifications, the modifications of all its abilities, and, for golems that are not
    /// constructs, each knight's modifications and its abilities' modifications.
    /// </summary>
    public void AddCurrentEffectsForParticipant(GolemArcana.ICombatParticipant target, bool ignorePassive = false) {
        this.target = target;
        System.Collections.Generic.List<GolemArcana.StatusEffect> targetedEffects = target.ActiveModel.CopyAllTargetedStatusEffects(target, true);
        GolemArcana.Golem golem = target as GolemArcana.Golem;
        GolemArcana.Ability ability = null;
        // The passive ability is excluded only when requested, and only for a non-construct golem
        // whose passive ability exists and is valid; otherwise ability stays null.
        if (ignorePassive && golem != null && (!(golem is GolemArcana.Construct) && golem.passiveAbility != null) && golem.passiveAbility.IsValid) {
            ability = golem.passiveAbility;
        }
        System.Collections.Generic.List<GolemArcana.Modification> mods = target.Mods;
        GolemArcana.Ability[] allAbilities = target.GetAllAbilities();
        if (allAbilities != null) {
            for (int index = 0; index < allAbilities.Length; ++index) {
                mods.AddRange(allAbilities[index].Mods);
            }
        }
        if (golem != null && !(golem is GolemArcana.Construct)) {
            foreach (GolemArcana.Knight golemArcanaKnight in golem.GetAllKnights()) {
                mods.AddRange(golemArcanaKnight.Mods);
                GolemArcana.Ability[] abilityArray = golemArcanaKnight.GetAllAbilities();
                for (int index = 0; index < abilityArray.Length; ++index) {
                    mods.AddRange(abilityArray[index].Mods);
                }
            }
        }
        // An entry passes the source test if it doesn't come from the excluded ability or carries
        // the '!Y' marker, and fails if it carries '!N'. When ability is null, an entry whose
        // Source is also null fails the first test. Passing entries are then deduplicated and
        // checked against the target. Modifications go in before targeted effects, which sets the
        // display order and decides which copy of a duplicate is kept.
        for (int index = 0; index < mods.Count; ++index) {
            if ((ability != mods[index].Source || this.IgnoreSkipPassive(mods[index].ShortDescription)) && !this.ForceSkipAsPassive(mods[index].ShortDescription)) {
                if (!this.TrackingStatusEffect(mods[index]) && this.StatusEffectAppliesToCurrentTarget((GolemArcana.StatusEffect) mods[index])) {
                    this.statusEffects.Add(mods[index]);
                }
            }
        }
        for (int index = 0; index < targetedEffects.Count; ++index) {
            if ((ability != targetedEffects[index].Source || this.IgnoreSkipPassive(targetedEffects[index].ShortDescription)) && !this.ForceSkipAsPassive(targetedEffects[index].ShortDescription)) {
                if (!this.TrackingStatusEffect(targetedEffects[index]) && this.StatusEffectAppliesToCurrentTarget(targetedEffects[index])) {
                    this.statusEffects.Add(targetedEffects[index]);
                }
            }
        }
        // Only actors have prefix and suffix actions; these are appended without a duplicate
        // check.
        AbstractActor abstractActor = target as AbstractActor;
        if (abstractActor == null) {
            return;
        }
        this.prefSufActions.AddRange(abstractActor.CurrentPrefixActions);
        this.prefSufActions.AddRange(abstractActor.CurrentSuffixActions);
    }

    /// <summary>
    /// Manual mode hides the bar once no real items remain and shows it when more than one exists.
    /// With exactly one item the bar keeps its current state. Auto mode scrolls only while the
    /// representation is active and scrolling is warranted. It rewinds once the offset on the
    /// current axis passes tickerSize; with tickerSize 450 and speed 150, a loop lasts about three
    /// seconds.
    /// </summary>
    public override void LateUpdate() {
        base.LateUpdate();
        if (!this.autoScroll) {
            if (this.ScrollBarVisible && this.tickerItems.Count < 1) {
                this.SetScrollbar(false);
                return;
            }
            else {
                if (this.ScrollBarVisible || this.tickerItems.Count <= 1) {
                    return;
                }
                this.SetScrollbar(true);
                return;
            }
        }
        else if (this.representation.activeInHierarchy && this.ShouldTickerItemsScroll) {
            this.tickerScrollView.Scroll(UnityEngine.Time.smoothDeltaTime * this.tickerSpeed);
            float scrollOffset = this.tickerScrollView.movement == UIScrollView.Movement.Horizontal ? this.tickerPanel.clipOffset.x : this.tickerPanel.clipOffset.y;
            if ((double) UnityEngine.Mathf.Abs(scrollOffset) <= (double) this.tickerSize) {
                return;
            }
            // A zero scroll comes before ResetPosition, which returns the content to its start
            // position.
            this.tickerScrollView.Scroll(0.0f);
            this.tickerScrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Clears both the gathered data and the spawned widgets; the stored target is kept.
    /// </summary>
    public void ClearData() {
        this.statusEffects.Clear();
        this.prefSufActions.Clear();
        this.ClearTickerItems();
    }

    /// <summary>
    /// Destroys every spawned game object, then re-lays out the now empty table, resets the scroll
    /// position and zeroes tickerDelta.
    /// </summary>
    public void ClearTickerItems() {
        for (int index = 0; index < this.tickerItems.Count; ++index) {
            UnityEngine.Object.Destroy(this.tickerItems[index].ThisGameObject);
        }
        for (int index = 0; index < this.bufferItems.Count; ++index) {
            UnityEngine.Object.Destroy(this.bufferItems[index].ThisGameObject);
        }
        this.tickerItems.Clear();
        this.bufferItems.Clear();
        this.tickerTable.Reposition();
        this.tickerScrollView.ResetPosition();
        this.tickerDelta = 0.0f;
    }

    /// <summary>
    /// With neither an effect nor a region, a 100-unit spacer is appended instead. An effect takes
    /// precedence over a region. The new item is parented under the table with zero position and
    /// unit scale so the table's layout places it.
    /// </summary>
    private void AddItem(GolemArcana.StatusEffect effect, Region region, RegionStatusWidgetV7.RegionStatusType regionType = RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect) {
        if (effect == null && region == null) {
            this.AddBufferItem(100, -1);
        }
        else {
            StatusEffectDescriptionWidgetV7 component = (UnityEngine.Object.Instantiate((UnityEngine.Object) this.tickerItemPrefab) as UnityEngine.GameObject).GetComponent<StatusEffectDescriptionWidgetV7>();
            if (effect != null) {
                component.SetData(effect, this.showOriginInfo, !this.autoScroll);
            }
            else if (region != null) {
                component.SetData(region, regionType, !this.autoScroll);
            }
            this.tickerItems.Add(component);
            component.transform.parent = this.tickerTable.transform;
            component.transform.localPosition = UnityEngine.Vector3.zero;
            component.transform.localScale = UnityEngine.Vector3.one;
        }
    }

    /// <summary>
    /// A null entry is ignored. Otherwise it builds one item the same way AddItem does and adds it
    /// to the real items.
    /// </summary>
    private void AddPrefixSuffixItem(AbstractActor.PrefixSuffixAction prefSuf) {
        if (prefSuf == null) {
            return;
        }
        StatusEffectDescriptionWidgetV7 component = (UnityEngine.Object.Instantiate((UnityEngine.Object) this.tickerItemPrefab) as UnityEngine.GameObject).GetComponent<StatusEffectDescriptionWidgetV7>();
        component.SetData(prefSuf, this.showOriginInfo, !this.autoScroll);
        this.tickerItems.Add(component);
        component.transform.parent = this.tickerTable.transform;
        component.transform.localPosition = UnityEngine.Vector3.zero;
        component.transform.localScale = UnityEngine.Vector3.one;
    }

    /// <summary>
    /// The spacer's bufferSize runs along the scroll axis and the root size across it: vertical
    /// gives root width by bufferSize, horizontal gives bufferSize by root height. An out-of-range
    /// insertIndex, such as the default -1, appends.
    /// </summary>
    private void AddBufferItem(int bufferSize = 100, int insertIndex = -1) {
        StatusEffectDescriptionWidgetV7 component = (UnityEngine.Object.Instantiate((UnityEngine.Object) this.tickerItemPrefab) as UnityEngine.GameObject).GetComponent<StatusEffectDescriptionWidgetV7>();
        if (this.tickerScrollView.movement == UIScrollView.Movement.Vertical) {
            component.SetData(this.rootWidget.width, bufferSize, !this.autoScroll);
        }
        else {
            component.SetData(bufferSize, this.rootWidget.height, !this.autoScroll);
        }
        if (insertIndex < 0 || insertIndex >= this.bufferItems.Count) {
            this.bufferItems.Add(component);
        }
        else {
            this.bufferItems.Insert(insertIndex, component);
        }
        component.transform.parent = this.tickerTable.transform;
        component.transform.localPosition = UnityEngine.Vector3.zero;
        component.transform.localScale = UnityEngine.Vector3.one;
    }

    /// <summary>
    /// Adds up to four region entries in a fixed order: mana well, relic, construct, capture point.
    /// A mana well counts only when it exists, is active and its state is not off. These conditions
    /// must stay in step with GetRegionItemCount so that TotalEffectsCount matches what is built.
    /// </summary>
    private void AddRegionEffects(Region region) {
        bool hasActiveManaWell = region.ManaWell != null && region.ManaWell.isActive.Current && !(region.ManaWell.manaState.Current == ManaWell.ManaWellState.ManaWellState_Off);
        bool hasRelic = false;
        bool hasConstruct = region.ActiveConstruct != null;
        bool isCapturePoint = region.IsCapturePoint;
        if (hasActiveManaWell) {
            this.AddItem(null, region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_ManaWell);
        }
        if (hasRelic) {
            this.AddItem(null, region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Relic);
        }
        if (hasConstruct) {
            this.AddItem(null, region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Construct);
        }
        if (!isCapturePoint) {
            return;
        }
        this.AddItem(null, region, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_Capture);
    }

    /// <summary>
    /// Uses the same conditions as AddRegionEffects but only counts the entries; a null region
    /// gives 0.
    /// </summary>
    private int GetRegionItemCount(Region region) {
        int count = 0;
        if (region == null) {
            return count;
        }
        bool hasActiveManaWell = region.ManaWell != null && region.ManaWell.isActive.Current && !(region.ManaWell.manaState.Current == ManaWell.ManaWellState.ManaWellState_Off);
        bool hasRelic = false;
        bool hasConstruct = region.ActiveConstruct != null;
        bool isCapturePoint = region.IsCapturePoint;
        if (hasActiveManaWell) {
            ++count;
        }
        if (hasRelic) {
            ++count;
        }
        if (hasConstruct) {
            ++count;
        }
        if (isCapturePoint) {
            ++count;
        }
        return count;
    }

    /// <summary>
    /// Returns right after clearing when no data is gathered, leaving tickerSpeed unchanged.
    /// Otherwise it builds items for supported entries, then decides whether to scroll.
    /// </summary>
    public void RefreshTicker(float newTickerSpeed) {
        this.ClearTickerItems();
        if (this.TotalEffectsCount == 0) {
            return;
        }
        this.tickerSpeed = newTickerSpeed;
        for (int index = 0; index < this.statusEffects.Count; ++index) {
            GolemArcana.StatusEffect effect = this.statusEffects[index];
            if (StatusEffectDescriptionWidgetV7.SupportsTickerDescription(effect)) {
                this.AddItem(effect, null, RegionStatusWidgetV7.RegionStatusType.RegionStatusType_StatusEffect);
            }
        }
        for (int index = 0; index < this.prefSufActions.Count; ++index) {
            AbstractActor.PrefixSuffixAction prefSuf = this.prefSufActions[index];
            if (StatusEffectDescriptionWidgetV7.SupportsTickerDescription(prefSuf.action)) {
                this.AddPrefixSuffixItem(prefSuf);
            }
        }
        if (this.target is Region) {
            this.AddRegionEffects(this.target as Region);
        }
        bool shouldScroll = this.ShouldTickerItemsScroll;
        // Vertical mode turns scrolling off when all rows fit. Each row is counted at
        // defaultHeight with 15-unit gaps: 3 entries at 150 give 450 + 30 = 480, so a 500-high
        // root stops scrolling and sets the speed to zero.
        if (this.tickerScrollView.movement == UIScrollView.Movement.Vertical) {
            int totalEffectsCount = this.TotalEffectsCount;
            int rowsHeight = totalEffectsCount * this.defaultHeight;
            int gapsHeight = (totalEffectsCount - 1) * 15;
            if (rowsHeight + gapsHeight < this.rootWidget.height) {
                shouldScroll = false;
                this.tickerSpeed = 0.0f;
            }
        }
        // Scrolling adds a 25-unit lead-in spacer at the front of the spacer list and a 100-unit
        // trailing spacer at the end.
        if (this.autoScroll && shouldScroll) {
            this.AddBufferItem(25, 0);
            this.AddBufferItem(100, -1);
        }
        // The table lays out on its next update, and the callback resets the scroll view once the
        // new positions exist.
        this.tickerTable.onReposition = () => this.tickerScrollView.ResetPosition();
        this.tickerTable.repositionNow = true;
        this.tickerScrollView.RestrictWithinBounds(false);
        // The total length is the sum over real items and spacers of 1.5 times each width, so
        // LateUpdate rewinds only after every item has passed.
        this.tickerSize = 0.0f;
        for (int index = 0; index < this.tickerItems.Count; ++index) {
            this.tickerSize += (float) this.tickerItems[index].Width * 1.5f;
        }
        for (int index = 0; index < this.bufferItems.Count; ++index) {
            this.tickerSize += (float) this.bufferItems[index].Width * 1.5f;
        }
    }
}
