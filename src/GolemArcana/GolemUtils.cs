/*
 * Static helpers that keep no state of their own beyond a logger and the colour tables. Each takes
 * game objects, checks them for null, and then either tests them or passes the change on to their
 * own methods. The affiliation tests compare two participants and fall back from participant to
 * army, with Allied treating one army or a team ally as a friend. Shutting down writes a
 * statusFlags modification owned by a source ability, and lifting it removes those modifications
 * again, found by the same stat name and bit. ValidateArmyMakeup looks up every selected figure in
 * the metadata, totals build points and counts, and checks them against the rule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using ActionEngine;

namespace GolemArcana
{
    /// <summary>
    /// Helpers over golems, regions and armies that scripts call by name (through the action
    /// engine) and the screens share: affiliation tests, health, cooldowns, shutting abilities
    /// down, relics, region tests, army colours and army makeup checks.
    /// </summary>
    public static class GolemUtils
    {
        private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("GolemUtils");

        /// <summary>
        /// Stat name shared by ApplyShutDown, which writes it, and LiftShutDown, which finds
        /// modifications by it; both must use the same name.
        /// </summary>
        private const string STATUS_FLAGS_STAT = "statusFlags";

        /// <summary>Army colours by player number.</summary>
        public static Color[] playerColors = new Color[] {
            new Color(0.80f, 0.15f, 0.15f),
            new Color(0.15f, 0.35f, 0.85f),
            new Color(0.20f, 0.65f, 0.20f),
            new Color(0.90f, 0.75f, 0.15f),
            new Color(0.55f, 0.25f, 0.70f),
            new Color(0.90f, 0.50f, 0.10f),
        };

        /// <summary>
        /// Home and away shades for each codex; GetColorForFaction hands out the home shade.
        /// </summary>
        public static Color duraniHomeColor = new Color(0.75f, 0.60f, 0.20f);
        public static Color duraniAwayColor = new Color(0.45f, 0.35f, 0.10f);
        public static Color gudannaHomeColor = new Color(0.55f, 0.10f, 0.15f);
        public static Color gudannaAwayColor = new Color(0.30f, 0.05f, 0.10f);
        public static Color mercsHomeColor = new Color(0.30f, 0.45f, 0.55f);
        public static Color mercsAwayColor = new Color(0.15f, 0.25f, 0.30f);

        #region Affiliation

        /// <summary>
        /// Only a's team is asked, so the answer follows a's view of b; an army with no team is
        /// allied only with itself, and a null army with nothing.
        /// </summary>
        private static bool Allied(Army a, Army b)
        {
            if (a == null || b == null)
            {
                return false;
            }
            if (a == b)
            {
                return true;
            }
            return a.Team != null && a.Team.IsAlly(b.GUID);
        }

        /// <summary>
        /// Whether target stands to source as the affiliation says: itself, a friend (same army
        /// or an ally, itself included), an enemy, anyone but itself, or anyone.
        /// </summary>
        public static bool CheckAffiliation(AbilityTargetAffiliationType affiliation, ICombatParticipant source, ICombatParticipant target)
        {
            if (source == null || target == null)
            {
                // With either side missing only All passes, because no other affiliation can be
                // judged; for example, a null target under Enemy gives false.
                return affiliation == AbilityTargetAffiliationType.AbilityTargetAffiliationType_All;
            }
            switch (affiliation)
            {
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self:
                    // Self also holds one parent step in either direction: a target whose Parent
                    // is the source, or a source whose Parent is the target.
                    return ReferenceEquals(source, target) || ReferenceEquals(source, target.Parent) || ReferenceEquals(source.Parent, target);
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_AllOthers:
                    // AllOthers here is reference inequality between participants, so another unit
                    // of the same army still counts.
                    return !ReferenceEquals(source, target);
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_All:
                    return true;
                default:
                    // Friendly, Enemy and every other value are settled between the two armies.
                    return CheckAffiliation(affiliation, source.Army, target.Army);
            }
        }

        /// <summary>
        /// The same test between two armies: friendly for one army or allies, enemy otherwise.
        /// </summary>
        public static bool CheckAffiliation(AbilityTargetAffiliationType affiliation, Army source, Army target)
        {
            switch (affiliation)
            {
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self:
                    // Self between armies needs a non-null source army.
                    return source != null && source == target;
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_Friendly:
                    return Allied(source, target);
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_Enemy:
                    // Enemy needs both armies, so a participant with no army is neither friend nor
                    // enemy.
                    return source != null && target != null && !Allied(source, target);
                case AbilityTargetAffiliationType.AbilityTargetAffiliationType_AllOthers:
                    // Two null armies count as equal and fail AllOthers; a single null army
                    // passes.
                    return source != target;
                default:
                    // All and any value not listed pass.
                    return true;
            }
        }

        /// <summary>Whether the ability may be aimed at the target from the user.</summary>
        public static bool CheckAbilityAffiliation(Ability ability, ICombatParticipant user, ICombatParticipant target)
        {
            if (ability == null)
            {
                return false;
            }
            // A null user means the ability is aimed from its owner.
            return CheckAffiliation(ability.targetType, user == null ? ability.Owner : user, target);
        }

        public static bool TestContainsParticipant(ICombatParticipant container, ICombatParticipant participant, CoreMath.EvaluationType evaluationType)
        {
            bool contains = false;
            if (container != null && participant != null)
            {
                Region region = container as Region;
                if (region != null)
                {
                    // A participant counts as in a region by its current location or, for a golem,
                    // by the region's own golem check.
                    contains = participant.CurrentLocation == region || (participant is Golem && region.ContainsGolem(participant as Golem));
                }
                else
                {
                    // Otherwise walks up the parent chain starting from the participant's parent,
                    // so a participant never contains itself; the loop stops at the first match.
                    for (ICombatParticipant parent = participant.Parent; parent != null && !contains; parent = parent.Parent)
                    {
                        contains = ReferenceEquals(parent, container);
                    }
                }
            }
            // The containment result is compared with true by the evaluation type instead of being
            // returned as it is.
            return CoreMath.CompareBools(contains, true, evaluationType);
        }

        public static bool CheckStatusFlag(ICombatParticipant participant, StatusFlags flag, int state)
        {
            // A state of 0 asks for the flag to be clear and any other number asks for it to be
            // set; a null participant fails both.
            return participant != null && participant.HasStatusFlag(flag) == (state != 0);
        }

        public static bool CheckCodex(Codex codex, CoreMath.EvaluationType evaluationType, Codex other)
        {
            // Compares the enums' numbers, so ordered evaluations follow the numeric values of
            // Codex.
            return CoreMath.CompareIntegers((int)codex, (int)other, evaluationType);
        }

        public static bool CheckFaction(Faction faction, CoreMath.EvaluationType evaluationType, Faction other)
        {
            return CoreMath.CompareIntegers((int)faction, (int)other, evaluationType);
        }

        public static bool CodexIsValid(Army army, Codex codex)
        {
            return army != null && army.CodexIsValid(codex);
        }

        private static Codex EffectCodex(StatusEffect effect)
        {
            if (effect == null || effect.Source == null || effect.Source.Owner == null || effect.Source.Owner.Army == null)
            {
                // Any missing link from effect to source, owner and army gives Codex_None.
                return Codex.Codex_None;
            }
            return effect.Source.Owner.Army.PrimaryCodex;
        }

        /// <summary>Compares the codex of the army that blessed the region with the codex.</summary>
        public static bool CheckBlessingCodex(Region region, CoreMath.EvaluationType evaluationType, Codex codex)
        {
            StatusEffect blessing = region == null ? null : region.GetBlessing();
            // A region with no blessing fails whatever the evaluation type.
            return blessing != null && CheckCodex(EffectCodex(blessing), evaluationType, codex);
        }

        /// <summary>Compares the codex of the army that cursed the region with the codex.</summary>
        public static bool CheckCurseCodex(Region region, CoreMath.EvaluationType evaluationType, Codex codex)
        {
            StatusEffect curse = region == null ? null : region.GetCurse();
            // Likewise, a region with no curse gives false.
            return curse != null && CheckCodex(EffectCodex(curse), evaluationType, codex);
        }

        #endregion

        #region Health

        public static void DamageGolem(Golem golem, int amount)
        {
            // Dead or missing golems and amounts of zero or less are ignored, so a negative amount
            // never heals.
            if (golem == null || !golem.Alive || amount <= 0)
            {
                return;
            }
            golem.ModifyHealth(amount, Operation.Operation_Subtract);
        }

        /// <summary>
        /// Heals a living golem by up to the amount, never above its base health. True when health
        /// was gained.
        /// </summary>
        public static bool HealGolem(Golem golem, int amount)
        {
            if (golem == null || !golem.Alive || amount <= 0)
            {
                return false;
            }
            // The heal is clamped to the missing health: base 10, current 7 and amount 5 heals 3;
            // at or above base nothing is healed and false comes back.
            int healed = Mathf.Min(amount, golem.BaseHealth - golem.CurrentHealth);
            if (healed <= 0)
            {
                return false;
            }
            golem.ModifyHealth(healed, Operation.Operation_Add);
            return true;
        }

        /// <summary>
        /// Builds a new list of living, non-dummy golems from the region's slots; null slots are
        /// skipped, and a null region gives an empty list.
        /// </summary>
        private static List<Golem> LivingGolemsIn(Region region)
        {
            List<Golem> golems = new List<Golem>();
            if (region == null)
            {
                return golems;
            }
            for (int i = 0; i < region.occupyingGolems.Length; i++)
            {
                Golem golem = region.occupyingGolems[i];
                if (golem != null && golem.Alive && !golem.IsDummy)
                {
                    golems.Add(golem);
                }
            }
            return golems;
        }

        public static void DamageAffiliatedGolemsInRegion(Region region, int amount, ICombatParticipant source, AbilityTargetAffiliationType affiliation)
        {
            List<Golem> golems = LivingGolemsIn(region);
            for (int i = 0; i < golems.Count; i++)
            {
                // The source itself is hit when it stands in the region and the affiliation admits
                // it.
                if (CheckAffiliation(affiliation, source, golems[i]))
                {
                    DamageGolem(golems[i], amount);
                }
            }
        }

        /// <summary>
        /// Heals (positive amount) or damages (negative) the other golems in the golem's region that
        /// stand to the source as the affiliation says. True when any golem was affected.
        /// </summary>
        public static bool ModifyHealthOfOtherGolemsInRegion(Golem golem, ICombatParticipant source, AbilityTargetAffiliationType affiliation, int amount)
        {
            if (golem == null || amount == 0)
            {
                return false;
            }
            bool affected = false;
            List<Golem> golems = LivingGolemsIn(golem.CurrentLocation);
            for (int i = 0; i < golems.Count; i++)
            {
                Golem other = golems[i];
                // The golem itself is left out even when the affiliation would include it.
                if (other == golem || !CheckAffiliation(affiliation, source, other))
                {
                    continue;
                }
                if (amount > 0)
                {
                    // The |= keeps affected true once any golem is healed; golems already at full
                    // health leave it unchanged.
                    affected |= HealGolem(other, amount);
                }
                else
                {
                    // A negative amount damages by its size, so -3 deals 3, and any damaged golem
                    // counts as affected.
                    DamageGolem(other, -amount);
                    affected = true;
                }
            }
            return affected;
        }

        /// <summary>Other living golems in the region on the golem's side.</summary>
        public static int CheckFriendlyGolemCountInRegion(Golem golem, Region region)
        {
            int count = 0;
            List<Golem> golems = LivingGolemsIn(region);
            for (int i = 0; i < golems.Count; i++)
            {
                // A null golem counts nothing, and the golem itself is excluded.
                if (golems[i] != golem && golem != null && Allied(golem.Army, golems[i].Army))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Living enemy golems in the region.</summary>
        public static int CheckEnemyGolemCountInRegion(Golem golem, Region region)
        {
            int count = 0;
            List<Golem> golems = LivingGolemsIn(region);
            for (int i = 0; i < golems.Count; i++)
            {
                // A golem whose army is null counts as an enemy; if the given golem's own army is
                // null, every living golem, itself included, is counted.
                if (golem != null && !Allied(golem.Army, golems[i].Army))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>True once the golem's damage has reached the threshold.</summary>
        public static bool CheckDamageThreshold(Golem golem, DamageThreshold threshold)
        {
            // Compared in enum order, and reaching the threshold is enough.
            return golem != null && golem.GetCurrentDamageThreshold() >= threshold;
        }

        public static bool CompareDamageThreshold(Golem golem, DamageThreshold threshold, CoreMath.EvaluationType evaluationType)
        {
            return golem != null && CoreMath.CompareIntegers((int)golem.GetCurrentDamageThreshold(), (int)threshold, evaluationType);
        }

        #endregion

        #region Movement And Displacement

        public static bool CheckHasGolemMovement(Golem golem, MovementType movementType)
        {
            return golem != null && golem.GetGolemMovement(movementType) != null;
        }

        public static void AddTemporaryMoveType(Golem golem, MovementType movementType, int duration)
        {
            if (golem != null)
            {
                golem.AddTemporaryMovementType(movementType, duration);
            }
        }

        private static void ModifyMovementCooldown(Golem golem, MovementType movementType, int amount)
        {
            // A golem that lacks the movement type is left alone.
            GolemMovement movement = golem == null ? null : golem.GetGolemMovement(movementType);
            if (movement != null)
            {
                movement.ModifyCooldown(amount);
            }
        }

        public static void ModifyWalkMovementCooldown(Golem golem, int amount)
        {
            ModifyMovementCooldown(golem, MovementType.MovementType_Walk, amount);
        }

        public static void ModifyWalkAltMovementCooldown(Golem golem, int amount)
        {
            ModifyMovementCooldown(golem, MovementType.MovementType_WalkAlt, amount);
        }

        public static void ModifyFlyMovementCooldown(Golem golem, int amount)
        {
            ModifyMovementCooldown(golem, MovementType.MovementType_Fly, amount);
        }

        /// <summary>
        /// Compares with true whether the ability being resolved pushes, teleports or charges the
        /// golem away.
        /// </summary>
        public static bool CheckWillDisplace(Golem golem, CoreMath.EvaluationType evaluationType)
        {
            bool displaced = false;
            // Reads the targeting of the ability now being resolved; with no model there is none
            // and false is compared.
            TargetingInfo info = GameModelAccessors.HasModel ? GameModelAccessors.Model.CurrentTargetInfo : null;
            if (info != null && golem != null)
            {
                // Both loops stop at the first entry that names the golem, and null entries are
                // skipped.
                for (int i = 0; i < info.pushData.Count && !displaced; i++)
                {
                    displaced = info.pushData[i] != null && info.pushData[i].pushed == golem;
                }
                for (int i = 0; i < info.teleportData.Count && !displaced; i++)
                {
                    displaced = info.teleportData[i] != null && info.teleportData[i].target == golem;
                }
            }
            return CoreMath.CompareBools(displaced, true, evaluationType);
        }

        #endregion

        #region Abilities

        public static void ModifyCooldown(Ability ability, int amount)
        {
            if (ability != null)
            {
                ability.ModifyCooldown(amount);
            }
        }

        public static void ModifyCooldowns(Ability[] abilities, int amount)
        {
            if (abilities == null)
            {
                return;
            }
            // A null array does nothing, and null entries fall through ModifyCooldown's own check.
            for (int i = 0; i < abilities.Length; i++)
            {
                ModifyCooldown(abilities[i], amount);
            }
        }

        public static void ModifyTimesUsedPerRound(Ability ability, int amount)
        {
            if (ability != null)
            {
                ability.ModifyTimesUsedThisRound(amount);
            }
        }

        public static void ModifyTimesUsedPerRoundOnAll(Ability[] abilities, int amount)
        {
            if (abilities == null)
            {
                return;
            }
            // Null entries are skipped by ModifyTimesUsedPerRound.
            for (int i = 0; i < abilities.Length; i++)
            {
                ModifyTimesUsedPerRound(abilities[i], amount);
            }
        }

        public static bool ParticipantHasAnyCooldownOnAnyAbility(ICombatParticipant participant)
        {
            // True as soon as one ability is cooling down.
            return participant != null && participant.AbilitiesInCooldownCount > 0;
        }

        public static void MaskAbilityProcessingStep(Ability ability, AbilityEvaluationStep step)
        {
            if (ability != null)
            {
                ability.MaskAbilityEvaluationStep(step);
            }
        }

        /// <summary>
        /// Sets the shut-down flag on the target for the duration, as a modification owned by the
        /// source ability (or the one being resolved).
        /// </summary>
        private static void ApplyShutDown(ICombatParticipant target, Ability source, int duration)
        {
            // A target that is already shut down is left as it is, so a second shut-down neither
            // stacks nor lengthens the first.
            if (target == null || target.HasStatusFlag(StatusFlags.StatusFlags_ShutDown))
            {
                return;
            }
            if (source == null)
            {
                // With no source given, the ability being resolved owns the modification.
                source = GameModelAccessors.HasModel ? GameModelAccessors.ActiveAbility : null;
            }
            if (source == null)
            {
                log.Warn("Cannot shut down " + target.Name + " without a source ability");
                return;
            }
            // Operation_Set replaces the whole statusFlags stat, so the value is taken from the
            // target's flags with ShutDown turned on.
            int flagValue = target.GetUpdatedStatusFlag(StatusFlags.StatusFlags_ShutDown, true);
            Modification modification = new Modification(source, source, STATUS_FLAGS_STAT, flagValue, Operation.Operation_Set, StatModCategory.STACKING_CATEGORY_NONE, 0);
            // For example, source "Stun" with duration 2 gives "Stun: (statusFlags Set ShutDown
            // for 2 rounds)".
            string name = string.Format("{0}: ({1} Set ShutDown for {2} rounds)", source.Name, STATUS_FLAGS_STAT, duration);
            // Ages automatically over the duration and is recorded as a debuff from the current
            // active army.
            modification.Initialize(name, target, duration, GameModelAccessors.CurrentActiveArmy, StatusEffectAges.StatusEffectAges_Automatic, StatusEffectType.StatusEffectType_Debuff, string.Empty);
            // The create event is set and announced before the invocation runs the modification at
            // once in the target's model environment.
            modification.SetCurrentEvent(StatusEffectEvent.StatusEffectEvent_OnCreate);
            GameModelAccessors.FlagNewStatusEffectCreated(modification);
            new ActionInvocation(target.ActiveModel.Environment, modification).RunImmediate();
        }

        /// <summary>
        /// Lifts the shut-down flag from the target: every flag modification that sets it, or only
        /// those of the source when one is given.
        /// </summary>
        private static void LiftShutDown(ICombatParticipant target, Ability source)
        {
            if (target == null || target.Army == null)
            {
                return;
            }
            List<StatusEffect> effects = target.Army.CopyStatusEffectsFor(target.PID);
            for (int i = 0; i < effects.Count; i++)
            {
                Modification modification = effects[i] as Modification;
                // Only statusFlags modifications that hold an int are considered.
                if (modification == null || modification.statisticName != STATUS_FLAGS_STAT || !(modification.value is int))
                {
                    continue;
                }
                // Keeps only those whose value has the ShutDown bit; other flag modifications
                // stay.
                if (((int)modification.value & (int)StatusFlags.StatusFlags_ShutDown) == 0)
                {
                    continue;
                }
                // A null source lifts every shut-down on the target, while a given source lifts
                // only its own.
                if (source == null || ReferenceEquals(modification.Source, source))
                {
                    modification.Remove();
                }
            }
        }

        /// <summary>
        /// Shuts the ability down for the duration; with includeCooldown its cooldown also runs
        /// that long.
        /// </summary>
        public static void ShutdownAbility(Ability ability, Ability source, int duration, bool includeCooldown)
        {
            if (ability == null)
            {
                return;
            }
            ApplyShutDown(ability, source, duration);
            // The cooldown is raised to the duration and never lowered: duration 3 with cooldown 1
            // adds 2, and a cooldown of 4 is left untouched.
            if (includeCooldown && ability.CurrentCooldown < duration)
            {
                ability.ModifyCooldown(duration - ability.CurrentCooldown);
            }
        }

        public static void ShutdownAbilities(Ability[] abilities, Ability source, int duration, bool includeCooldown)
        {
            if (abilities == null)
            {
                return;
            }
            for (int i = 0; i < abilities.Length; i++)
            {
                ShutdownAbility(abilities[i], source, duration, includeCooldown);
            }
        }

        public static void RestoreAbility(Ability ability, Ability source)
        {
            // Lifts the flag only; any cooldown that ShutdownAbility added remains.
            LiftShutDown(ability, source);
        }

        public static void RestoreAbilities(Ability[] abilities, Ability source)
        {
            if (abilities == null)
            {
                return;
            }
            for (int i = 0; i < abilities.Length; i++)
            {
                RestoreAbility(abilities[i], source);
            }
        }

        /// <summary>Shuts the knight and its powers down for the duration.</summary>
        public static void ShutdownKnight(Knight knight, Ability source, int duration)
        {
            if (knight == null)
            {
                return;
            }
            ApplyShutDown(knight, source, duration);
            for (int i = 0; i < knight.AbilityCount; i++)
            {
                ApplyShutDown(knight.GetAbility(i), source, duration);
            }
            // Passive effects are removed too; knights are not walked, because the knight is
            // itself the participant.
            ShutdownPassive(knight, source, false);
        }

        public static void RestoreKnight(Knight knight, Ability source)
        {
            if (knight == null)
            {
                return;
            }
            // The passive is not started again here; RestorePassive does that.
            LiftShutDown(knight, source);
            for (int i = 0; i < knight.AbilityCount; i++)
            {
                LiftShutDown(knight.GetAbility(i), source);
            }
        }

        /// <summary>
        /// Takes away every effect the participant's passive made, on every army, and marks the
        /// passive to start again the next time the unit moves; withKnights does the same for the
        /// knights of a golem.
        /// </summary>
        public static void ShutdownPassive(ICombatParticipant participant, Ability source, bool withKnights)
        {
            AbstractActor actor = participant as AbstractActor;
            if (actor == null)
            {
                return;
            }
            // Effects are removed from every army, because the passive may have put them on any
            // army's units.
            if (actor.passiveAbility != null && participant.ActiveModel != null)
            {
                List<Army> armies = participant.ActiveModel.Armies;
                for (int i = 0; i < armies.Count; i++)
                {
                    armies[i].RemoveStatusEffectsFromSource(actor.passiveAbility);
                }
            }
            // Clearing this flag is what lets RestorePassive, or the next move, run the passive
            // again.
            actor.passiveInitalized = false;
            Golem golem = participant as Golem;
            if (withKnights && golem != null)
            {
                for (int i = 0; i < golem.KnightCount; i++)
                {
                    // Each knight goes through the same steps, without knights of its own.
                    ShutdownPassive(golem.GetKnight(i), source, false);
                }
            }
        }

        /// <summary>
        /// Runs the participant's passive again now, aimed at the participant, when it is not
        /// running.
        /// </summary>
        public static void RestorePassive(ICombatParticipant participant)
        {
            AbstractActor actor = participant as AbstractActor;
            // There is nothing to do without a passive, while it is already running, or without a
            // model.
            if (actor == null || actor.passiveAbility == null || actor.passiveInitalized || participant.ActiveModel == null)
            {
                return;
            }
            // The passive is aimed at the participant as targeting sees it; if none is found,
            // nothing runs.
            ICombatParticipant target = ICombatParticipantHelperMethods.TargetableParticipant(participant);
            if (target == null)
            {
                return;
            }
            GameModel model = participant.ActiveModel;
            TargetingInfo targeting = new TargetingInfo(model, actor.passiveAbility, 1);
            targeting.SetTarget(target, true);
            // Marked as running before the coroutine starts, so a second call made in the meantime
            // does nothing.
            actor.passiveInitalized = true;
            // Evaluation runs as a coroutine on the model, so its effects can land over later
            // frames.
            model.StartCoroutine(model.EvaluateActiveAbility(targeting, false, false));
        }

        public static void RestoreKnightPassives(Knight[] knights)
        {
            if (knights == null)
            {
                return;
            }
            for (int i = 0; i < knights.Length; i++)
            {
                RestorePassive(knights[i]);
            }
        }

        /// <summary>
        /// Queues an outcome built from the JSON to run before the actor's next attack (prefix) or
        /// after it (suffix); the UntilSuccess forms stay queued until an attack succeeds.
        /// </summary>
        private static Outcome OutcomeFromJSON(Hashtable json)
        {
            // Needs a model to be present, since it is used without a HasModel check; the callers
            // tag the queued action with the active ability.
            Outcome outcome = new Outcome();
            outcome.FromJSON(GameModelAccessors.Model.Environment, json);
            return outcome;
        }

        public static void AddPrefixOutcome(AbstractActor actor, Hashtable json)
        {
            if (actor != null && json != null)
            {
                actor.AddPrefixAction(OutcomeFromJSON(json), GameModelAccessors.ActiveAbility);
            }
        }

        public static void AddPrefixOutcomeUntilSuccess(AbstractActor actor, Hashtable json)
        {
            if (actor != null && json != null)
            {
                actor.AddPrefixActionUntilSuccess(OutcomeFromJSON(json), GameModelAccessors.ActiveAbility);
            }
        }

        public static void AddSuffixOutcome(AbstractActor actor, Hashtable json)
        {
            if (actor != null && json != null)
            {
                actor.AddSuffixAction(OutcomeFromJSON(json), GameModelAccessors.ActiveAbility);
            }
        }

        public static void AddSuffixOutcomeUntilSuccess(AbstractActor actor, Hashtable json)
        {
            if (actor != null && json != null)
            {
                actor.AddSuffixActionUntilSuccess(OutcomeFromJSON(json), GameModelAccessors.ActiveAbility);
            }
        }

        #endregion

        #region Armies And Relics

        /// <summary>
        /// Adds the amount to the army's action points; a positive cap keeps the total at or below
        /// it.
        /// </summary>
        public static void ModifyArmyAP(Army army, int amount, int cap)
        {
            if (army == null)
            {
                return;
            }
            if (cap > 0 && amount > 0)
            {
                // Only positive gains are capped: cap 6, 4 AP held and 5 asked gives 2, and an
                // army already at 7 gets 0. A cap of 0 or less, or a loss, passes the amount
                // through as it is.
                amount = Mathf.Min(amount, Mathf.Max(0, cap - army.CurrentAP));
            }
            army.ModifyAP(amount);
        }

        public static void ModifyArmyMana(Army army, int amount)
        {
            if (army != null)
            {
                army.ModifyMana(amount);
            }
        }

        public static void AddRelicToGolem(Golem golem, Relic relic)
        {
            if (golem != null && relic != null)
            {
                golem.AddRelic(relic);
            }
        }

        /// <summary>Drops the golem's relic into its region.</summary>
        public static void DropRelicFromGolem(Golem golem)
        {
            if (golem != null && golem.IsCarryingRelic)
            {
                // The relic is dropped into the golem's current region.
                golem.DropRelic(golem.CurrentLocation);
            }
        }

        /// <summary>Takes the golem's relic out of the game.</summary>
        public static void DestroyRelicOnGolem(Golem golem)
        {
            if (golem == null || !golem.IsCarryingRelic)
            {
                return;
            }
            // Removed from the golem first and then from its army's participants, so it leaves
            // play instead of landing in the region.
            Relic relic = golem.RemoveRelic();
            if (relic != null && relic.Army != null)
            {
                relic.Army.RemoveParticipant(relic);
            }
        }

        public static int GetGolemTotalTerrainCover(Golem golem, Region region)
        {
            if (golem == null)
            {
                return 0;
            }
            // Terrain cover plus bonus, scaled and then truncated: 2 + 1 with a 0.5 modifier gives
            // 1.5, returned as 1.
            return (int)((Rules.GetTotalTerrainCoverMod(golem, false, region) + golem.CoverBonus) * golem.CoverModifier);
        }

        #endregion

        #region Regions

        public static bool CheckRegionCover(Region region, RegionCover cover)
        {
            return region != null && region.CurrentRegionCover == cover;
        }

        public static bool CheckRegionCoverAny(Region region)
        {
            // Any cover other than None passes.
            return region != null && region.CurrentRegionCover != RegionCover.RegionCover_None;
        }

        public static bool CheckRegionDoesNotContainConstruct(Region region)
        {
            return region != null && !region.ContainsConstruct();
        }

        public static bool CheckRegionKeyword(Region region, RegionKeyword keyword)
        {
            return region != null && region.regionKeywords != null && region.regionKeywords.Contains(keyword);
        }

        public static bool CheckRegionTerrainIsWater(Region region)
        {
            // Water means shallows or deeps.
            return region != null && (region.CurrentTerrainType == TerrainType.TerrainType_Shallows || region.CurrentTerrainType == TerrainType.TerrainType_Deeps);
        }

        public static bool CheckRegionTerrainType(Region region, TerrainType terrainType)
        {
            return region != null && region.CurrentTerrainType == terrainType;
        }

        public static void DispelCurse(Region region)
        {
            if (region != null)
            {
                region.DispelCurse(Codex.Codex_Invalid);
            }
        }

        public static void DispelCurseFrom(Region region, Codex codex)
        {
            if (region != null)
            {
                region.DispelCurse(codex);
            }
        }

        public static void DispelBlessing(Region region)
        {
            if (region != null)
            {
                region.DispelBlessing(Codex.Codex_Invalid);
            }
        }

        public static void DispelBlessingFrom(Region region, Codex codex)
        {
            if (region != null)
            {
                region.DispelBlessing(codex);
            }
        }

        /// <summary>
        /// Army indexes packed one bit each: armies 0 and 2 give 5 (binary 101).
        /// </summary>
        public static int ConvertToBitfield(int[] armyIndexes)
        {
            int bitfield = 0;
            if (armyIndexes == null)
            {
                return 0;
            }
            for (int i = 0; i < armyIndexes.Length; i++)
            {
                // Indexes outside 0 to 30 are dropped, which keeps the sign bit clear: {1, 40}
                // gives 2, and a repeated index sets the same bit.
                if (armyIndexes[i] >= 0 && armyIndexes[i] < 31)
                {
                    bitfield |= 1 << armyIndexes[i];
                }
            }
            return bitfield;
        }

        public static int[] ConvertFromBitfield(int bitfield)
        {
            List<int> armyIndexes = new List<int>();
            // Reads bits 0 to 30 in rising order, so 6 gives [1, 2]; bit 31 is never read.
            for (int i = 0; i < 31; i++)
            {
                if ((bitfield & (1 << i)) != 0)
                {
                    armyIndexes.Add(i);
                }
            }
            return armyIndexes.ToArray();
        }

        public static bool CheckBitfieldContainsArmy(int bitfield, int armyIndex)
        {
            // Indexes out of range are never contained.
            return armyIndex >= 0 && armyIndex < 31 && (bitfield & (1 << armyIndex)) != 0;
        }

        #endregion

        #region Presentation

        public static void ShowTriggerFloatie(Golem golem, string text)
        {
            if (golem != null && golem.GameRep != null)
            {
                // The text is localized before it is shown, in white.
                golem.GameRep.ShowFloatie(Localize.Strings.T(text), Constants.WHITE_COLOR);
            }
        }

        /// <summary>
        /// Keeps the effect prefab (and its sound) on the golem for as long as the ability's status
        /// effects stay on it.
        /// </summary>
        public static void PlaySelectVFXOnGolemForAffectDuration(Golem golem, string prefab, string audioClip, Ability source, bool instantiateNow)
        {
            if (golem != null && source != null)
            {
                golem.AddStatusEffectVFX(source, prefab, audioClip, instantiateNow);
            }
        }

        public static void PlaySelectVFXOnGolemForDuration(Golem golem, string prefab, string audioClip, int duration, bool instantiateNow)
        {
            if (golem != null)
            {
                golem.AddVFXForDuration(prefab, duration, audioClip, instantiateNow);
            }
        }

        public static Color GetColorForPlayerIndex(int playerIndex)
        {
            // There are six colours; any other index, such as 6 or -1, gives white.
            if (playerIndex < 0 || playerIndex >= playerColors.Length)
            {
                return Color.white;
            }
            return playerColors[playerIndex];
        }

        /// <summary>The home colour of the faction's codex; factions of neither empire are mercenaries.</summary>
        public static Color GetColorForFaction(Faction faction)
        {
            switch (faction)
            {
                case Faction.Faction_Durani_Empire:
                    return duraniHomeColor;
                case Faction.Faction_Gudanna_Dominion:
                    return gudannaHomeColor;
                default:
                    // Every other faction, Faction_None included, gets the mercenary shade.
                    return mercsHomeColor;
            }
        }

        #endregion

        #region Content

        /// <summary>
        /// True when the content's development state (a DevelopmentState name, names joined by
        /// commas, or its number) shares a bit with the active states.
        /// </summary>
        public static bool DevelopmentStateStringValid(string developmentState, int activeStates)
        {
            if (string.IsNullOrEmpty(developmentState))
            {
                return false;
            }
            DevelopmentState state;
            // The text is trimmed and then parsed case-sensitively; a number parses even if no
            // name matches it, so "6" with active states 2 passes because 6 & 2 = 2.
            if (Enum.TryParse<DevelopmentState>(developmentState.Trim(), out state))
            {
                return ((int)state & activeStates) != 0;
            }
            // Text that is neither a name nor a number fails.
            return false;
        }

        /// <summary>
        /// Checks an army against the scenario's rule for its slot: all its content known, its
        /// build points in range, its faction and class counts allowed, required content present
        /// and banned content absent.
        /// </summary>
        public static bool ValidateArmyMakeup(ArmyMakeup makeup, ArmyMakeupRule rule, GolemArcanaMetaData metaData)
        {
            // An army with no golems, or a call with no metadata, fails whatever the rule.
            if (makeup.selectedGolems == null || makeup.selectedGolems.Length == 0 || metaData == null)
            {
                return false;
            }
            // All bits are set, so every figure passes the state filter and the lookups see the
            // whole content.
            DevelopmentState anyState = (DevelopmentState)~0;
            List<GolemMetaData> golems = metaData.GolemsByDevelopmentState(anyState);
            List<KnightMetaData> knights = metaData.KnightsByDevelopmentState(anyState);
            List<RelicMetaData> relics = metaData.RelicsByDevelopmentState(anyState);
            List<AncientOneMetaData> ancientOnes = metaData.AncientOnesByDevelopmentState(anyState);

            List<string> golemIds = new List<string>();
            List<string> knightIds = new List<string>();
            List<string> relicIds = new List<string>();
            List<string> ancientOneIds = new List<string>();
            // One count per golem class; Clamp puts an out-of-range class into the nearest end
            // slot, so 7 lands in slot 4.
            int[] classCounts = new int[5];
            int buildPoints = 0;

            for (int i = 0; i < makeup.selectedGolems.Length; i++)
            {
                GolemSelection selection = makeup.selectedGolems[i];
                GolemMetaData golem = golems.Find(x => x.FigureNumber == selection.golemId);
                if (golem == null)
                {
                    // Only an unknown golem is logged; unknown knights, relics and ancient ones
                    // fail silently.
                    log.Info("Army " + makeup.uiRep.name + " holds unknown golem " + selection.golemId);
                    return false;
                }
                golemIds.Add(selection.golemId);
                buildPoints += golem.TotalBuildPoints;
                classCounts[Mathf.Clamp((int)golem.Class, 0, classCounts.Length - 1)]++;
                if (selection.assignedKnights != null)
                {
                    for (int k = 0; k < selection.assignedKnights.Length; k++)
                    {
                        string knightId = selection.assignedKnights[k];
                        // Empty knight slots are skipped instead of being treated as unknown.
                        if (string.IsNullOrEmpty(knightId))
                        {
                            continue;
                        }
                        KnightMetaData knight = knights.Find(x => x.FigureNumber == knightId);
                        if (knight == null)
                        {
                            return false;
                        }
                        // A figure chosen twice is counted twice, and its points are added twice.
                        knightIds.Add(knightId);
                        buildPoints += knight.TotalBuildPoints;
                    }
                }
                if (!string.IsNullOrEmpty(selection.assignedRelic))
                {
                    RelicMetaData relic = relics.Find(x => x.FigureNumber == selection.assignedRelic);
                    if (relic == null)
                    {
                        return false;
                    }
                    relicIds.Add(selection.assignedRelic);
                    buildPoints += relic.TotalBuildPoints;
                }
            }
            if (makeup.selectedAncientOnes != null)
            {
                for (int i = 0; i < makeup.selectedAncientOnes.Length; i++)
                {
                    string ancientOneId = makeup.selectedAncientOnes[i];
                    if (string.IsNullOrEmpty(ancientOneId))
                    {
                        continue;
                    }
                    AncientOneMetaData ancientOne = ancientOnes.Find(x => x.FigureNumber == ancientOneId);
                    if (ancientOne == null)
                    {
                        return false;
                    }
                    ancientOneIds.Add(ancientOneId);
                    buildPoints += ancientOne.TotalBuildPoints;
                }
            }

            // The minimum always applies, while a maximum of 0 or less means no maximum; for
            // example, 95 points against a minimum of 100 fails.
            if (buildPoints < rule.minBuildPoints || (rule.maxBuildPoints > 0 && buildPoints > rule.maxBuildPoints))
            {
                return false;
            }
            // Faction_None allows any declared faction; only the army's declared faction is
            // compared, not the factions of its figures.
            if (rule.permittedFaction != Faction.Faction_None && makeup.declaredFaction != rule.permittedFaction)
            {
                return false;
            }
            // Class counts are read by GolemClass number, so those values must fall within the
            // five slots; knights have no count limit.
            if (!InRange(classCounts[(int)GolemClass.GolemClass_Warsprite], rule.minimumWarsprites, rule.maximumWarsprites)
                || !InRange(classCounts[(int)GolemClass.GolemClass_Ogre], rule.minimumOgres, rule.maximumOgres)
                || !InRange(classCounts[(int)GolemClass.GolemClass_Titan], rule.minimumTitans, rule.maximumTitans)
                || !InRange(classCounts[(int)GolemClass.GolemClass_Colossus], rule.minimumColossi, rule.maximumColossi)
                || !InRange(relicIds.Count, rule.minimumRelics, rule.maximumRelics)
                || !InRange(ancientOneIds.Count, rule.minimumAncientOnes, rule.maximumAncientOnes))
            {
                return false;
            }
            // The required and banned content checks run last, only after every count has passed.
            return ContainsAll(golemIds, rule.requiredGolems) && ContainsAll(knightIds, rule.requiredKnights)
                && ContainsAll(relicIds, rule.requiredRelics) && ContainsAll(ancientOneIds, rule.requiredAncientOnes)
                && ContainsNone(golemIds, rule.bannedGolems) && ContainsNone(knightIds, rule.bannedKnights)
                && ContainsNone(relicIds, rule.bannedRelics) && ContainsNone(ancientOneIds, rule.bannedAncientOnes);
        }

        // A limit of -1 is no limit.
        private static bool InRange(int count, int minimum, int maximum)
        {
            // Any negative value turns a limit off: minimum 1 and maximum -1 with a count of 3
            // passes, while maximum 2 with a count of 3 fails.
            return (minimum < 0 || count >= minimum) && (maximum < 0 || count <= maximum);
        }

        private static bool ContainsAll(List<string> ids, string[] required)
        {
            if (required == null)
            {
                return true;
            }
            for (int i = 0; i < required.Length; i++)
            {
                // Empty required entries are ignored.
                if (!string.IsNullOrEmpty(required[i]) && !ids.Contains(required[i]))
                {
                    return false;
                }
            }
            return true;
        }

        private static bool ContainsNone(List<string> ids, string[] banned)
        {
            if (banned == null)
            {
                return true;
            }
            for (int i = 0; i < banned.Length; i++)
            {
                // Banned entries are matched as they stand, empty ones included.
                if (ids.Contains(banned[i]))
                {
                    return false;
                }
            }
            return true;
        }

        #endregion
    }
}
