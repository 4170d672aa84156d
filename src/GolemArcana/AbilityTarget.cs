namespace GolemArcana
{
    /// <summary>
    /// Names for an ability's target affiliation as targeting reads them. None is the value an
    /// ability holds when its data names no target type.
    /// </summary>
    public static class AbilityTarget
    {
        public const AbilityTargetAffiliationType None = default(AbilityTargetAffiliationType);
    }
}
