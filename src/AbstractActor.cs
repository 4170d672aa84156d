/*
 * Holds an actor's abilities, the index of its active ability, a status-flag bitmask and two
 * queues of actions to be spliced before and after the children of its next attack. Add*Action and
 * Add*ActionUntilSuccess fill the queues, skipping any action whose Name is already queued.
 * ApplyPrefixSuffixActions rebuilds an ability's child list as prefixes, then its own children,
 * then suffixes. FinishPrefixSuffixActions strips those inserted actions back out and then trims
 * the queues according to success and dryRun. Setting ActiveModel pushes the model into each
 * ability, and the localized name and description pick a content key from the actor's concrete
 * type and figure number.
 */
using System.Collections;
using System.Collections.Generic;
using ZENVORIA.Logging;
using ZENVORIA;
using Localize;
using UnityEngine;
using GolemArcana;

[System.Serializable]
public abstract class AbstractActor : IOIDCodeSource
{
    /// <summary>
    /// Pairs a queued action with the ability that queued it, so RemovePrefixSuffixActionsSource
    /// can find it, and records whether it outlives a failed attack.
    /// </summary>
    [System.Serializable]
    public class PrefixSuffixAction
    {
        public ActionEngine.Action action;
        public Ability source;
        /// <summary>
        /// When true, FinishPrefixSuffixActions keeps this entry after a non-dry-run failure; only
        /// a success clears it.
        /// </summary>
        public bool removeOnlyOnSuccess;

        public PrefixSuffixAction(ActionEngine.Action action, Ability source, bool removeOnlyOnSuccess)
        {
            this.action = action;
            this.source = source;
            this.removeOnlyOnSuccess = removeOnlyOnSuccess;
        }
    }

    /*==========Logger=========*/
    [System.NonSerialized]
    private static ILog log = Logger.GetLogger("AbstractActor");

    /*==========Instance Fields=========*/
    protected int pid;
    protected int oidCode = -1;
    protected string figureNumber = "NOT_SET";
    [System.NonSerialized]
    protected GameRepresentation gameRep;// local reference back to the model
    [System.NonSerialized]
    protected GameModel activeModel;
    protected List<Ability> abilities = new List<Ability>();
    protected List<PrefixSuffixAction> nextAttackPrefixActions = new List<PrefixSuffixAction>();
    protected List<PrefixSuffixAction> nextAttackSuffixActions = new List<PrefixSuffixAction>();
    /// <summary>
    /// Index into abilities, with -1 for none; ActiveAbility returns null for any value outside 0
    /// to Count - 1.
    /// </summary>
    protected int _activeAbility = -1;
    protected StatTracker statTracker;
    /// <summary>
    /// Bitmask of StatusFlags values; HasStatusFlag reads it, while GetUpdatedStatusFlag only
    /// computes a new value from it.
    /// </summary>
    protected Statistic<int> statusFlags = new Statistic<int>(0);
    public UIRep uiRep;
    public VisRep visRep;

    public Ability passiveAbility;

    public bool passiveInitalized;


    // INTERFACES
    
    public int PID { get { return pid; } set { pid = value; } }
    public int OIDCode { get { return oidCode; } }

    public GameRepresentation GameRep { get { return gameRep; } }

    public GameModel ActiveModel
    {
        get{ return this.activeModel; }
        // Abilities added after this setter runs do not receive the model from here, and null
        // slots are skipped.
        set
        {
            this.activeModel = value;
            for (int i = 0; i < AbilityCount; ++i)
            {
                Ability ability = GetAbility(i);
                if (ability == null)
                {
                    continue;
                }
                ability.ActiveModel = this.activeModel;
            }
        }
    }

    public StatTracker StatTracker { get { return statTracker; } }

    public string FigureNumber
    {
        get
        {
            return this.figureNumber;
        }
    }
    
    public virtual string Name
    {
        get
        {
            return uiRep.name;
        }
    }

