namespace GolemArcana
{
    /// <summary>
    /// Named SKU states the store lists compare against.
    /// </summary>
    public static class SKUData
    {
        public const SKU.NewSKU IS_NEW = SKU.NewSKU.New;
    }
}
