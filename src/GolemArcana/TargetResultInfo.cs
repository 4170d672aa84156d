namespace GolemArcana
{
    /// <summary>
    /// One target's outcome of an ability, as the battle log shows it.
    /// </summary>
    public class TargetResultInfo
    {
        public string targetPlayer;
        public string targetName;
        public string abilityName;
        public string success;
        public Region region;
    }
}
