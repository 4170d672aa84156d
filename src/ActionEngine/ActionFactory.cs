/*
 * Declares a delegate that builds an Action from an ActionEnvironment and a Hashtable.
 */
using System;
using System.Collections;

namespace ActionEngine
{
    public delegate Action ActionFactory(
        ActionEnvironment environment,
        Hashtable json);
}
