#pragma warning disable 1591

using System;
using UnityEngine;

namespace fastJSON
{
    /// <summary>
    /// Used to make fastJSON use Deserialize(string) instead of constructors. This is handy in situations where you don't control object construction, and hence they don't contain the default constructor.
    /// </summary>
    /// <param name="data">The serialized JSON representation of the object</param>
    public delegate object Deserialize(string data);

    /// <summary>
    /// Use it to override the default serialization of objects and component types you specify
    /// </summary>
    public delegate string Serialize(object data);

    /// <summary>
    /// Pairs a member name with its cached getter, so each read avoids reflection.
    /// </summary>
    internal struct Getters
    {
        public string Name;
        public FastJSONReflection.GenericGetter Getter;
    }

    /// <summary>
    /// Bit values: a property info may be both Filled and CanWrite.
    /// </summary>
    [Flags]
    internal enum myPropInfoFlags : int
    {
        /// <summary>
        /// Set once the property info is populated.
        /// </summary>
        Filled = 1,
        /// <summary>
        /// Set when the member accepts assignment during deserialization.
        /// </summary>
        CanWrite = 2,
    }
}
