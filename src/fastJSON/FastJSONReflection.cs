namespace fastJSON
{
    /// <summary>
    /// Reflection helpers of the JSON code: the delegate type of a cached member getter.
    /// </summary>
    internal static class FastJSONReflection
    {
        /// <summary>
        /// Reads one member of the given object.
        /// </summary>
        public delegate object GenericGetter(object obj);
    }
}