    public string NameLocalize
    {
        get
        {
            // The Construct key carries both numbers: a parent relic numbered "3" and figure "A"
            // give "relic_3_A_name".
            if (this is Construct)
            {
                string number = (this as Construct).ParentRelic.FigureNumber;
                return ContentStrings.T(string.Format("relic_{0}_{1}_name", number, this.figureNumber), Name, number);
            }
            if (this is Relic)
            {
                return ContentStrings.T(string.Format("relic_{0}_name", this.figureNumber), Name, figureNumber);
            }
            if (this is AncientOne)
            {
                return ContentStrings.T(string.Format("ancient_{0}_name", this.figureNumber), Name, figureNumber);
            }
            if (this is Knight)
            {
                return ContentStrings.T(string.Format("knight_{0}_name", this.figureNumber), Name, figureNumber);
            }
            if (this is Golem)
            {
                return ContentStrings.T(string.Format("golem_{0}_name", this.figureNumber), Name, figureNumber);
            }
            return Name;
        }
    }

    public string Description
    {
        get
        {
            return uiRep.description;
        }
    }
    public string DescriptionLocalize
    {
        get
        {
            // Constructs share their relic's description key format rather than one of their own; a
            // Construct is a Golem, so it is checked first, as in NameLocalize.
            if (this is Construct || this is Relic)
            {
                string number = this is Construct ? (this as Construct).ParentRelic.FigureNumber : this.figureNumber;
                return ContentStrings.T(string.Format("relic_{0}_desc", number), Name, number);
            }
            if (this is Golem)
            {
                return ContentStrings.T(string.Format("golem_{0}_fic", this.figureNumber), Name, figureNumber);
            }
            if (this is Knight)
            {
                return ContentStrings.T(string.Format("knight_{0}_fic", this.figureNumber), Name, figureNumber);
            }
            if (this is AncientOne)
            {
                return ContentStrings.T(string.Format("ancient_{0}_desc", this.figureNumber), Name, figureNumber);
            }
            return Name;
        }
    }

    /// <summary>
    /// The file name of the image that should be used to represent this actor in the UI
    /// </summary>
    public string IconName
    {
        get
        {
            return uiRep.icon;
        }
    }

    /// <summary>
    /// The path to the prefab to load for the visualization of this actor in the Battle Map Scene
    /// </summary>
    public string Prefab
    {
        get
        {
            return visRep.prefab;
        }
    }

    /// <summary>
    /// The Asset Bundle in the GameAssets resources folder that the visualization prefab resides in
    /// </summary>
    public string Bundle
    {
        get
        {
            return visRep.bundle;
        }
    }

    public List<Ability> Abilities { get { return abilities; } }

    public int AbilityCount { get { return abilities.Count; } }

    /// <summary>
    /// Both properties return a fresh array, so changing the returned array leaves the queues as
    /// they are.
    /// </summary>
    public PrefixSuffixAction[] CurrentPrefixActions { get { return nextAttackPrefixActions.ToArray(); } }
    public PrefixSuffixAction[] CurrentSuffixActions { get { return nextAttackSuffixActions.ToArray(); } }

    public Ability ActiveAbility
    {
        get
        {
            if (_activeAbility > -1 && _activeAbility < abilities.Count)
            {
                return abilities[_activeAbility];
            }
            return null;
        }
    }

    public void SetActiveAbility(int idx)
    {
        // An out-of-range index logs a warning and keeps the previous selection.
        if (idx < 0 || idx >= abilities.Count)
        {
            log.Warn("Cannot set active ability; requested index " + idx + " out of range " + abilities.Count);
            return;
        }
        _activeAbility = idx;
    }

    public Ability GetAbility(int idx)
    {
        // Out-of-range indexes give null plus a warning; AbilityOne to AbilityFour rely on this,
        // so an actor with two abilities returns null for AbilityThree.
        if (idx < 0 || idx >= abilities.Count)
        {
            log.Warn("Ability index out of range " + idx + " of " + abilities.Count);
            return null;
        }
        return abilities[idx];
    }

    public virtual Ability GetAbilityByPID(int pid)
    {
        // Linear search; null entries are skipped and the first ability with a matching PID is
        // returned.
        for (int i = 0, count = abilities.Count; i < count; ++i)
        {
            Ability ability = abilities[i];
            if (ability != null && ability.PID == pid)
            {
                return ability;
            }
        }
        log.Warn("Ability not found!");
        return null;
    }

    public virtual Ability[] GetAllAbilities()
    {
        return abilities.ToArray();
    }

    public Ability[] GetAllAbilitiesInCooldown()
    {
        // Keeps the abilities whose current cooldown is above zero.
        return abilities.FindAll((x) => x.currentCooldown.Current > 0).ToArray();
    }

    public int AbilitiesInCooldownCount
    {
        get
        {
            Ability[] temp = GetAllAbilitiesInCooldown();
            return temp != null ? temp.Length : 0;
        }
    }

