using System;
using System.Collections.Generic;
using UnityEngine;

namespace GolemArcana
{
    /// <summary>
    /// The game's rules: dice, chance to hit, damage, cover, movement and costs.
    ///
    /// Dice are two ten-sided dice read as a percentile, 1 to 100 (a roll of 00 reads as 100). A
    /// roll at or under the chance to hit hits. Doubles (11, 22, ... 99, 00) are special: doubles
    /// that hit are a critical hit, and doubles that miss still hit as a lucky hit, except 00,
    /// which is the critical miss. 01 is the super critical hit.
    /// </summary>
    public static class Rules
    {
        /// <summary>
        /// Why an ability cannot be used now; flags combine. OK is none of them.
        /// </summary>
        [Flags]
        public enum AbilityUseStatus
        {
            OK = 0,
            NOT_ENOUGH_AP = 1 << 0,
            NOT_ENOUGH_HP = 1 << 1,
            NOT_ENOUGH_MANA = 1 << 2,
            NOT_ENOUGH_USES_LEFT = 1 << 3,
        }

        public static int BASE_TO_HIT = 50;
        public static int BASE_CONTESTED_RANGE_PENALTY = 20;
        public static int SHADOW_COVER_DODGE_INCREASE = 10;

        // Target ids that name no participant.
        public static int TARGET_MAP_WIDE_ID = -100;
        public static int TARGET_DUMMY_ID = -101;

        // Die roll values that stand for no roll: roll one, let the player enter one, or none at all.
        public static int NEEDS_DIE_ROLL = -1;
        public static int MANUAL_DIE_ROLL = -2;
        public static int SKIP_DIE_ROLL = -3;

        // Rolls that always hit and always miss a chance to hit between 1 and 99, with no doubles.
        public static int DEFAULT_DIE_ROLL_SUCCESS = 2;
        public static int DEFAULT_DIE_ROLL_FAILURE = 98;

        public const int DIE_ROLL_MIN = 1;
        public const int DIE_ROLL_MAX = 100;
        public const int CRITICAL_MISS_ROLL = 100;
        public const int SUPER_CRITICAL_ROLL = 1;

        /// <summary>
        /// How hard a golem of each class (None, Warsprite, Ogre, Titan, Colossus) is to displace;
        /// an attacker displaces a target whose rating is not above its own.
        /// </summary>
        public static int[] GOLEM_DEFENSE_RATINGS = new int[] { 0, 1, 2, 3, 4 };

        // Cover a region gives by its cover (None, Ground, Medium, Heavy), for golems of each class
        // (None, Warsprite, Ogre, Titan, Colossus): the bigger the golem, the less it hides.
        private static readonly int[,] REGION_COVER_VALUES = new int[,] {
            { 0, 0, 0, 0, 0 },
            { 5, 5, 5, 0, 0 },
            { 10, 15, 10, 5, 0 },
            { 20, 25, 20, 10, 5 },
        };

        // Cover an intervening region gives to a ranged target, by its cover.
        private static readonly int[] INTERVENING_COVER_VALUES = new int[] { 0, 0, 5, 10 };

        // Cover a golem takes from sharing its region with a bigger golem of its own army.
        public const int OCCUPATION_COVER = 5;

        // Armour a critical hit ignores; a super critical hit also doubles the damage.
        private const int SUPER_CRITICAL_DAMAGE_MULTIPLIER = 2;

        #region Dice

        /// <summary>
        /// Rolls the percentile dice. A value the debug tools asked for is used once instead, when
        /// allowed.
        /// </summary>
        public static int RollDice(bool useDebugValue = true)
        {
            if (useDebugValue)
            {
                int debugRoll = DebugModule.DesiredNextDieRollValue;
                if (debugRoll >= DIE_ROLL_MIN && debugRoll <= DIE_ROLL_MAX)
                {
                    DebugModule.ClearDesiredNextDieRollValue();
                    return debugRoll;
                }
            }
            return UnityEngine.Random.Range(DIE_ROLL_MIN, DIE_ROLL_MAX + 1);
        }

