/*
 * Holds static helpers for generated game enums: a shared undeployed-state constant, an upper-case
 * faction name without its prefix, a fixed table of which codices each faction may use, and a
 * lookup that finds an enum's type from the prefix of one of its value names.
 */
using System;
using System.Collections.Generic;

namespace GolemArcana {
/// <summary>
/// Extension methods and helper methods for Enums defined in the GolemEnum.cs generated file
/// </summary>
public static class GolemEnum {
    /// <summary>
    /// Named alias for the undeployed deployment state; being const, its value is compiled into
    /// each caller.
    /// </summary>
    public const DeploymentState GOLEM_UNDEPLOYED = DeploymentState.DeploymentState_Undeployed;

    /// <summary>
    /// Returns string version of Faction
    /// </summary>
    public static string FactionToString(Faction faction) {
        // Drops the first eight characters, the length of the Faction_ prefix, then upper-cases
        // the rest, e.g. Faction_Clan_Sunu becomes CLAN_SUNU.
        return faction.ToString().Remove(0, "Faction_".Length).ToUpper();
    }

    /// <summary>
    /// Test if Codex matches Faction
    /// </summary>
    public static bool CodexMatchesFaction(Codex codex, Faction faction) {
        // A None on either side never matches, whatever the table below says.
        if (faction == Faction.Faction_None || codex == Codex.Codex_None) return false;

        // Each faction allows its own subset of Durani, Gudanna, Zikia and Urugal; a faction with
        // no case here, or a codex outside its subset, breaks out and returns false.
        switch (faction) {
        case Faction.Faction_Durani_Empire:
            if (codex == Codex.Codex_Durani ||
                codex == Codex.Codex_Zikia ||
                codex == Codex.Codex_Urugal) {
                return true;
            }
            break;

        case Faction.Faction_Gudanna_Dominion:
            if (codex == Codex.Codex_Gudanna ||
                codex == Codex.Codex_Zikia ||
                codex == Codex.Codex_Urugal) {
                return true;
            }
            break;

        case Faction.Faction_Mercenary_Kings:
            if (codex == Codex.Codex_Zikia ||
                codex == Codex.Codex_Urugal) {
                return true;
            }
            break;

        case Faction.Faction_Crown_of_Uruk:
            if (codex == Codex.Codex_Gudanna ||
                codex == Codex.Codex_Urugal) {
                return true;
            }
            break;

        case Faction.Faction_Blood_of_Uruk:
            if (codex == Codex.Codex_Gudanna ||
                codex == Codex.Codex_Zikia) {
                return true;
            }
            break;

        case Faction.Faction_Upper_Hamazi:
            if (codex == Codex.Codex_Durani ||
                codex == Codex.Codex_Urugal) {
                return true;
            }
            break;

        case Faction.Faction_Lower_Hamazi:
            if (codex == Codex.Codex_Durani ||
                codex == Codex.Codex_Zikia) {
                return true;
            }
            break;

        case Faction.Faction_Samula_Tribe:
            if (codex == Codex.Codex_Zikia) {
                return true;
            }
            break;

        case Faction.Faction_Clan_Sunu:
            if (codex == Codex.Codex_Urugal) {
                return true;
            }
            break;
        }
        return false;
    }

    public static Type GetEnumTypeByNamingConvention(string enumValue) {
        // Takes the text before the first underscore as the type name, e.g. Faction_None gives
        // Faction, so the value passed in must contain an underscore.
        string typeString = enumValue.Substring(0, enumValue.IndexOf("_"));
        return Utilities.GetTypeFromAssemblyUnQualifiedName(typeString);
    }
}
}
