/*
 * Holds script attributes in two bindings maps chosen by scope number: engine (100), then global
 * (200). Lookups without a scope walk the fixed scopes array in that order, so an engine attribute
 * hides a global one of the same name. Calls that take a scope go through GetBindings, which
 * throws on any other number. The global bindings may be replaced by null, and every reader checks
 * for that, while setting an attribute into that missing scope throws.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ZENVORIA.Scripting
{
    /// <summary>
    /// A script context with two scopes: the engine's own attributes, searched first, and the
    /// global ones that engines share. Output goes to the process's standard streams unless set.
    /// </summary>
    public class ScriptContext : IScriptContext
    {
        public const int EngineScope = 100;
        public const int GlobalScope = 200;

        /// <summary>
        /// This is the search order for GetAttributesScope and the order GetScopes reports, engine
        /// first.
        /// </summary>
        private static readonly int[] scopes = new int[] { EngineScope, GlobalScope };

        private IBindings engineBindings = new SimpleBindings();
        private IBindings globalBindings = new SimpleBindings();

        public ScriptContext()
        {
            Writer = Console.Out;
            ErrorWriter = Console.Error;
            Reader = Console.In;
        }

        public TextWriter Writer { get; set; }
        public TextWriter ErrorWriter { get; set; }
        public TextReader Reader { get; set; }

        public object GetAttribute(string name)
        {
            int scope = GetAttributesScope(name);
            // A name found in no scope yields null, the same as a name bound to null.
            return scope < 0 ? null : GetAttribute(name, scope);
        }

        public object GetAttribute(string name, int scope)
        {
            IBindings bindings = GetBindings(scope);
            object value;
            // TryGetValue is used, so a missing name or a null global scope gives null rather than
            // an exception.
            if (bindings != null && bindings.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// The first scope holding the name, or -1 when none does.
        /// </summary>
        public int GetAttributesScope(string name)
        {
            foreach (int scope in scopes)
            {
                IBindings bindings = GetBindings(scope);
                // The check uses ContainsKey, so a name bound to null still counts as present. An
                // engine-scope null therefore hides a global value of the same name.
                if (bindings != null && bindings.ContainsKey(name))
                {
                    return scope;
                }
            }
            return -1;
        }

        public object RemoveAttribute(string name, int scope)
        {
            IBindings bindings = GetBindings(scope);
            object value;
            if (bindings != null && bindings.TryGetValue(name, out value))
            {
                // The removed value is returned. A missing name, or a null global scope, returns
                // null.
                bindings.Remove(name);
                return value;
            }
            return null;
        }

        public void SetAttribute(string name, object value, int scope)
        {
            IBindings bindings = GetBindings(scope);
            // Only a global scope set to null gets here, since an unknown scope number already
            // threw in GetBindings.
            if (bindings == null)
            {
                throw new InvalidOperationException("no bindings are set for scope " + scope);
            }
            bindings[name] = value;
        }

        public IEnumerable<int> GetScopes()
        {
            return scopes;
        }

        public IBindings GetBindings(int scope)
        {
            switch (scope)
            {
                case EngineScope: return engineBindings;
                case GlobalScope: return globalBindings;
            }
            throw new ArgumentException("invalid scope " + scope);
        }

        /// <summary>
        /// The engine scope must have bindings; the global scope may be given null.
        /// </summary>
        public void SetBindings(IBindings bindings, int scope)
        {
            switch (scope)
            {
                case EngineScope:
                    // Engine bindings are never null, so engine-scope reads and sets cannot hit a
                    // missing map.
                    if (bindings == null)
                    {
                        throw new ArgumentNullException("bindings");
                    }
                    engineBindings = bindings;
                    break;
                case GlobalScope:
                    globalBindings = bindings;
                    break;
                default:
                    throw new ArgumentException("invalid scope " + scope);
            }
        }
    }
}