        private static bool IsRoll(int dieRoll)
        {
            return dieRoll >= DIE_ROLL_MIN && dieRoll <= DIE_ROLL_MAX;
        }

        private static bool IsDoubles(int dieRoll)
        {
            return IsRoll(dieRoll) && (dieRoll % 11 == 0 || dieRoll == 100);
        }

        /// <summary>
        /// Doubles count unless the attacker never crits or the target shrugs crits off; an
        /// attacker with a forced critical always counts as doubles on a real roll.
        /// </summary>
        public static bool RolledDoubles(ICombatParticipant attacker, ICombatParticipant target, int dieRoll)
        {
            if (!IsRoll(dieRoll))
            {
                return false;
            }
            if (attacker != null && attacker.HasStatusFlag(StatusFlags.StatusFlags_IgnoreCritAndLucky))
            {
                return false;
            }
            if (target != null && target.HasStatusFlag(StatusFlags.StatusFlags_DodgeCritAndLucky))
            {
                return false;
            }
            if (attacker != null && attacker.HasStatusFlag(StatusFlags.StatusFlags_ForcedCritical))
            {
                return true;
            }
            return IsDoubles(dieRoll);
        }

        public static bool CheckRolledCriticalMiss(int dieRoll)
        {
            return dieRoll == CRITICAL_MISS_ROLL;
        }

        public static bool CheckRolledSuperCriticalHit(ICombatParticipant target, int dieRoll)
        {
            if (target != null && target.HasStatusFlag(StatusFlags.StatusFlags_DodgeCritAndLucky))
            {
                return false;
            }
            return dieRoll == SUPER_CRITICAL_ROLL;
        }

        /// <summary>Doubles at or under the chance to hit.</summary>
        public static bool CheckCriticalHit(ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int toHit)
        {
            return dieRoll <= toHit && RolledDoubles(attacker, target, dieRoll);
        }

        /// <summary>Doubles over the chance to hit, other than the critical miss: a hit anyway.</summary>
        public static bool CheckRolledLucky(ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int toHit)
        {
            return dieRoll > toHit && !CheckRolledCriticalMiss(dieRoll) && RolledDoubles(attacker, target, dieRoll);
        }

        /// <summary>A hit by the numbers or by luck.</summary>
        public static bool CheckDieRollAndLucky(ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int toHit)
        {
            if (dieRoll == SKIP_DIE_ROLL)
            {
                return true;
            }
            if (CheckRolledCriticalMiss(dieRoll))
            {
                return false;
            }
            return (IsRoll(dieRoll) && dieRoll <= toHit) || CheckRolledLucky(attacker, target, dieRoll, toHit);
        }

        public static bool CheckDieRollSuccess(Ability ability, ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int toHit)
        {
            if (ability != null && ability.AutoHit)
            {
                return true;
            }
            return CheckDieRollAndLucky(attacker, target, dieRoll, toHit);
        }

        public static bool CheckDieRollFailed(Ability ability, ICombatParticipant attacker, ICombatParticipant target, int dieRoll, int toHit)
        {
            return !CheckDieRollSuccess(ability, attacker, target, dieRoll, toHit);
        }

