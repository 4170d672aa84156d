namespace GolemArcana
{
    /// <summary>
    /// Named banner clip values the 3D flags compare against.
    /// </summary>
    public static class MagicClipDef
    {
        public const BannerClip MagicClipDef_None = BannerClip.NONE;
    }
}
