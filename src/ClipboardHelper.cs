/*
 * Reads and writes clipboard text through a static non-public GUIUtility property found by
 * reflection, caching the lookup so later accesses skip it.
 */
using System;
using System.Reflection;
using UnityEngine;

public class ClipboardHelper
{
    private static PropertyInfo m_systemCopyBufferProperty = null;
    /// <summary>
    /// Throws when the property isn't found, which leaves the cache null so the next call retries
    /// the lookup.
    /// </summary>
    private static PropertyInfo GetSystemCopyBufferProperty()
    {
        if (m_systemCopyBufferProperty == null)
        {
            Type T = typeof(GUIUtility);
            m_systemCopyBufferProperty = T.GetProperty("systemCopyBuffer", BindingFlags.Static | BindingFlags.NonPublic);
            if (m_systemCopyBufferProperty == null)
                throw new Exception("Can't access internal member 'GUIUtility.systemCopyBuffer' it may have been removed / renamed");
        }

        return m_systemCopyBufferProperty;
    }

    public static string clipBoard
    {
        get
        {
            PropertyInfo P = GetSystemCopyBufferProperty();
            // The target is null because the property is static.
            return (string)P.GetValue(null, null);
        }
        set
        {
            PropertyInfo P = GetSystemCopyBufferProperty();
            P.SetValue(null, value, null);
        }
    }
}
