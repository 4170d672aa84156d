/*
 * Evaluates script text from a string or TextReader, optionally under given bindings or a full
 * context, and returns the result as an object; Get and Put reach named values.
 */
using System.IO;

namespace ZENVORIA.Scripting
{
    public interface IScriptEngine
    {
        IBindings CreateBindings();
        object Eval(TextReader reader);
        object Eval(TextReader reader, IBindings bindings);
        object Eval(TextReader reader, IScriptContext context);
        object Eval(string script);
        object Eval(string script, IBindings bindings);
        object Eval(string script, IScriptContext context);
        object Get(string name);
        void Put(string name, object value);
        IBindings GetBindings(int scope);
        void SetBindings(IBindings bindings, int scope);
        IScriptContext Context { get; set; }
        IScriptEngineFactory Factory { get; }
    }
}