    public void AddAbility(Ability ability)
    {
        // Duplicates are detected with List.Contains; a new ability has its cooldown reset to 0
        // before it is stored.
        if (abilities.Contains(ability))
        {
            log.Error(Name + " Duplicate attack add " + ability.uiRep.name);
            return;
        }
        ability.currentCooldown.Current = 0;
        abilities.Add(ability);
    }

    /// <summary>
    /// The passive ability is kept outside the abilities list, so AbilityCount, UsedThisRound and
    /// the upkeep loops never include it.
    /// </summary>
    public void AddPassiveAbility(Ability ability)
    {
        if (this.passiveAbility != null)
        {
            log.Warn(string.Format("{0} is replacing passive ability {1} with {2}", this.Name, this.passiveAbility.Name, ability.Name));
        }
        this.passiveAbility = ability;
    }        

    public Ability AbilityOne{ get { return GetAbility(0); } }

    public Ability AbilityTwo{ get { return GetAbility(1); } }

    public Ability AbilityThree{ get { return GetAbility(2); } }

    public Ability AbilityFour{ get { return GetAbility(3); } }

    public virtual bool UsedThisRound
    {
        get
        {
            // True as soon as any non-null ability reports it was used this round.
            for (int i = 0, count = AbilityCount; i < count; ++i)
            {
                Ability a = abilities[i];
                if (a != null && a.UsedThisRound)
                {
                    return true;
                }
            }
            return false;
        }
    }

    private bool ContainsPrefixAction(ActionEngine.Action a)
    {
        // Matching is by action Name, so two distinct action objects with the same Name count as
        // one; the Add methods use this to skip duplicates.
        return nextAttackPrefixActions.Find(x => x.action.Name == a.Name) != null;
    }

    private bool ContainsSuffixAction(ActionEngine.Action a)
    {
        return nextAttackSuffixActions.Find(x => x.action.Name == a.Name) != null;
    }

    /// <summary>
    /// Keeps only the children whose Name matches no queued prefix or suffix action, which removes
    /// what ApplyPrefixSuffixActions inserted, along with any of the ability's own children that
    /// share such a name.
    /// </summary>
    private void RemovePrefixSuffixActions(Ability ability)
    {
        if (ability.type == AbilityType.AbilityType_GolemPassive)
        {
            return;
        }
        if (nextAttackPrefixActions.Count == 0 && nextAttackSuffixActions.Count == 0)
        {
            return;
        }
        List<ActionEngine.Action> allActions = new List<ActionEngine.Action>();
        for (int i = 0; i < ability.ChildCount; i++)
        {
            ActionEngine.Action child = ability.GetChild(i);
            if (!ContainsPrefixAction(child) &&
                !ContainsSuffixAction(child))
            {
                allActions.Add(child);
            }
        }
        ability.SetChildren(allActions.ToArray());
    }

    public void RemovePrefixSuffixActionsSource(Ability source)
    {
        // Iterating backwards means RemoveAt never shifts an index that has not been visited yet.
        for (int i = nextAttackPrefixActions.Count - 1; i>=0; i--)
        {
            if (nextAttackPrefixActions[i].source == source)
            {
                nextAttackPrefixActions.RemoveAt(i);
            }
        }
        for (int i = nextAttackSuffixActions.Count-1; i>=0;i--)
        {
            if (nextAttackSuffixActions[i].source == source)
            {
                nextAttackSuffixActions.RemoveAt(i);
            }
        }
    }

    public void AddPrefixAction(ActionEngine.Action action, Ability source)
    {
        if (ContainsPrefixAction(action))
        {
            return;
        }
        nextAttackPrefixActions.Add(new PrefixSuffixAction(action, source, false));
    }

    /// <summary>
    /// Same as AddPrefixAction, except the entry survives failed attacks.
    /// </summary>
    public void AddPrefixActionUntilSuccess(ActionEngine.Action action, Ability source)
    {
        if (ContainsPrefixAction(action))
        {
            return;
        }
        nextAttackPrefixActions.Add(new PrefixSuffixAction(action, source, true));
    }

    public void AddSuffixAction(ActionEngine.Action action, Ability source)
    {
        if (ContainsSuffixAction(action))
        {
            return;
        }
        nextAttackSuffixActions.Add(new PrefixSuffixAction(action, source, false));
    }

