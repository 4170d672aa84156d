/*
 * Holds a script's reader and writers and its named attributes, grouped into integer-numbered
 * scopes, each backed by an IBindings that can be read or replaced; lookups take a name and
 * optionally a scope.
 */
using System.Collections.Generic;
using System.IO;

namespace ZENVORIA.Scripting
{

    public interface IScriptContext
    {
        TextWriter Writer { get; set; }
        TextWriter ErrorWriter { get; set; }
        TextReader Reader { get; set; }
        object GetAttribute(string name);
        object GetAttribute(string name, int scope);
        int GetAttributesScope(string name);
        object RemoveAttribute(string name, int scope);
        void SetAttribute(string name, object value, int scope);
        IEnumerable<int> GetScopes();
        IBindings GetBindings(int scope);
        void SetBindings(IBindings bindings, int scope);
    }
}