        /// <summary>True when any target of the targeting was hit.</summary>
        public static bool CheckTargetInfoAbilitySucceeded(TargetingInfo info)
        {
            if (info == null)
            {
                return false;
            }
            for (int i = 0; i < info.Targets.Count; i++)
            {
                if (info.Targets[i].success == true)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>True when targets were resolved and none was hit.</summary>
        public static bool CheckTargetInfoAbilityFailed(TargetingInfo info)
        {
            if (info == null)
            {
                return false;
            }
            bool anyResolved = false;
            for (int i = 0; i < info.Targets.Count; i++)
            {
                if (info.Targets[i].success == true)
                {
                    return false;
                }
                if (info.Targets[i].success == false)
                {
                    anyResolved = true;
                }
            }
            return anyResolved;
        }

        #endregion

        #region To Hit And Damage

        public static bool IsAoEAbility(Ability ability)
        {
            return ability != null && ability.IsAOE;
        }

        private static bool IsRanged(Ability ability)
        {
            return ability != null && ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_Ranged;
        }

        private static bool IsMelee(Ability ability)
        {
            return ability != null && ability.CurrentAbilityKeyword == AbilityKeyword.AbilityKeyword_Melee;
        }

        private static bool AreEnemies(Army a, Army b)
        {
            if (a == null || b == null || a == b)
            {
                return false;
            }
            if (a.Team != null && b.Team != null && a.Team.IsAlly(b.GUID))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// True when an enemy golem shares the region with the golem, so it is engaged.
        /// </summary>
        private static int CountEnemiesInRegion(Golem golem, Region region)
        {
            int count = 0;
            if (golem == null || region == null)
            {
                return 0;
            }
            for (int i = 0; i < region.occupyingGolems.Length; i++)
            {
                Golem other = region.occupyingGolems[i];
                if (other != null && other != golem && !other.IsDummy && other.Alive && AreEnemies(golem.Army, other.Army))
                {
                    count++;
                }
            }
            return count;
        }

        private static int CoverIndex(RegionCover cover)
        {
            int index = (int)cover;
            return Mathf.Clamp(index, 0, INTERVENING_COVER_VALUES.Length - 1);
        }

        /// <summary>
        /// The cover the region gives a golem of the class; the golem's cover bonus and modifier
        /// are not part of it.
        /// </summary>
        public static int GetRegionInfoCoverValue(Region region, GolemClass golemClass, Golem golem)
        {
            if (region == null)
            {
                return 0;
            }
            int classIndex = Mathf.Clamp((int)golemClass, 0, REGION_COVER_VALUES.GetLength(1) - 1);
            return REGION_COVER_VALUES[CoverIndex(region.CurrentRegionCover), classIndex];
        }

        /// <summary>
        /// The terrain cover of the golem's region against an attack; melee attacks pass terrain by
        /// unless the golem keeps it in melee.
        /// </summary>
        public static int GetTotalTerrainCoverMod(Golem golem, bool isMelee, Region region)
        {
            if (golem == null || region == null)
            {
                return 0;
            }
            if (isMelee && !golem.HasStatusFlag(StatusFlags.StatusFlags_TerrainModAppliesToMelee))
            {
                return 0;
            }
            return GetRegionInfoCoverValue(region, golem.golemClass, golem);
        }

        /// <summary>
        /// The first region between the two ends of the path that blocks sight from the attacker:
        /// one flagged to block it, or one at least two levels above the attacker and the target.
        /// Null when sight is clear.
        /// </summary>
        public static Region LOSBlocked(Golem attacker, List<Region> attackPath)
        {
            if (attacker == null || attackPath == null || attackPath.Count < 3)
            {
                return null;
            }
            Region from = attackPath[0];
            Region to = attackPath[attackPath.Count - 1];
            for (int i = 1; i < attackPath.Count - 1; i++)
            {
                Region region = attackPath[i];
                if (region == null)
                {
                    continue;
                }
                if (region.HasStatusFlag(StatusFlags.StatusFlags_BlocksLOS))
                {
                    return region;
                }
                if (region.CurrentElevation - from.CurrentElevation >= 2 && region.CurrentElevation > to.CurrentElevation)
                {
                    return region;
                }
            }
            return null;
        }

        /// <summary>
        /// The attacker's chance to hit the target with the ability, in percent (not clamped):
        /// accuracy, less a contested-range penalty, less the target's dodge and cover. With a
        /// history, each part is written down for the deep dive screens.
        /// </summary>
        public static int GetToHitTarget(Golem attacker, Golem target, Ability ability, List<Region> attackPath, bool isCharge, TargetingInfo.ToHitHistory history)
        {
            if (ability == null || target == null)
            {
                return 0;
            }
            bool ranged = IsRanged(ability);
            bool melee = isCharge || IsMelee(ability);
            Region targetRegion = target.CurrentLocation;

            int accuracyBonus = ability.accuracyBonus.Current;

            int contestedRange = 0;
            if (ranged && attacker != null && CountEnemiesInRegion(attacker, attacker.CurrentLocation) > 0)
            {
                contestedRange = BASE_CONTESTED_RANGE_PENALTY + target.CurrentContestedRangedDefenseModifier - attacker.CurrentContestedRangedAttackModifier;
                contestedRange = Mathf.Max(0, contestedRange);
            }

            int dodge = target.CurrentDodge;

            int terrainCover = 0;
            if (attacker == null || !attacker.HasStatusFlag(StatusFlags.StatusFlags_IgnoresTerrainCover))
            {
                terrainCover = GetTotalTerrainCoverMod(target, melee, targetRegion);
            }
            int coverBonus = target.CoverBonus;
            float coverModifier = target.CoverModifier;

            int interveningCover = 0;
            string interveningLines = string.Empty;
            int shadowCover = 0;
            string shadowLine = string.Empty;
            if (ranged && attackPath != null && attackPath.Count > 2)
            {
                int highest = int.MinValue;
                for (int i = 1; i < attackPath.Count - 1; i++)
                {
                    Region region = attackPath[i];
                    if (region == null)
                    {
                        continue;
                    }
                    highest = Mathf.Max(highest, region.CurrentElevation);
                    if (attacker == null || !attacker.HasStatusFlag(StatusFlags.StatusFlags_IgnoresInterveningTerrainCover))
                    {
                        int cover = INTERVENING_COVER_VALUES[CoverIndex(region.CurrentRegionCover)];
                        if (cover > 0)
                        {
                            interveningCover += cover;
                            interveningLines += region.CurrentRegionCover.ToString() + "-" + cover + "\n";
                        }
                    }
                }
                Region attackerRegion = attackPath[0];
                if (targetRegion != null && attackerRegion != null && highest > targetRegion.CurrentElevation && highest > attackerRegion.CurrentElevation)
                {
                    shadowCover = SHADOW_COVER_DODGE_INCREASE;
                    shadowLine = highest + ">" + targetRegion.CurrentElevation;
                }
            }

            int occupationCover = 0;
            string occupationLines = string.Empty;
            if (targetRegion != null)
            {
                for (int i = 0; i < targetRegion.occupyingGolems.Length; i++)
                {
                    Golem other = targetRegion.occupyingGolems[i];
                    if (other != null && other != target && other.Alive && !other.IsDummy && other.Army == target.Army && other.golemClass > target.golemClass)
                    {
                        occupationCover += OCCUPATION_COVER;
                        occupationLines += other.golemClass.ToString() + "-" + OCCUPATION_COVER + "\n";
                    }
                }
            }

            int netCover = (int)((terrainCover + coverBonus) * coverModifier) + interveningCover + shadowCover + occupationCover;
            int total = (accuracyBonus - contestedRange) + BASE_TO_HIT - dodge - netCover;
            if (ranged && attacker != null && LOSBlocked(attacker, attackPath) != null)
            {
                total = 0;
            }

            if (history != null)
            {
                history.Clear();
                history.historyDouble["accuracyBase"] = ability.accuracyBonus.Base;
                history.historyDouble["accuracyBonus"] = accuracyBonus;
                history.historyDouble["contestedRange"] = contestedRange;
                history.historyDouble["dodge"] = dodge;
                history.historyDouble["terrainCover"] = terrainCover;
                history.historyDouble["coverBonus"] = coverBonus;
                history.historyDouble["coverModifier"] = coverModifier - 1f;
                history.historyDouble["interveningCover"] = interveningCover;
                history.historyDouble["shadowCover"] = shadowCover;
                history.historyDouble["occupationCover"] = occupationCover;
                history.historyDouble["total"] = total;
                history.historyString["accuracyBonus"] = ability.accuracyBonus.History();
                history.historyString["dodge"] = target.GetStatisticDodge().History();
                history.historyString["terrainCover"] = (targetRegion == null ? RegionCover.RegionCover_None : targetRegion.CurrentRegionCover).ToString() + "-" + terrainCover;
                history.historyString["coverBonus"] = target.GetStatisticCoverBonus().History();
                history.historyString["shadowCover"] = shadowLine;
                history.historyString["occupationCover"] = occupationLines;
                history.historyString["interveningCover"] = interveningLines;
            }
            return total;
        }

        /// <summary>
        /// Damage of a hit after armour: armour takes off what the attack does not ignore; a
        /// critical hit passes armour and a super critical hit also doubles.
        /// </summary>
        public static int GetAttackDamage(Golem attacker, Golem target, int damage, int dieRoll, int toHit, int ignoresArmor, TargetingInfo.DamageHistory history)
        {
            if (target == null)
            {
                return Mathf.Max(0, damage);
            }
            int armor = Mathf.Max(0, target.CurrentArmor - Mathf.Max(0, ignoresArmor));
            bool superCritical = CheckRolledSuperCriticalHit(target, dieRoll);
            bool critical = superCritical || CheckCriticalHit(attacker, target, dieRoll, toHit);
            int result;
            if (critical)
            {
                armor = 0;
                result = damage * (superCritical ? SUPER_CRITICAL_DAMAGE_MULTIPLIER : 1);
            }
            else
            {
                result = damage - armor;
            }
            result = Mathf.Max(0, result);
            if (history != null)
            {
                history.historyDouble["armor"] = armor;
                history.historyDouble["damageTotal"] = result;
            }
            return result;
        }

        #endregion

        #region Costs

        /// <summary>
        /// Everything that keeps the ability from being used now.
        /// </summary>
        public static AbilityUseStatus GetAbilityUseStatus(Ability ability)
        {
            AbilityUseStatus status = AbilityUseStatus.OK;
            if (ability == null)
            {
                return AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
            }
            Cost cost = ability.CalculateCost(0);
            Army army = ability.Army;
            if (army != null && cost.apCost.Current > army.CurrentAP)
            {
                status |= AbilityUseStatus.NOT_ENOUGH_AP;
            }
            Golem golem = ability.Owner as Golem;
            if (golem == null && ability.Owner is Knight)
            {
                golem = (ability.Owner as Knight).Golem;
            }
            if (golem == null && ability.Owner is Relic)
            {
                golem = (ability.Owner as Relic).Golem;
            }
            if (golem != null && cost.hpCost.Current > 0 && cost.hpCost.Current >= golem.CurrentHealth)
            {
                status |= AbilityUseStatus.NOT_ENOUGH_HP;
            }
            if (army != null && cost.manaCost.Current > army.CurrentMana)
            {
                status |= AbilityUseStatus.NOT_ENOUGH_MANA;
            }
            if (!ability.IgnoreCooldownCosts && (!ability.Available || !ability.HasUsesLeft))
            {
                status |= AbilityUseStatus.NOT_ENOUGH_USES_LEFT;
            }
            return status;
        }

        /// <summary>
        /// A charge costs the attack plus one action point for every step between the two regions.
        /// </summary>
        public static Cost CalculateChargeCost(Golem golem, Ability ability, Region from, Region to)
        {
            Cost abilityCost = ability == null ? new Cost(0, 0, 0) : ability.CalculateCost(0);
            int distance = 0;
            if (from != null && to != null)
            {
                distance = IsoMath.ChessStepDistance(from.worldGridPos, to.worldGridPos);
            }
            return new Cost(abilityCost.apCost.Current + distance, abilityCost.hpCost.Current, abilityCost.manaCost.Current);
        }

        /// <summary>
        /// Leaving a region costs one action point for each enemy golem engaged there; flying
        /// golems leave freely.
        /// </summary>
        public static int GetBreakAwayCost(Golem golem, Region region, MovementType movementType)
        {
            if (movementType == MovementType.MovementType_Fly)
            {
                return 0;
            }
            return CountEnemiesInRegion(golem, region);
        }

        /// <summary>
        /// Mana an army gets for destroying the golem: the per-class amount of the owner's mana rule,
        /// or else the rule's share of the golem's build points.
        /// </summary>
        public static int CalculateManaForDeadGolem(Golem golem)
        {
            if (golem == null || golem.Army == null || golem.ActiveModel == null || golem.ActiveModel.activeScenario == null)
            {
                return 0;
            }
            ArmyManaRule rule = golem.ActiveModel.activeScenario.GetArmyManaRule(golem.Army.PlayerNumber);
            int classMana = 0;
            switch (golem.golemClass)
            {
                case GolemClass.GolemClass_Warsprite: classMana = rule.deadWarspriteMana; break;
                case GolemClass.GolemClass_Ogre: classMana = rule.deadOgreMana; break;
                case GolemClass.GolemClass_Titan: classMana = rule.deadTitanMana; break;
                case GolemClass.GolemClass_Colossus: classMana = rule.deadColossusMana; break;
            }
            if (classMana > 0)
            {
                return classMana;
            }
            return Mathf.FloorToInt(golem.TotalBuildPoints * rule.deadGolemManaMultiplier);
        }

        /// <summary>Renewing a golem costs a tenth of its build points, rounded up.</summary>
        public static int GetGolemRenewalManaCost(Golem golem)
        {
            return Mathf.CeilToInt(golem.TotalBuildPoints / 10f);
        }

        /// <summary>
        /// A living golem of the renewing knight's army that is not renewing already.
        /// </summary>
        public static bool CanRenew(Ability ability, Golem golem)
        {
            return ability != null && golem != null && golem.Alive && golem.Army == ability.Army && !golem.IsRenewing;
        }

        #endregion

        #region Terrain And Movement

        /// <summary>Height of each terrain above the plains.</summary>
        public static int GetTerrainElevation(TerrainType terrainType)
        {
            switch (terrainType)
            {
                case TerrainType.TerrainType_Hills: return 1;
                case TerrainType.TerrainType_Mountains: return 2;
                case TerrainType.TerrainType_Chasms: return -2;
                case TerrainType.TerrainType_Shallows: return -1;
                case TerrainType.TerrainType_Deeps: return -2;
                case TerrainType.TerrainType_Pit: return -1;
                default: return 0;
            }
        }

        private static bool IsWater(TerrainType terrainType)
        {
            return terrainType == TerrainType.TerrainType_Shallows || terrainType == TerrainType.TerrainType_Deeps;
        }

        /// <summary>
        /// Where a golem may stop: never off the map or in the void; mountains and chasms only
        /// flying; the deeps only flying, swimming or as a colossus.
        /// </summary>
        public static bool CanEndMoveInTerrain(TerrainType terrainType, MovementType movementType, GolemClass golemClass)
        {
            switch (terrainType)
            {
                case TerrainType.TerrainType_Invalid:
                case TerrainType.TerrainType_Void:
                    return false;
                case TerrainType.TerrainType_Mountains:
                case TerrainType.TerrainType_Chasms:
                    return movementType == MovementType.MovementType_Fly;
                case TerrainType.TerrainType_Deeps:
                    return movementType == MovementType.MovementType_Fly || movementType == MovementType.MovementType_Swim || golemClass == GolemClass.GolemClass_Colossus;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Where a golem may pass: wherever it may stop, and flying golems over the void too.
        /// </summary>
        public static bool CanMoveThroughTerrain(TerrainType terrainType, MovementType movementType, GolemClass golemClass)
        {
            if (movementType == MovementType.MovementType_Fly)
            {
                return terrainType != TerrainType.TerrainType_Invalid;
            }
            return CanEndMoveInTerrain(terrainType, movementType, golemClass);
        }

        /// <summary>Only flying golems pass over regions held by the enemy.</summary>
        public static bool CanMoveThroughEnemyRegion(Golem golem, MovementType movementType)
        {
            return movementType == MovementType.MovementType_Fly;
        }

        /// <summary>Only flying golems pass over regions with no room left.</summary>
        public static bool CanMoveThroughFullRegion(MovementType movementType)
        {
            return movementType == MovementType.MovementType_Fly;
        }

        private static int BaseTerrainCost(TerrainType terrainType, MovementType movementType)
        {
            if (movementType == MovementType.MovementType_Fly)
            {
                return 1;
            }
            if (movementType == MovementType.MovementType_Swim)
            {
                return IsWater(terrainType) ? 1 : 2;
            }
            switch (terrainType)
            {
                case TerrainType.TerrainType_Hills:
                case TerrainType.TerrainType_Shallows:
                case TerrainType.TerrainType_Wastes:
                case TerrainType.TerrainType_Pit:
                case TerrainType.TerrainType_Swamps:
                    return 2;
                case TerrainType.TerrainType_Deeps:
                    return 3;
                default:
                    return 1;
            }
        }

        /// <summary>
        /// Movement points to cross the region: the terrain's cost plus the bonuses of the region
        /// and the movement for its terrain, cover and obstructions, times their modifiers; at
        /// least 1.
        /// </summary>
        public static int GetMoveThroughCost(Region region, GolemMovement movement, GolemClass golemClass)
        {
            if (region == null)
            {
                return 0;
            }
            MovementType movementType = movement == null ? MovementType.MovementType_Walk : movement.MoveType;
            TerrainType terrain = region.CurrentTerrainType;
            RegionCover cover = region.CurrentRegionCover;
            int obstructions = Mathf.Clamp(region.CurrentObstructionSize, 0, 3);

            float cost = BaseTerrainCost(terrain, movementType);
            cost += region.AllTerrainCostBonus.Current + region.TerrainCostBonus(terrain).Current;
            cost += region.AllCoverCostBonus.Current + region.CoverCostBonus(cover).Current;
            cost += region.AllObstructionCostBonus.Current + region.ObstructionCostBonus(obstructions).Current;
            if (movement != null)
            {
                cost += movement.TerrainCostBonus(terrain).Current + movement.CoverCostBonus(cover).Current + movement.ObstructionCostBonus(obstructions).Current;
            }
            cost *= region.AllTerrainCostMod.Current * region.TerrainCostMod(terrain).Current;
            cost *= region.AllCoverCostMod.Current * region.CoverCostMod(cover).Current;
            cost *= region.AllObstructionCostMod.Current * region.ObstructionCostMod(obstructions).Current;
            if (movement != null)
            {
                cost *= movement.TerrainCostMod(terrain).Current * movement.CoverCostMod(cover).Current * movement.ObstructionCostMod(obstructions).Current;
            }
            return Mathf.Max(1, Mathf.RoundToInt(cost));
        }

        /// <summary>
        /// Action points to stop in the region: one when enemies hold it, unless the movement
        /// ignores contested regions.
        /// </summary>
        public static int GetEndMoveCost(Region region, GolemMovement movement, GolemClass golemClass)
        {
            if (region == null || movement == null)
            {
                return 0;
            }
            if (movement.ignoresContestedRegions.Current)
            {
                return 0;
            }
            Golem golem = movement.Owner as Golem;
            return (golem != null && CountEnemiesInRegion(golem, region) > 0) ? 1 : 0;
        }

        /// <summary>The movement points the region info screen shows for crossing the region.</summary>
        public static int GetRegionInfoMPCost(Region region, GolemMovement movement, GolemClass golemClass)
        {
            return GetMoveThroughCost(region, movement, golemClass);
        }

        #endregion

        #region Displacement

        private static readonly GridPoint[] DIRECTIONS = new GridPoint[] {
            new GridPoint(1, 0), new GridPoint(1, 1), new GridPoint(0, 1), new GridPoint(-1, 1),
            new GridPoint(-1, 0), new GridPoint(-1, -1), new GridPoint(0, -1), new GridPoint(1, -1),
        };

        /// <summary>
        /// The attacker displaces the target unless the target is immune or sits in a heavier
        /// defence class; a critical hit displaces anyway.
        /// </summary>
        public static bool CheckIfDisplacementAllowed(Golem attacker, Golem target, int dieRoll, int toHit)
        {
            if (target == null || target.HasStatusFlag(StatusFlags.StatusFlags_IgnoreDisplacement))
            {
                return false;
            }
            if (attacker == null)
            {
                return true;
            }
            int offense = GOLEM_DEFENSE_RATINGS[Mathf.Clamp((int)attacker.CurrentDisplacementOffenseClass, 0, GOLEM_DEFENSE_RATINGS.Length - 1)];
            int defense = GOLEM_DEFENSE_RATINGS[Mathf.Clamp((int)target.CurrentDisplacementDefenseClass, 0, GOLEM_DEFENSE_RATINGS.Length - 1)];
            return offense >= defense || CheckCriticalHit(attacker, target, dieRoll, toHit);
        }

        /// <summary>
        /// One of the eight grid directions, at random among those that lead to a region of the
        /// map; as a flat vector (x, 0, z).
        /// </summary>
        public static Vector3 GetRandomDirection(Map map, Golem golem, Region region)
        {
            List<GridPoint> open = new List<GridPoint>();
            for (int i = 0; i < DIRECTIONS.Length; i++)
            {
                Region next = region == null ? null : Step(map, region, DIRECTIONS[i]);
                if (next != null && next.CurrentTerrainType != TerrainType.TerrainType_Invalid)
                {
                    open.Add(DIRECTIONS[i]);
                }
            }
            GridPoint direction = open.Count > 0 ? open[UnityEngine.Random.Range(0, open.Count)] : DIRECTIONS[UnityEngine.Random.Range(0, DIRECTIONS.Length)];
            return (Vector3)direction;
        }

        private static Region Step(Map map, Region from, GridPoint direction)
        {
            return map.GetRegionFromIndex(from.mapIndex.x + direction.x, from.mapIndex.y + direction.y);
        }

        private static GridPoint ToGridStep(Vector3 direction)
        {
            if (direction.sqrMagnitude < 0.0001f)
            {
                return GridPoint.zero;
            }
            Vector3 normal = direction.normalized;
            return new GridPoint(Mathf.RoundToInt(normal.x), Mathf.RoundToInt(normal.z));
        }

        private static Vector3 Between(Region from, Region to)
        {
            if (from == null || to == null)
            {
                return Vector3.zero;
            }
            return new Vector3(to.mapIndex.x - from.mapIndex.x, 0f, to.mapIndex.y - from.mapIndex.y);
        }

        /// <summary>
        /// The next region one step on from currentRegion for the push: random pushes follow the
        /// given direction, directional pushes lead away from the attacker, pulls and
        /// attacker-to-target lead toward their goal, and home pushes lead toward the pushed
        /// golem's nearest deployment region. A step onto a region the golem cannot pass stays on
        /// currentRegion, unless ignoreEnd lets it pass over that region.
        /// </summary>
        public static Region GetDisplacementRegionDirectional(Ability ability, PushBehavior pushBehavior, Map map, Golem attacker, Region attackerRegion, Golem target, Region targetRegion, Golem pushed, Region currentRegion, Vector3 direction, bool ignoreEnd = false)
        {
            if (map == null || currentRegion == null || pushed == null)
            {
                return currentRegion;
            }
            Vector3 heading = direction;
            switch (pushBehavior)
            {
                case PushBehavior.PushBehavior_Directional:
                    heading = Between(attackerRegion, targetRegion);
                    break;
                case PushBehavior.PushBehavior_Pull:
                    heading = Between(currentRegion, attackerRegion);
                    break;
                case PushBehavior.PushBehavior_AttackerToTarget:
                    heading = Between(currentRegion, targetRegion);
                    break;
                case PushBehavior.PushBehavior_Home:
                    Region home = null;
                    int best = int.MaxValue;
                    List<Region> spawns = map.GetAllSpawnLocationsForArmy(pushed.Army);
                    for (int i = 0; i < spawns.Count; i++)
                    {
                        int distance = IsoMath.ChessStepDistance(currentRegion.mapIndex, spawns[i].mapIndex);
                        if (distance < best)
                        {
                            best = distance;
                            home = spawns[i];
                        }
                    }
                    heading = Between(currentRegion, home);
                    break;
            }
            GridPoint step = ToGridStep(heading);
            if (step == GridPoint.zero)
            {
                return currentRegion;
            }
            Region next = Step(map, currentRegion, step);
            if (next == null || next.CurrentTerrainType == TerrainType.TerrainType_Invalid)
            {
                return currentRegion;
            }
            if (ignoreEnd)
            {
                return next;
            }
            bool passable = CanMoveThroughTerrain(next.CurrentTerrainType, MovementType.MovementType_Walk, pushed.golemClass) && next.CanFit(pushed);
            return passable ? next : currentRegion;
        }

        #endregion
    }
}