    public void AddSuffixActionUntilSuccess(ActionEngine.Action action, Ability source)
    {
        if (ContainsSuffixAction(action))
        {
            return;
        }
        nextAttackSuffixActions.Add(new PrefixSuffixAction(action, source, true));
    }

    /// <summary>
    /// Either add/rmeove the prefix/suffix actions
    /// </summary>
    /// <param name="ability"></param>
    public void ApplyPrefixSuffixActions(Ability ability)
    {
        // Golem passives never get prefixes or suffixes, and with both queues empty the child list
        // is left untouched.
        if (ability.type == AbilityType.AbilityType_GolemPassive)
        {
            return;
        }
        if (nextAttackPrefixActions.Count == 0 && nextAttackSuffixActions.Count == 0)
        {
            return;
        }

        // Stripping first keeps repeated calls from stacking: with prefix P, children A and B, and
        // suffix S, the result is P, A, B, S every time.
        RemovePrefixSuffixActions(ability);

        // Sized after the removal, so ChildCount counts only the ability's own children.
        ActionEngine.Action [] allActions = new ActionEngine.Action[nextAttackPrefixActions.Count + ability.ChildCount + nextAttackSuffixActions.Count];
        int allActionsIndex = 0;
        for (int i = 0; i < nextAttackPrefixActions.Count; i++)
        {
            allActions[allActionsIndex++] = nextAttackPrefixActions[i].action;
        }
        for (int i = 0; i < ability.ChildCount; i++)
        {
            allActions[allActionsIndex++] = ability.GetChild(i);
        }
        for (int i = 0; i < nextAttackSuffixActions.Count; i++)
        {
            allActions[allActionsIndex++] = nextAttackSuffixActions[i].action;
        }
        ability.SetChildren(allActions);
    }

    public void FinishPrefixSuffixActions(Ability ability, bool success, bool dryRun)
    {
        // This must run before the queues are cleared, because inserted children are recognised by
        // the names still in the queues; a dry run strips them but leaves both queues intact.
        RemovePrefixSuffixActions(ability);
        if (!dryRun)
        {
            if (success)
            {
                nextAttackPrefixActions.Clear();
                nextAttackSuffixActions.Clear();
            }
            else
            {
                // After a failure, only entries added through the UntilSuccess methods stay queued
                // for the next attack.
                nextAttackPrefixActions.RemoveAll(x => !x.removeOnlyOnSuccess);
                nextAttackSuffixActions.RemoveAll(x => !x.removeOnlyOnSuccess);
            }
        }
    }

    public bool HasStatusFlag(StatusFlags flag)
    {
        // True when the masked value differs from STATUS_NONE, meaning any bit of flag is set.
        return (this.statusFlags.Current & (int)flag) != (int)StatusFlags.STATUS_NONE;
    }
    /// <summary>
    /// Returns the new value without storing it; with current 0101, turning on 0010 gives 0111, and
    /// turning off 0100 gives 0001.
    /// </summary>
    public int GetUpdatedStatusFlag(StatusFlags flag, bool isOn)
    {
        int newFlag = this.statusFlags.Current;
        if (isOn)
        {
            newFlag = this.statusFlags.Current | (int)flag;
        }
        else
        {
            newFlag = this.statusFlags.Current & ~(int)flag;
        }
        return newFlag;
    }
    public Statistic<int> GetStatisticStatusFlags()
    {
        return this.statusFlags;
    }

    public virtual void InitFromJSON(Hashtable json, ParticipantType participantType, ActionEngine.ActionEnvironment environment)
    {
        // A null table logs an error and leaves the actor unchanged; otherwise parsing is
        // delegated.
        if(json == null)
        {
            log.Error("Provided hastable is null! Did your JSON file have errors in it?");
            return;
        }
        JSONInterpreter_Entity.Interpret(json, this, participantType, environment);
    }

    /// <summary>
    /// Forwards to each non-null ability in list order; the passive ability is not included.
    /// </summary>
    public virtual void PerformPreUpkeep()
    {
        for (int i = 0, count = AbilityCount; i < count; ++i)
        {
            Ability a = abilities[i];
            if (a != null)
            {
                a.PerformPreUpkeep();
            }
        }
    }

    public virtual void PerformUpkeep()
    {
        for (int i = 0, count = AbilityCount; i < count; ++i)
        {
            Ability a = abilities[i];
            if (a != null)
            {
                a.PerformUpkeep();
            }
        }
    }
}
