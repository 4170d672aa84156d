namespace GolemArcana
{
    /// <summary>
    /// Names for an ability's target affiliation, as the knight widgets compare them.
    /// </summary>
    public static class TargetType
    {
        public const AbilityTargetAffiliationType TargetType_Self = AbilityTargetAffiliationType.AbilityTargetAffiliationType_Self;
    }
}
