/*
 * Static accessors, tagged with ActionEngine attributes, that read the game's current state and
 * perform game actions on it. Almost every member starts from the lazily found GameModel singleton
 * held in one cached field. Most queries then read one of three targeting records on that model
 * (current, preview or last) and return null, -1 or 0 when the record is absent. The verbs change
 * regions, mana wells, scenario variables, popups, victory points and golems, mostly by forwarding
 * to GameModel, Region, Army and Rules. Several verbs keep the model's region lists in step with
 * per-region flags, so add and remove calls have to be paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ActionEngine;
using static ActionEngine.CoreMath;
using GolemArcana;
using ZENVORIA.FX;


/// <summary>
/// Every member is static, and the only state this class keeps is the cached model and the logger;
/// everything else is read from the model on each call.
/// </summary>
[ActionExposed]
public static class GameModelAccessors
{
    /// <summary>
    /// Filled on first use of Model and reused afterwards; HasModel reads it without starting a
    /// scene search.
    /// </summary>
    private static GameModel model;

    /// <summary>
    /// One shared logger; its messages record calls that arrive with no targeting info or bad
    /// arguments.
    /// </summary>
    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("GameModel.Accessors");

    /// <summary>
    /// Reports only whether a model is already cached, so it can be false before Model has ever
    /// been read, even if a GameModel exists in the scene.
    /// </summary>
    public static bool HasModel
    {
        get
        {
            return model != null;
        }
    }

    /// <summary>
    /// Searches the scene only when the cache is empty. GameModel is a Unity object, so a destroyed
    /// cached instance compares equal to null here and the next call searches again. It throws
    /// rather than return null, so callers that check Model for null still get an exception when no
    /// GameModel exists.
    /// </summary>
    [ActionCapture]
    public static GameModel Model
    {
        get
        {
            if (model == null)
            {
                model = UnityEngine.Object.FindObjectOfType(typeof(GameModel)) as GameModel;
                if (model == null)
                {
                    throw new System.NullReferenceException("Cannot find GameModel! :/");
                }
            }
            return model;
        }
    }

	[ActionCapture]
	public static Scenario ActiveScenario
	{
		get
		{
			return Model.activeScenario;
		}
	}

	/// <summary>
	/// A method rather than a property, but it reads the same model as every other member; like
	/// Model, it throws when no GameModel exists.
	/// </summary>
	[ActionCapture]
	public static ActionEnvironment ActionEnvironment()
	{
		return Model.Environment;
	}
	
	/// <summary>
	/// Gives action scripts a literal null where an object argument is expected.
	/// </summary>
	[ActionCapture]
	public static object NullValue
	{
		get
		{
			return null;
		}
	}
    
    /// <summary>
    /// Returns -1 as a marker when there is no targeting info, which is not a value ToHit can be
    /// told apart from by type, so callers must check for it; the preview and last variants return
    /// 0 instead.
    /// </summary>
    [ActionCapture(Note = "Return the current target's calculated ToHit value.", Category = "General")]
    public static int ToHit
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("ToHit called with no Targeting Info");
                return -1;
            }
            return targeting.CurrentTargetInfo.ToHit;
        }
    }
    
    [ActionCapture(Note = "Return the current target's calculated Damage value.", Category = "General")]
    public static int Damage
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("Damage called with no Targeting Info");
                return -1;
            }
            return targeting.CurrentTargetInfo.Damage;
        }
    }
    
    [ActionCapture(Note = "Return the current ActiveArmy from the GameModel.", Category = "General")]
    public static Army CurrentActiveArmy
    {
        get
        {
            return Model.CurrentActiveArmy;
        }
    }
    
    /// <summary>
    /// Reads TargetInfo twice, so each call to this getter looks up the model's current targeting
    /// info twice.
    /// </summary>
    [ActionCapture(Note = "Return the golem currently using an ability.", Category = "General")]
    public static Golem ActiveGolem
    {
        get
        {
            if (TargetInfo != null)
            {
                return TargetInfo.ActiveGolem;
            }
            else
            {
                log.Error("Get ActiveGolem: TargetInfo is null");
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "Return the golem currently being targeted by an ability.", Category = "General")]
    public static Golem TargetGolem
    {
        get
        {
            if (TargetInfo != null)
            {
                return TargetInfo.TargetGolem;
            }
            else
            {
                log.Error("Get TargetGolem: TargetInfo is null");
                return null;
            }
        }
    }
    
    /// <summary>
    /// Guards only TargetInfo; ActiveGolem itself must be set, because its Army is read directly.
    /// </summary>
    [ActionCapture(Note = "Return the army of the golem currently using an ability.", Category = "General")]
    public static Army ActiveArmy
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("ActiveArmy called with no Targeting Info");
                return null;
            }
            return targeting.ActiveGolem.Army;
        }
    }
    
    [ActionCapture(Note = "Return the army of the golem currently being targeted by an ability.", Category = "General")]
    public static Army TargetArmy
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("TargetArmy called with no Targeting Info");
                return null;
            }
            return targeting.TargetGolem.Army;
        }
    }
    
    [ActionCapture(Note = "Return the relic currently using an ability.", Category = "General")]
    public static Relic ActiveRelic
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("ActiveRelic called with no Targeting Info");
                return null;
            }
            return targeting.ActiveRelic;
        }
    }
    
    [ActionCapture(Note = "Return the relic currently being targeted by an ability.", Category = "General")]
    public static Relic TargetRelic
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                log.Warn("TargetRelic called with no Targeting Info");
                return null;
            }
            return targeting.TargetRelic;
        }
    }
    
    /// <summary>
    /// Unlike the golem getters, this one returns null silently when there is no targeting info.
    /// </summary>
    [ActionCapture(Note = "Return the region currently being targeted by an ability.", Category = "General")]
    public static Region TargetRegion
    {
        get
        {
            var targeting = TargetInfo;
            return (targeting == null) ? null : targeting.TargetRegion;
        }
    }
    
    /// <summary>
    /// Reads TargetInfo without a null check, so it throws when no targeting info is active; call
    /// it only during an ability's resolution.
    /// </summary>
    [ActionCapture(Note = "Return the highest level interface into targeting data", Category = "General")]
    public static ICombatParticipant TargetParticipant
    {
        get
        {
		    return TargetInfo.TargetParticipant;
        }
    }
    
    [ActionCapture(Note = "Return the highest level interface into active data", Category = "General")]
    public static ICombatParticipant ActiveParticipant
    {
        get
        {
		    return TargetInfo.ActiveParticipant;
        }
    }
    
    /// <summary>
    /// Prefers the active golem's location and falls back to the info's ActiveRegion, which covers
    /// actions with no golem. Like TargetParticipant, it needs a non-null TargetInfo.
    /// </summary>
    [ActionCapture(Note = "Return the region currently being occupied by the Active Golem.", Category = "General")]
    public static Region CurrentRegion
    {
        get
        {
            if (TargetInfo.ActiveGolem != null)
            {
                return TargetInfo.ActiveGolem.CurrentLocation;
            } else if (TargetInfo.ActiveRegion != null) {
                return TargetInfo.ActiveRegion;
            }
            return null;
        }
    }
    
    [ActionCapture(Note = "Return the ability that is currently being used.", Category = "General")]
    public static Ability ActiveAbility
    {
        get
        {
		    if (TargetInfo != null)
		    {
        	    return TargetInfo.ActiveAbility;
		    } 
		    else 
		    {
			    log.Error("Trying to get ActiveAbility, but TargetInfo was null!");
			    return null;
		    }
        }
    }
    
    /// <summary>
    /// Null is expected here whenever the running event does not come from a status effect, so
    /// nothing is logged.
    /// </summary>
    [ActionCapture(Note = "Return the StatusEffect that is currently running an event, if one exists.", Category = "General")]
    public static StatusEffect ActiveStatusEffect
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                return null;
            }
            return targeting.ActiveStatusEffect;
        }
    }

    /// <summary>
    /// Resolves which ability started the current chain: the source of the running status effect if
    /// it has one, otherwise the ability in use. For example, a poison effect created by an ability
    /// reports that ability even while another ability is active. It has no ActionCapture
    /// attribute.
    /// </summary>
    public static Ability TriggeringAbility
    {
        get
        {
            if (ActiveStatusEffect != null && ActiveStatusEffect.Source != null)
            {
                return ActiveStatusEffect.Source;
            }
            return ActiveAbility;
        }
    }

    [ActionCapture(Note = "Return the StatusEffect that triggered the ActiveStatusEffect current event, if a triggering StatusEffect exists.", Category = "General")]
    public static StatusEffect TriggeringStatusEffect
    {
        get
        {
            var targeting = TargetInfo;
            if (targeting == null)
            {
                return null;
            }
            return targeting.TriggeringStatusEffect;
        }
    }

    /// <summary>
    /// Every current-targeting getter reads through here, so each one sees whatever the model holds
    /// as its current targeting info at that moment.
    /// </summary>
    [ActionCapture]
    public static TargetingInfo TargetInfo
    {
        get
        {
            return Model.CurrentTargetInfo;
        }
    }

    /// <summary>
    /// With no targeting info it returns a fresh roll that is stored nowhere, so two calls can
    /// disagree. With info it stores the roll on info.primaryDieRoll, so repeated calls in one
    /// resolution return the same number.
    /// </summary>
    [ActionCapture(Note = "Generates a die roll for the active ability. If a roll has already been generated, that is returned;", Category = "General")]
    public static int PrimaryDieRoll()
    {
        TargetingInfo info = TargetInfo;
        if (info == null)
        {
            log.Warn("Getting Primary Die Roll, but No Targeting Info was present");
            return Rules.RollDice(false);
        }
        
        // Rules.NEEDS_DIE_ROLL is a marker value saying no roll has been made yet; it is replaced
        // by a real roll here, and the error notes that UseAbility is expected to have done this
        // first.
        if (info.primaryDieRoll == Rules.NEEDS_DIE_ROLL)
        {
            log.Error("Getting PrimaryDieRoll, but it was flagged as NEEDS_DIE_ROLL! This should have been addressed by UseAbility");
            info.primaryDieRoll = Rules.RollDice(false);
        }
        return info.primaryDieRoll;
    }
    
    /// <summary>
    /// Preview info is a separate targeting record on the model, so reading it never changes the
    /// current targeting state.
    /// </summary>
    private static TargetingInfo PreviewTargetingInfo
    {
        get
        {
            return Model.CurrentTargetInfoPreview;
        }
    }
    
    /// <summary>
    /// Returns 0 when there is no preview, unlike ToHit, which returns -1.
    /// </summary>
    [ActionCapture(Note = "PREVIEW: Return the target's calculated ToHit value.", Category = "General")]
    public static int PreviewToHit
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.CurrentTargetInfo.ToHit;
            }
            else
            {
                return 0;
            }
        }
    }
    
    [ActionCapture(Note = "PREVIEW: Return the golem currently using an ability.", Category = "General")]
    public static Golem PreviewActiveGolem
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.ActiveGolem;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "PREVIEW: Return the golem currently being targeted by an ability.", Category = "General")]
    public static Golem PreviewTargetGolem
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetGolem;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "PREVIEW: Return the region currently being targeted by an ability.", Category = "General")]
    public static Region PreviewTargetRegion
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetRegion;
            }
            else
            {
                return null;
            }
        }
    }

    [ActionCapture(Note = "PREVIEW: Return the highest level interface into targeting data", Category = "General")]
    public static ICombatParticipant PreviewTargetParticipant
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetParticipant;
            }
            else
            {
                return null;
            }
        }
    }
    
    /// <summary>
    /// Unlike CurrentRegion, this has no fallback to an active region; no active golem gives null.
    /// </summary>
    [ActionCapture(Note = "PREVIEW: Return the region currently being occupied by the Active Golem.", Category = "General")]
    public static Region PreviewCurrentRegion
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return (targeting.ActiveGolem == null) ? null : targeting.ActiveGolem.CurrentLocation;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "PREVIEW: Return the ability that is currently being used.", Category = "General")]
    public static Ability PreviewActiveAbility
    {
        get
        {
            var targeting = PreviewTargetingInfo;
            if (targeting != null)
            {
                return targeting.ActiveAbility;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// The model's targeting record from the last resolved use; the Last getters below read it the
    /// same way the Preview getters read the preview record.
    /// </summary>
    private static TargetingInfo LastTargetingInfo
    {
        get
        {
            return Model.lastTargetInfo;
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the target's calculated ToHit value.", Category = "General")]
    public static int LastToHit
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.CurrentTargetInfo.ToHit;
            }
            else
            {
                return 0;
            }
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the golem currently using an ability.", Category = "General")]
    public static Golem LastActiveGolem
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.ActiveGolem;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the golem currently being targeted by an ability.", Category = "General")]
    public static Golem LastTargetGolem
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetGolem;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the region currently being targeted by an ability.", Category = "General")]
    public static Region LastTargetRegion
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetRegion;
            }
            else
            {
                return null;
            }
        }
    }

    [ActionCapture(Note = "LAST TargetInfo: Return the highest level interface into targeting data", Category = "General")]
    public static ICombatParticipant LastTargetParticipant
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.TargetParticipant;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the region currently being occupied by the Active Golem.", Category = "General")]
    public static Region LastCurrentRegion
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return (targeting.ActiveGolem == null) ? null : targeting.ActiveGolem.CurrentLocation;
            }
            else
            {
                return null;
            }
        }
    }
    
    [ActionCapture(Note = "LAST TargetInfo: Return the ability that is currently being used.", Category = "General")]
    public static Ability LastActiveAbility
    {
        get
        {
            var targeting = LastTargetingInfo;
            if (targeting != null)
            {
                return targeting.ActiveAbility;
            }
            else
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Reads the stat modification currently being evaluated from the current targeting info; the
    /// Modification getters below all start here and return null when either is missing.
    /// </summary>
    [ActionCapture(Note = "The StatMod that is currently being evaluated.", Category = "General")]
    public static Modification ActiveModification
    {
        get
        {
            if (TargetInfo == null)
            {
                log.Warn("Active Modification requested with no active Targeting Info");
                return null;
            }

            return TargetInfo.ActiveStatMod;
        }
    }

    /// <summary>
    /// CurrentTarget is kept apart from Target, which ModificationOriginalTarget reads; the two can
    /// differ if the modification has moved to another participant.
    /// </summary>
    [ActionCapture(Note = "The target of the StatMod that is currenty being evaluated.", Category = "General")]
    public static ICombatParticipant ModificationTarget
    {
        get
        {
            ICombatParticipant modTarget = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null )
            {
                modTarget = activeMod.CurrentTarget;
            }
            return modTarget;
        }
    }

    [ActionCapture(Note = "The original creator of the StatMod that is currenty being evaluated.", Category = "General")]
    public static ICombatParticipant ModificationCreator
    {
        get
        {
            ICombatParticipant modCreator = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null )
            {
                modCreator = activeMod.Creator;
            }
            return modCreator;
        }
    }

    [ActionCapture(Note = "The original target of the StatMod that is currenty being evaluated.", Category = "General")]
    public static ICombatParticipant ModificationOriginalTarget
    {
        get
        {
            ICombatParticipant modTarget = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null )
            {
                modTarget = activeMod.Target;
            }
            return modTarget;
        }
    }

    [ActionCapture(Note = "The current location of the target of the StatMod that is currenty being evaluated.", Category = "General")]
    public static Region ModificationTargetCurrentLocation
    {
        get
        {
            Region modLocation = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null && activeMod.CurrentTarget != null)
            {
                modLocation = activeMod.CurrentTarget.CurrentLocation;
            }
            return modLocation;
        }
    }

    /// <summary>
    /// The as cast yields null for any target that is not an Ability, so the earlier null check
    /// only skips the cast.
    /// </summary>
    [ActionCapture(Note = "The target of the StatMod that is currenty being evaluated IF that target is an ability, otherwise NULL.", Category = "General")]
    public static Ability ModificationTargetAbility
    {
        get
        {
            Ability modTarget = null;
            ICombatParticipant failSafe = ModificationTarget;
            if (failSafe != null)
            {
                modTarget = (failSafe as Ability);
            }
            return modTarget;
        }
    }

    /// <summary>
    /// Reads activeMod.Target, the same member that ModificationOriginalTarget reads.
    /// </summary>
    [ActionCapture(Note = "The Owner of the StatMod that is currently being evaluated.", Category = "General")]
    public static ICombatParticipant ModificationOwner
    {
        get
        {
            ICombatParticipant modTarget = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null )
            {
                modTarget = activeMod.Target;
            }
            return modTarget;
        }
    }

    [ActionCapture(Note = "The Ability that created the StatMod that is currently being evaluated.", Category = "General")]
    public static Ability ModificationSource
    {
        get
        {
            Ability source = null;
            Modification activeMod = ActiveModification;
            if( activeMod != null )
            {
                source = activeMod.Source;
            }
            return source;
        }
    }

    /// <summary>
    /// Climbs the Parent chain as far as the participant type needs to reach a golem; each step
    /// casts with as, so any node that is not a Golem ends in null.
    /// </summary>
    [ActionCapture(Note = "The Golem most closely associated to the current modification target.", Category = "General")]
    public static Golem ModificationTargetGolem
    {
        get
        {
            ICombatParticipant modTarget = ModificationTarget;
            if( modTarget != null)
            {
                // Invalid and unknown participant types share the default branch and give null.
                switch( modTarget.ParticipantType )
                {
                    case ParticipantType.ParticipantType_Invalid:
                    default:
                        return null;
                    case ParticipantType.ParticipantType_Golem:
                    case ParticipantType.ParticipantType_Region:
                    case ParticipantType.ParticipantType_Construct:
                        return modTarget as Golem;
                    case ParticipantType.ParticipantType_Knight:
                        return modTarget.Parent as Golem;
                    case ParticipantType.ParticipantType_Ability:
                        // An ability owned by a knight or relic sits two levels below the golem,
                        // so the grandparent is used; any other ability is taken to hang directly
                        // on the golem.
                        if( modTarget.Parent is Knight || modTarget.Parent is Relic)
                        {
                            return modTarget.Parent.Parent as Golem;
                        } 
                        else
                        {
                            return modTarget.Parent as Golem;
                        }
                }
            }
            return null;
        }
    }

    /// <summary>
    /// Computes damage, decides hit or miss, records damage history, applies damage and sets the
    /// success flag on the current target info. Its reads of ToHit and PrimaryDieRoll both go
    /// through the same TargetInfo, so the roll used here is the one stored for this resolution.
    /// </summary>
    [ActionCapture(Note = "This applies damage based on a successful attack (includes armor and crit chance).", Category = "Verb")]
    public static void AttackGolem(int amount)
    {
        if (TargetInfo == null)
        {
            log.Error("Attack Golem called with no targeting info present");
            return;
        }
        var ability = TargetInfo.ActiveAbility;
        var activeGolem = TargetInfo.ActiveGolem;
        var targetGolem = TargetGolem;
        var toHit = ToHit;
        var rollResult = PrimaryDieRoll();
        // Damage is (amount + bonus) * multiplier, cut to an int and clamped at zero. For example,
        // amount 4, bonus 1 and multiplier 1.5 give 7.5, which becomes 7; a negative total becomes
        // 0.
        int damage = Mathf.Clamp((int)((amount + ability.damageBonus.Current) * ability.damageMod.Current), 0, int.MaxValue);
        int attackResult = 0;
        log.Info("ATTACKING GOLEM " + targetGolem + " for amount " + damage + " with roll " + rollResult + " with chance of " + toHit);

        // Auto-hit abilities skip every check, including the null target check, so they go to
        // damage with whatever TargetGolem is.
        bool result = true;
        if (!ability.AutoHit)
        {
            // A miss happens on a missing target, a failed affiliation check between the ability
            // and the two golems, or a failed die roll against toHit; the checks stop at the first
            // failure.
            if (targetGolem == null || !GolemUtils.CheckAbilityAffiliation(ability, activeGolem, targetGolem) || !Rules.CheckDieRollSuccess(ability, activeGolem, targetGolem, rollResult, toHit))
            {
                result = false;
            }
        }

        if (result)
        {
            // History stays null when the current target info has no damage history, and
            // Rules.GetAttackDamage receives that null.
            TargetingInfo.DamageHistory history = null;
            if (TargetInfo.CurrentTargetInfo != null && TargetInfo.CurrentTargetInfo.damageHistory != null)
            {
                history = TargetInfo.CurrentTargetInfo.damageHistory;
                // damageBase adds up across calls on the same history, so two hits of 3 record 6;
                // it stores the raw amount before bonus and multiplier, which are stored
                // separately as history strings.
                if (history.historyDouble.ContainsKey("damageBase"))
                {
                    history.historyDouble["damageBase"] += amount;
                }
                else
                {
                    history.historyDouble["damageBase"] = amount;
                }
                history.historyString["damageBonus"] = ability.damageBonus.History();
                history.historyString["damageMod"] = ability.damageMod.History();
            }
            // Armor is ignored when the attacking golem says so for the ability's current keyword;
            // the final figure from Rules, not the clamped damage, is what the target loses.
            attackResult = Rules.GetAttackDamage(activeGolem, targetGolem, damage, rollResult, toHit, activeGolem.AttackIgnoresArmor(ability.abilityKeyword.Current), history);
            log.Info("Attack SUCCESS " + attackResult);

            GolemUtils.DamageGolem(targetGolem, attackResult);
            TargetInfo.CurrentTargetInfo.success = true;
        }
        else
        {
            log.Info("Attack FAILURE");
            attackResult = 0;
            TargetInfo.CurrentTargetInfo.success = false;
        }
    }

    /// <summary>
    /// The mana argument is not read; the amount gathered comes from the region's CollectMana and
    /// goes to the active knight's army.
    /// </summary>
    [ActionCapture(Note = "This attempts to gather mana from a region.", Category = "Verb")]
    public static void GatherMana(int mana)
    {
        if (TargetInfo == null)
        {
            log.Warn("GatherMana was called with no Targeting Info present");
            return;
        }
        var activeKnight = TargetInfo.ActiveKnight;
        
		var golem = TargetInfo.ActiveKnight.Golem;
        var region = golem.CurrentLocation;
        var army = activeKnight.Army;

        // The well is spared if the golem or any one of its knights carries the skip flag; the
        // lambda only ever sets the flag to true, never back to false.
        bool dontDepleteWell = golem.HasStatusFlag(StatusFlags.StatusFlags_SkipManaWellDepletion);
		
		golem.ForEachKnight((Knight k) => 
		{
            if (k.HasStatusFlag(StatusFlags.StatusFlags_SkipManaWellDepletion))
            {
                dontDepleteWell =  true;
            }
		});
        
        // CollectMana gets the golem's class and the spare flag, and what it returns is added to
        // the army unchanged.
        var feMana = region.CollectMana(golem.golemClass, dontDepleteWell);
		army.ModifyMana(feMana);
	}
    
    /// <summary>
    /// Only records the value on DebugModule; this method rolls nothing itself.
    /// </summary>
    [ActionCapture(Note = "Sets the next die roll to a specific value, overriding the automatic die roll.", Category = "Verb")]
    public static void SetNextDieRoll(int roll)
    {
        DebugModule.DesiredNextDieRollValue = roll;
    }
    
    /// <summary>
    /// Adds mana to the target's army and writes one tracker event with the amount as text. It uses
    /// the cached model field directly, so Model must have been read at least once before.
    /// </summary>
    [ActionCapture(Note = "Just adds a raw amount of mana.", Category = "Verb")]
    public static void AddMana(ICombatParticipant target, int mana)
    {
        target.Army.ModifyMana(mana);
        model.Tracker.WriteSingleEvent("mg", "mgo", mana.ToString());
    }


    /// <summary>
    /// Builds the region effect for a blessing or curse ability and plays its sound. A region that
    /// already has the same kind of effect gets nothing new, and an ability that is neither a
    /// blessing nor a curse does nothing.
    /// </summary>
    public static void AutoCreateBlessingCurseEffect()
    {
        Region region = TargetRegion;
        if (region == null)
        {
            log.Warn("Cannot create BlessingCurseEffect with null TargetRegion");
            return;
        }
        if (ActiveAbility == null)
        {
            log.Warn("Cannot create BlessingCurseEffect with null ActiveAbility");
            return;
        }
        // A blessing on a region with no curse gets its own effect; a blessing on a cursed region
        // gets the combined effect, which later replaces the curse effect.
        if (ActiveAbility.type == AbilityType.AbilityType_Blessing && region.GameRep.BlessingEffect == null)
        {
            SoundManager.PlaySound(SoundConstants.SFX_BLESSING_ACTIVATED_2);
            // The representation stays hidden until the FXCallback fires; the callback then shows
            // it and disables itself so it cannot fire twice.
            if (region.GameRep.CurseEffect == null)
            {
                region.GameRep.BlessingEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/fx_Blessing", typeof(GameObject))) as GameObject;
                region.GameRep.BlessingEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_blessing", typeof(GameObject))) as GameObject;
                var fx = region.GameRep.BlessingEffect.GetComponent<FX>();
                if (fx != null)
                {
                    fx.Representation.SetActive(false);
                }
                var callback = region.GameRep.BlessingEffect.GetComponent<FXCallback>();
                if (callback != null)
                {
                    callback.SetCallback(() =>
                        {
                            fx.Representation.SetActive(true);
                            callback.enabled = false;
                        });
                }
            }
            else
            {
                // The combined effect is stored in BlessingCurseEffect, not BlessingEffect, so
                // after this branch the region's BlessingEffect field remains null.
                region.GameRep.BlessingCurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/fx_Blessing", typeof(GameObject))) as GameObject;
                region.GameRep.BlessingCurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_blessingCurse", typeof(GameObject))) as GameObject;
                var fx = region.GameRep.BlessingCurseEffect.GetComponent<FX>();
                if (fx != null)
                {
                    fx.Representation.SetActive(false);
                }
                var callback = region.GameRep.BlessingCurseEffect.GetComponent<FXCallback>();
                if (callback != null)
                {
                    // After 2.5 seconds the callback destroys the old curse effect, clears its
                    // field and reveals the combined effect, so the two never show together.
                    callback.SetDuration(2.5f);
                    callback.SetCallback(() =>
                        {
                            UnityEngine.Object.Destroy(region.GameRep.CurseEffect);
                            region.GameRep.CurseEffect = null;
                            fx.Representation.SetActive(true);
                            callback.enabled = false;
                        });
                }
            }
        }
        else if (ActiveAbility.type == AbilityType.AbilityType_Curse && region.GameRep.CurseEffect == null)
        {
            // Mirrors the blessing branch with the roles swapped; the combined case waits 3
            // seconds and then removes the blessing effect.
            SoundManager.PlaySound(SoundConstants.SFX_CURSE_ACTIVATED_2);
            if (region.GameRep.BlessingEffect == null)
            {
                region.GameRep.CurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/fx_Curse", typeof(GameObject))) as GameObject;
                region.GameRep.CurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_curse", typeof(GameObject))) as GameObject;
                var fx = region.GameRep.CurseEffect.GetComponent<FX>();
                if (fx != null)
                {
                    fx.Representation.SetActive(false);
                }
                var callback = region.GameRep.CurseEffect.GetComponent<FXCallback>();
                if (callback != null)
                {
                    callback.SetCallback(() =>
                    {
                        fx.Representation.SetActive(true);
                        callback.enabled = false;
                    });
                }
            }
            else
            {
                region.GameRep.BlessingCurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/fx_Curse", typeof(GameObject))) as GameObject;
                region.GameRep.BlessingCurseEffect = UnityEngine.Object.Instantiate(Resources.Load("VFX/grid_fx_blessingCurse", typeof(GameObject))) as GameObject;
                var fx = region.GameRep.BlessingCurseEffect.GetComponent<FX>();
                if (fx != null)
                {
                    fx.Representation.SetActive(false);
                }
                var callback = region.GameRep.BlessingCurseEffect.GetComponent<FXCallback>();
                if (callback != null)
                {
                    callback.SetDuration(3f);
                    callback.SetCallback(() =>
                    {
                        UnityEngine.Object.Destroy(region.GameRep.BlessingEffect);
                        region.GameRep.BlessingEffect = null;
                        fx.Representation.SetActive(true);
                        callback.enabled = false;
                    });
                }
            }
        }

    }

	/// <summary>
	/// Forwards the new effect to the model; Model throws instead of returning null, so the guard
	/// never skips the call.
	/// </summary>
	public static void FlagNewStatusEffectCreated(StatusEffect effect)
    {
        GameModel gameModel = Model;
        if (gameModel != null)
		{
			gameModel.FlagStatusEffectCreated(effect);
		}
	}
	
	/// <summary>
	/// Every mana well verb here returns quietly when the region has no well, but each reads
	/// region.ManaWell first, so a null region throws.
	/// </summary>
	[ActionCapture(Note = "Disables the mana well in a region, if applicable.", Category = "Verb")]
	public static void DisableManaWell(Region region)
	{
		if (region.ManaWell == null)
		{ 
			return;
		}
		
		region.ManaWell.SetState(ManaWell.ManaWellState.ManaWellState_Off);
	}
	
	/// <summary>
	/// Resets the well's state and then rebuilds the region's mana visuals, in that order, so the
	/// visuals show the reset state.
	/// </summary>
	[ActionCapture(Note = "Resets the mana well in a region to it's initial, map-start state.", Category = "Verb")]
	public static void ResetManaWell(Region region)
	{
		if (region.ManaWell == null)
		{ 
			return;
		}
		
		region.ManaWell.ResetManaWell();
		region.GameRep.InitializeMana();
	}
	
	[ActionCapture(Note = "Directly set a mana well's size. Either off (0), small (1), or large (2).", Category = "Verb")]
	public static void SetManaWellSize(Region region, int size)
	{
		if (region.ManaWell == null)
		{ 
			return;
		}
		
		// The int is cast straight to the enum; a C# enum cast does not validate, so values other
		// than 0, 1 and 2 reach SetState unchanged.
		region.ManaWell.SetState((ManaWell.ManaWellState)size);
	}
	
	[ActionCapture(Note = "Upgrades a mana well 1 step. Goes Off->Small->Large. Mana is NOT gathered.", Category = "Verb")]
	public static void UpgradeManaWell(Region region)
	{
		if (region.ManaWell == null)
		{ 
			return;
		}
		
		region.ManaWell.UpgradeManaWell();
	}

	[ActionCapture(Note = "Degrades a mana well 1 step. Goes Large->Small->Off. Mana is NOT gathered.", Category = "Verb")]
	public static void DegradeManaWell(Region region)
	{
		if (region.ManaWell == null)
		{ 
			return;
		}
		region.ManaWell.DegradeManaWell(true);
	}
	
	/// <summary>
	/// Returns early when the region already has a well or is water, so an existing well is never
	/// replaced. The new well starts large, active, visible and able to degrade.
	/// </summary>
	[ActionCapture(Note = "Creates a new mana well on the target region, with the specified amount of mana for each side. Assumes that it starts on large.", Category = "Verb")]
	public static void CreateManaWell(Region region, int largeMana, int smallMana)
	{
	    if (region.ManaWell != null)
		{
		return;
		}
		//make sure the region is complete (don't create a mana well where the golem can't go)
		if (region.CurrentTerrainType == TerrainType.TerrainType_Shallows || region.CurrentTerrainType == TerrainType.TerrainType_Deeps)
		{
			log.Warn("Cannot place mana well in water!");
			return;
		}
		
		// position is the region's own map index, so the rule always describes the region it is
		// attached to.
		ManaDistributionRule rule = new ManaDistributionRule{
			manaState = ManaWell.ManaWellState.ManaWellState_Large,
			largeSideMana = largeMana,
			isActive = true,
			position = region.mapIndex,
			smallSideMana = smallMana,
			visibleAtStart = true,
			wellDegrades = true,
		};

        // The sound plays before the well is attached, and it plays whenever a well is created.
        SoundManager.PlaySound(SoundConstants.SFX_MANA_WELL_SUCCESS_00);
		region.setManaWell(rule);
	}
	
	/// <summary>
	/// Adding sets or replaces this army's rule; removing takes out only this army's rule. The
	/// model's capture list is updated so it holds only regions that still have capture data.
	/// </summary>
	[ActionCapture(Note = "Sets a region as a capture point", Category = "Verb")]
	public static void SetRegionAsCapturePoint(Region region, bool isCapturePoint, int armyIndex, int captureVP)
	{ 		
		if (region == null)
		{
			log.Warn("SetRegionAsCapturePoint got a null region!");
			return;
		}
		// The contains check keeps the region from being listed twice when a second army's rule is
		// added to it.
		if (isCapturePoint)
		{
			// get the requested capture rule ready
			CaptureRule ruleReady = new CaptureRule();
			ruleReady.applicableArmyIdx = armyIndex;
			ruleReady.generalVP = captureVP;
			
			//make sure this is on the model's list of locations
			if (!(Model.AllCaptureLocations.Contains(region)))
			{
				Model.AllCaptureLocations.Add(region);
			}
			// add / replace the capture rule
			region.CaptureData.AddCaptureRule(ruleReady);
			region.SetAsCaptureZone(region.CaptureData);
		} 
		else
		{
			CaptureZone formerZone = region.CaptureData;
			// remove the capture rule, including its vp modifiers
			region.CaptureData.RemoveCaptureRuleForArmy(armyIndex);
			// apply the changes to the game rep
			region.SetAsCaptureZone(region.CaptureData);


			// The region leaves the model's capture list only when formerZone has no capture data
			// left, so other armies' rules keep it listed.
			if (formerZone.captureData.Length < 1)
			{
				// remove ourselves from the allCaptureLocations
				Model.AllCaptureLocations.Remove(region);
			}
		}
	}
	
	/// <summary>
	/// The location is built from the region's map index and army index with empty strings for its
	/// two text parts, and is passed for both adding and removing.
	/// </summary>
	[ActionCapture(Note = "Sets a region as a deploymentZone", Category = "Verb")]
	public static void SetRegionAsDeploymentZone(Region region, bool isDeploymentZone, int armyIndex)
	{		
		if (region == null)
		{
			log.Warn("SetRegionAsDeploymentZone got a null region!");
			return;
		}
		
        DeploymentLocation dpLoc = new DeploymentLocation(region.mapIndex.x, region.mapIndex.y, armyIndex, string.Empty, string.Empty);
		region.SetAsDeploymentZone(isDeploymentZone, dpLoc);
		
		//keep the model's deployment zone tracking list in sync
		if (isDeploymentZone)
		{
			// The contains check prevents duplicates; removing a region that is not listed is a
			// no-op, since List.Remove then returns false.
			if (!(Model.AllDeploymentZones.Contains(region)))
			{
				Model.AllDeploymentZones.Add(region);
			}
		} else {
		    Model.AllDeploymentZones.Remove(region);
		}
	}

	/// <summary>
	/// Sets the region's marker with the given army index and lists the region once in the model's
	/// marker list, which is what RemoveAllObjectiveMarkersForArmy walks.
	/// </summary>
	[ActionCapture(Note = "Adds an objective marker to a region, color coded by army", Category = "Verb")]
	public static void AddObjectiveMarker(Region region, int armyIndex )
	{	if (region == null)
		{
			log.Warn("AddObjectiveMarker got a null region!");
			return;
		}
		
        DeploymentLocation dpLoc = new DeploymentLocation(region.mapIndex.x, region.mapIndex.y, armyIndex, string.Empty, string.Empty);
		// apply the changes to the game rep
		region.SetObjectiveMarker(true, dpLoc);

		//tie into the board wide list of location for setup clean-up
		if (!(Model.AllObjectiveMarkers.Contains(region)))
		{
			Model.AllObjectiveMarkers.Add(region);
		}
	}
	
	/// <summary>
	/// Clears the marker using the region's current marker data, then drops the region from the
	/// model's list.
	/// </summary>
	[ActionCapture(Note = "Removes an objective marker from a region", Category = "Verb")]
	public static void RemoveObjectiveMarker(Region region)
	{		
		if (region == null)
		{
			log.Warn("RemoveObjectiveMarker got a null region!");
			return;
		}

		// apply the changes to the game rep
		region.SetObjectiveMarker(false, region.ObjectiveMarkerData);
		
		//tie into the board wide list of location for setup clean-up
		Model.AllObjectiveMarkers.Remove(region);
	}

	/// <summary>
	/// Marked regions are gathered first and removed afterwards, because RemoveObjectiveMarker
	/// removes entries from the same list the loop walks, which would shift indices and skip
	/// regions.
	/// </summary>
	[ActionCapture(Note = "Removes all objective markers for a given army. Set armyIndex to -1 to remove all markers", Category = "Verb")]
	public static void RemoveAllObjectiveMarkersForArmy(int armyIndex)
	{
		List<Region> regionsToUnmark = new List<Region>(); 
		// Null entries in the model's list are skipped rather than removed; what -1 matches is
		// decided by ContainsArmy.
		for (int i = 0; i < Model.AllObjectiveMarkers.Count; i++)
		{
			Region region = Model.AllObjectiveMarkers[i];
			if (region != null)
			{
				if (region.ObjectiveMarkerData.ContainsArmy(armyIndex))
				{
					regionsToUnmark.Add(region);
				}
			}
		}
		// Drains the gathered list from the front, one removal per region.
		while (regionsToUnmark.Count > 0)
		{
			Region inRegion  = regionsToUnmark[0];
			regionsToUnmark.RemoveAt(0);
			GameModelAccessors.RemoveObjectiveMarker(inRegion);	
		}
	}

    /// <summary>
    /// For every ability of every ancient one in the target's army, builds a modification that sets
    /// ManaCostBonus to amount and runs it against that ability at once. A null target or no
    /// targeting info makes it do nothing.
    /// </summary>
    [ActionCapture(Note = "This applies a mana cost modifier to all abilities on all ancient ones for a given unit's army. To reduce the mana cost, the amount should be negative.", Category = "Verb")]
    public static void ModifyAncientOneManaCosts(ICombatParticipant target, int amount, int duration)
    {
        if (target == null)
        {
            return;
        }
        if (TargetInfo == null)
        {
            log.Warn("ModifyAncientOneManaCosts was called with no TargetingInfo");
            return;
        }
        // This local hides the static field and is the target's own model, which is the model
        // whose targeting stack is pushed and popped below.
        var model = target.ActiveModel;
        var sourceAbility = TargetInfo.ActiveAbility;
        target.Army.ForEachAncientOne((AncientOne ao) =>
        {
            for (int i = 0; i < ao.AbilityCount; i++)
            {
                Ability ability = ao.Abilities[i];
                // Shows the effect in its name; for example, an ability named Strike with amount
                // -1 and duration 2 gets "Strike: (ManaCostBonus Set -1 for 2 rounds)".
                var name = string.Format("{0}: ({1} {2} {3} for {4} rounds)", ability.Name, "ManaCostBonus", "Set", amount, duration);
                var mod = new Modification(sourceAbility, sourceAbility, "ManaCostBonus", amount, Operation.Operation_Set, StatModCategory.STACKING_CATEGORY_NONE, -1);
                // A positive amount raises costs, so it counts as a debuff; zero or negative
                // counts as a buff.
                var effectType = (amount > 0) ? StatusEffectType.StatusEffectType_Debuff : StatusEffectType.StatusEffectType_Buff;
                mod.Initialize(name, ability, duration, CurrentActiveArmy, StatusEffectAges.StatusEffectAges_Automatic, effectType, string.Empty);
                mod.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate);
				FlagNewStatusEffectCreated(mod);
                // A temporary targeting info aimed at this ability is pushed so the modification's
                // run sees the ability as its target; it is removed right after the run so the
                // caller's targeting is restored.
                var newInfo = new TargetingInfo(model, sourceAbility, 0);
                newInfo.SetTarget(ability, true);
                model.PushTargetingInfo(newInfo);
                var invocation = new ActionInvocation(model.Environment, mod);
                invocation.RunImmediate();
                model.RemoveTargetingInfo(newInfo);
            }
        });
    }

    /// <summary>
    /// Peek leaves the trigger in the scenario's collection; null means no trigger is running.
    /// </summary>
    [ActionCapture(Note = "Gets the actively executing Scenario Trigger, if there is one.", Category = "Verb")]
    public static ScenarioTrigger ActiveTrigger()
    {
        if( Model.activeScenario.activeTriggers.Count > 0)
        {
            return Model.activeScenario.activeTriggers.Peek();
        }
        else
        {
            return null;
        }
    }
    
    /// <summary>
    /// Clears the fired flag of the running trigger so it can fire again; with no running trigger
    /// it does nothing.
    /// </summary>
    [ActionCapture(Note = "Retains the executing trigger, so that it can fire again.", Category = "Verb")]
    public static void RetainTrigger()
    {
        var activeTrigger = GameModelAccessors.ActiveTrigger();
        if( activeTrigger != null)
        {
            activeTrigger.ResetFiredFlag();
        }
    }

    /// <summary>
    /// An unknown name gives a null trigger and nothing runs; a found trigger runs at once, not on
    /// the next scenario update.
    /// </summary>
    [ActionCapture(Note = "Manually fires the specified trigger.", Category = "Verb")]
    public static void FireManualTrigger(string triggerName)
    {
        if (Model == null)
        {
            return;
        }
        // The lookup goes through activeScenario, so an active scenario is required.
        var manualTrigger = Model.activeScenario.GetTriggerByName(triggerName);
        if (manualTrigger != null)
        {
            var action = new ActionInvocation(Model.Environment, manualTrigger);
            action.RunImmediate();
        }
    }

    /// <summary>
    /// Each write passes the local network player's guid along with the value.
    /// </summary>
    [ActionCapture(Note = "Sets an int scenario variable with the given name and value.", Category = "Verb")]
    public static void SetScenarioIntVar(string varName, int val)
    {
        Model.SetScenarioIntVar(varName, val, Network.player.guid);
    }
    
    [ActionCapture(Note = "Gets an int scenarioVar with the given name. Ints default to 0 if they're not already defined.", Category = "Verb")]
    public static int GetScenarioIntVar(string varName)
    {
        return Model.GetScenarioIntVar(varName);
    }
    
    /// <summary>
    /// A read followed by a write; for example, a stored 3 with val -5 becomes -2.
    /// </summary>
    [ActionCapture(Note = "Modifies an existing variable by the specified amount.", Category = "Verb")]
    public static void ModifyScenarioIntVar(string varName, int val)
    {
        int oldVal = Model.GetScenarioIntVar(varName);
        Model.SetScenarioIntVar(varName, oldVal+val, Network.player.guid);
    }
    
    [ActionCapture(Note = "Sets a string scenario variable with the given name and value.", Category = "Verb")]
    public static void SetScenarioStringVar(string varName, string val)
    {
        Model.SetScenarioStringVar(varName, val, Network.player.guid);
    }
    
    [ActionCapture(Note = "Gets a string scenarioVar with the given name. Strings default to an empty string if they're not already defined.", Category = "Verb")]
    public static string GetScenarioStringVar(string varName)
    {
        return Model.GetScenarioStringVar(varName);
    }
    
    /// <summary>
    /// Compares the stored value on the left against comparisonVal; for example, stored 3 with
    /// comparisonVal 5 and LessThan gives true. An evaluation type not listed here gives false.
    /// </summary>
    [ActionCapture(Note = "Compare a scenario variable integer", Category = "Verb")]
    public static bool CompareScenarioIntVar(string varName, int comparisonVal, EvaluationType comparison)
    {
        var currentVal = Model.GetScenarioIntVar(varName);
        switch (comparison)
        {
            case EvaluationType.EvaluationType_LessThan:
                return currentVal < comparisonVal;
            case EvaluationType.EvaluationType_LessThanEqualTo:
                return currentVal <= comparisonVal;
            case EvaluationType.EvaluationType_EqualTo:
                return currentVal == comparisonVal;
            case EvaluationType.EvaluationType_NotEqualTo:
                return currentVal != comparisonVal;
            case EvaluationType.EvaluationType_GreaterThan:
                return currentVal > comparisonVal;
            case EvaluationType.EvaluationType_GreaterThanEqualTo:
                return currentVal >= comparisonVal;
        }
        return false;
    }

    /// <summary>
    /// Only NotEqualTo inverts; every other type, including ordering types, is treated as equality.
    /// caseInsensitive is passed as string.Compare's ignoreCase flag, so "Red" and "red" match only
    /// when it is true.
    /// </summary>
    [ActionCapture(Note = "Compare a scenario variable string, Case sensitive or not", Category = "Verb")]
    public static bool CompareScenarioStringVar(string varName, string comparisonVal, EvaluationType comparison = EvaluationType.EvaluationType_EqualTo, bool caseInsensitive = false)
    {
        var currentVal = Model.GetScenarioStringVar(varName);
        switch (comparison)
        {
            case EvaluationType.EvaluationType_EqualTo:
            default:
        		if ( string.Compare(currentVal, comparisonVal, caseInsensitive) == 0)
        		{
        			return true;
        		}
        		else
        		{
        			return false;
        		}
            case EvaluationType.EvaluationType_NotEqualTo:
        		if ( string.Compare(currentVal, comparisonVal, caseInsensitive) == 0)
        		{
        			return false;
        		}
        		else
        		{
        			return true;
        		}
        }
    }
	[ActionCapture(Note = "Generates a random int between min and max, inclusive", Category = "General")]
	public static int GenerateRandomInt(int min, int max)
	{
		// Unity's int Range excludes its upper bound, so max + 1 makes max reachable; min 1 and
		// max 6 give values from 1 to 6.
		return UnityEngine.Random.Range(min, max + 1);
	}

	/// <summary>
	/// Unity's float Range includes both bounds, so no adjustment is needed here.
	/// </summary>
	[ActionCapture(Note = "Generates a random float between min and max, inclusive", Category = "General")]
	public static float GenerateRandomFloat(float min, float max)
	{
		return UnityEngine.Random.Range(min, max);
	}

	[ActionCapture(Note = "PREVIEW: Return the last golem we viewed info for.", Category = "General")]
	public static Golem LastGolemSelected
	{
	    get
	    {
            var gameModel = Model;
		    if (gameModel != null)
		    {
                return gameModel.LastGolemSelected;
		    }
		    return null;
	    }
	}
	
	/// <summary>
	/// Both lookups below forward to the model; a miss returns whatever GameModel returns.
	/// </summary>
	[ActionCapture(Note = "Gets a Golem from the specified PID. Returns null if the PID doesn't match a golem in the game.", Category = "General")]
	public static Golem GetGolemFromPID(int pid)
	{
        var gameModel = Model;
		if (gameModel != null)
		{
            return gameModel.GetGolem(pid);
		}
		return null;
	}
	
	[ActionCapture(Note = "Gets an Army from the specified Index. Returns null if the Index is out of range.", Category = "General")]
	public static Army GetArmyByIndex(int idx)
	{
        var gameModel = Model;
		if (gameModel != null)
		{
            return gameModel.GetArmyByIndex(idx);
		}
		return null;
	}
	
	[ActionCapture(Note = "Returns the last mana well that was gathered from.", Category = "General")]
	public static ManaWell LastManaWellUsed
	{
	    get {
			var gameModel = Model;
			if (gameModel != null)
			{
				return gameModel.LastManaWellUsed;
			}
			return null;
		}
	}
	
	/// <summary>
	/// A null region writes nothing, so both variables keep their old values.
	/// </summary>
	[ActionCapture(Note = "Saves the coordinates of the passed in region to the two scneario variables specified.", Category = "Verb")]
	public static void StoreRegionCoordinates(Region region, string XVar, string ZVar)
	{
		if (region == null)
			return;
		
		// The map index's y component is the board's z coordinate, which matches
		// RegionAtCoordinates and CheckRegionCoordinates.
		SetScenarioIntVar(XVar, region.mapIndex.x);
		SetScenarioIntVar(ZVar, region.mapIndex.y);
	}

	/// <summary>
	/// Moves the golem by using its first move ability through the model's UseAbility. It returns
	/// false only for a null golem or, when enforcement is on, a null or invalid region; after that
	/// it returns true whatever the ability did.
	/// </summary>
	[ActionCapture(Note = "Tries to move a golem to the specified region. Returns false if the move fails.", Category = "Verb")]
	public static bool TeleportGolem(Golem golem, Region region, bool enforceValidRegion)
	{
		if (golem == null)
			return false;
		if (enforceValidRegion)
		{
		    if(region == null || region.CurrentTerrainType == TerrainType.TerrainType_Invalid)
			{
			   return false;
			}
		}
		var model = Model;
		// Assumes the golem has at least one move ability; an empty list throws here.
		var moveAbility = golem.AllMoveAbilities()[0];
		// A null region is sent as the map's invalid region, which is how a golem is taken off the
		// board.
		int pid = (region == null) ? model.activeMap.invalidRegion.PID : region.PID;
		model.UseAbility(golem.PID, moveAbility.PID, pid, 100, false, true, Network.player.guid);
		if (region == null)
		{
			golem.GameRep.SetActive(false);
		}
		return true;
	}
	
	/// <summary>
	/// Teleports with enforcement off, so the only failure is a null golem; on success the golem is
	/// marked evacuated, hidden and the game UI branch is reset.
	/// </summary>
	[ActionCapture(Note = "Removes a golem from the board without killing them. They are still considered alive, but unspawned and unavailable.", Category = "Verb")]
	public static bool DespawnGolem(Golem golem)
	{
		var success = TeleportGolem(golem, null, false);
		if(success) 
		{
			golem.MyDeploymentState = DeploymentState.DeploymentState_Evacuated;
			golem.GameRep.SetActive(false);
			// Resets the game branch of the UI root so the UI stops showing the removed golem.
			GetGameRootHelper.GetGameRoot(UIManager.Instance.Root).ResetGameBranch(true);
			return true;
		}
		log.Warn ("DespawnGolem failed to teleport golem to null!");
		return false;
	}


	[ActionCapture(Note = "Pass a null region to triggers that take Regions as a parameter", Category = "Verb")]
	public static Region NullRegion()
	{
		return null;
	}

	/// <summary>
	/// Regions are looked up by map coordinates; the variable form reads both coordinates from
	/// scenario int vars first.
	/// </summary>
	[ActionCapture(Note = "Returns a specific region.", Category = "Verb")]
	public static Region RegionAtCoordinates(int x, int z)
	{
		return Model.GetRegion(x, z, false);
	}

	[ActionCapture(Note = "Returns a specific region.", Category = "Verb")]
	public static Region RegionAtVariableCoordinates(string xVar, string zVar)
	{
		var x = Model.GetScenarioIntVar(xVar);
		var z = Model.GetScenarioIntVar(zVar);
		return Model.GetRegion(x, z, false);
	}

	[ActionCapture(Note = "Checks whether the specified region is the region at the given coordinates.", Category = "Verb")]
	public static bool CheckRegionCoordinates(Region region, int x, int z)
	{
		if (region == null)
			return false;
		return region.mapIndex.x == x && region.mapIndex.y == z;
	}
	
	/// <summary>
	/// Checks the model's last OID read for an exact match.
	/// </summary>
	[ActionCapture(Note = "Checks whether the last OID scan was a particular value.", Category = "Verb")]
	public static bool CheckLastScan(int checkVal)
	{
		return Model.LastOIDRead == checkVal;
	}

    /// <summary>
    /// Any type other than NotEqualTo is treated as equality; a null army or region returns false
    /// for both types.
    /// </summary>
    [ActionCapture(Note = "Checks whether the last OID scan was a particular value.", Category = "Verb")]
    public static bool CheckIfArmyControlsRegion(Army army, Region region, EvaluationType comparison = EvaluationType.EvaluationType_EqualTo)
    {
        if (region == null || army == null)
            return false;
        var regionArmy = region.GetControllingArmy();
        switch (comparison)
        {
            case EvaluationType.EvaluationType_EqualTo:
            default:
                return regionArmy == army;
            case EvaluationType.EvaluationType_NotEqualTo:
                return regionArmy != army;
        }
    }
	
	/// <summary>
	/// A null region returns false for any checkValue, so passing false does not ask whether the
	/// region is missing.
	/// </summary>
	[ActionCapture(Note = "Returns whether the region is flagged as a deployment zone", Category = "Verb")]
	public static bool CheckRegionIsDeploymentZone(Region region, bool checkValue)
	{
		if (region == null)
			return false;
		return region.IsDeploymentZone == checkValue;
	}
	
	[ActionCapture(Note = "Returns whether the region is flagged as a capture zone", Category = "Verb")]
	public static bool CheckRegionIsCaptureZone(Region region, bool checkValue)
	{
		if (region == null)
			return false;
		return region.IsCapturePoint == checkValue;
	}
	
	[ActionCapture(Note = "Returns whether the region contains a mana well", Category = "Verb")]
	public static bool CheckRegionIsManaWell(Region region, bool checkValue)
	{
		if (region == null)
			return false;
		// != and == share precedence and group left to right, so this is (ManaWell != null) ==
		// checkValue.
		return region.ManaWell != null == checkValue;
	}
	
	[ActionCapture(Note = "TEMP TEST LOG. PASS IN SOME TEXT!", Category = "Verb")]
	public static void TestLog(string str)
	{
      log.Warn("TestLog: " + str);
	}

    /// <summary>
    /// Forwards the code to the model, which handles the filtering.
    /// </summary>
    [ActionCapture(Note = "Sets an OID code that the gameModel will specifically listen for. This will disregard ALL other scans apart from the one set. Once it receives the code, the filter clears itslef.", Category = "Verb")]
    public static void SetOIDFilter(int val)
    {
        Model.SetFilterOID(val);
    }

	/// <summary>
	/// Adds a small popup straight to the UI root; unlike encounter popups, it is not tracked and
	/// CloseScenarioPopups does not close it.
	/// </summary>
	[ActionCapture( Note = "Shows the basic text-only popup.", Category = "Verb" )]
	public static void ShowTextPopup( string str )
	{
		UIManager.Instance.Root.AddChild( Popup.CreateMe( null, str, null, null, Popup.PopupSize.Small, true ) );
	}

	/// <summary>
	/// Only logs an error; no popup is shown.
	/// </summary>
	[ActionCapture( Note = "Shows a full-screen popup with the specified image and accompanying text.", Category = "Verb" )]
	public static void ShowImagePopup( string backgroundName, string imageName, string title, string bodyText )
	{
		log.Error("DEPRECATED");
	}

	/// <summary>
	/// The popup is both listed in the model's scenario popups and attached to the game screen
	/// branch; the list is what lets CloseScenarioPopups find and pool it later.
	/// </summary>
	[ActionCapture( Note = "Shows an encounter popup with an image, text, optional responses, and optional camera focus points.", Category = "Verb" )]
	public static void ShowEncounterPopup( string imageName, string title, string bodyText, string response1, string response1Action, string response2, string response2Action,
			Region focus1 = null, Region focus2 = null, Region focus3 = null, Region focus4 = null )
	{
		EncounterPopup popup = EncounterPopup.CreateMe();
		popup.SetData( imageName, title, bodyText, response1, response1Action, response2, response2Action, focus1, focus2, focus3, focus4, false, false );
		Model.scenarioPopups.Add( popup );
		GetGameRootHelper.GetGameRoot(UIManager.Instance.Root).GetGameScreenBranch().AddChild( popup );
	}

	/// <summary>
	/// Same path as ShowEncounterPopup, with no focus regions and the first flag set to true.
	/// </summary>
	[ActionCapture( Note = "Shows a full-screen popup with a background image, title, text, and optional responses.", Category = "Verb" )]
	public static void ShowFullscreenPopup( string imageName, string title, string bodyText, string response1, string response1Action, string response2, string response2Action )
	{
		EncounterPopupFullscreen popup = EncounterPopupFullscreen.CreateMe();
		popup.SetData( imageName, title, bodyText, response1, response1Action, response2, response2Action, null, null, null, null, true, false );
		Model.scenarioPopups.Add( popup );
		GetGameRootHelper.GetGameRoot(UIManager.Instance.Root).GetGameScreenBranch().AddChild( popup );
	}

    /// <summary>
    /// Drains the list from the front and pools each popup, so the list is empty afterwards.
    /// </summary>
    [ActionCapture(Note = "Closes any active Scenario Text/Image Popups.", Category = "Verb" )]
    public static void CloseScenarioPopups()
    {
        while (Model.scenarioPopups.Count > 0) 
        {
            EncounterPopup popup = Model.scenarioPopups[0];
            Model.scenarioPopups.RemoveAt(0);
            popup.Pool();
        }
    }

	/// <summary>
	/// The message is localized before reaching the army; SetVictoryPoints below passes it on
	/// unchanged. A null participant throws, while a participant with no army does nothing.
	/// </summary>
	[ActionCapture(Note = "Modify victory points for the Army of a particular iCombatParticipant.", Category = "Verb")]
	public static void ModifyVictoryPoints(ICombatParticipant participant, int amount, string message)
	{
		var army = participant.Army;
		if (army != null)
		{
			army.ModifyVictoryPoints(amount, Localize.Strings.T(message));
		}
	}

	[ActionCapture(Note = "Modify victory points for an Army.", Category = "Verb")]
	public static void ModifyVictoryPointsForArmy(Army army, int amount, string message)
	{
		if (army != null)
		{
			army.ModifyVictoryPoints(amount, Localize.Strings.T(message));
		}
	}

	[ActionCapture(Note = "Modify victory points for the Army of a particular iCombatParticipant.", Category = "Verb")]
	public static void SetVictoryPoints(ICombatParticipant participant, int amount, string message)
	{
		var army = participant.Army;
		if (army != null)
		{
			army.SetVictoryPoints(amount, message);
		}
	}
	
	[ActionCapture(Note = "Automatically declare a particular army as the winner.", Category = "Verb")]
	public static void DeclareGameWinner(ICombatParticipant participant, string message)
	{
		var army = participant.Army;
		DeclareGameWinnerArmy(army, message);
	}
	
	/// <summary>
	/// Sets the army's points to its scenario limit, starts the victory-end coroutine and writes a
	/// tracker event, in that order. A null army does nothing.
	/// </summary>
	[ActionCapture(Note = "Automatically declare a particular army as the winner.", Category = "Verb")]
	public static void DeclareGameWinnerArmy(Army army, string message)
	{
		if (army != null)
		{
			army.SetVictoryPoints(ActiveScenario.GetVictoryPointLimit(army), message);
			Model.StartCoroutine(Model.AttemptOnVictoryEndRoutine(true));
            Model.Tracker.WriteSingleEvent("vf", "vr", message);
		}
	}

	/// <summary>
	/// Only starts the victory-end coroutine; no points are changed first, unlike
	/// DeclareGameWinnerArmy.
	/// </summary>
	[ActionCapture(Note = "Calls CheckVictoryPoints and ends the game, with the army that has the highest VP total being declared the winner.", Category = "Verb")]
	public static void EndGame()
	{
		Model.StartCoroutine(Model.AttemptOnVictoryEndRoutine(true));
	}
}
