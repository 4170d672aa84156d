/*
 * Holds shared stacking-category strings: a none value plus knight, relic-or-construct, friendly
 * and enemy suffixes, all static and assignable.
 */
using ActionEngine;
namespace GolemArcana {
public static class StatModCategory {
    public static string STACKING_CATEGORY_NONE = "none";
    public static string STACKING_CATEGORY_KNIGHT_SUFFIX = "Knight";
    public static string STACKING_CATEGORY_RELIC_CONSTRUCT_SUFFIX = "RelicOrConstruct";
    public static string STACKING_CATEGORY_FRIENDLY_SUFFIX = "Friendly";
    public static string STACKING_CATEGORY_ENEMY_SUFFIX = "Enemy";
}
}
