using System;
using System.IO;

namespace ZENVORIA.Scripting.SimpleSh
{
    /// <summary>
    /// Runs SimpleSh scripts: commands separated by line breaks or ';', each a command name
    /// followed by its arguments, separated by blanks; "double" or 'single' quotes keep blanks
    /// in an argument (a backslash escapes the next character inside double quotes), and a
    /// word starting with '#' begins a comment to the end of the line. A command name is looked
    /// up in the context's attributes: a bound method or a delegate is called with the
    /// arguments, converted to its parameter types; any other value, named alone, is the
    /// command's result. A result other than null is written to the context's Writer, and the
    /// script's value is the last command's result.
    /// </summary>
    public class SimpleShScriptEngine : IScriptEngine, ICompilable
    {
        private readonly IScriptEngineFactory factory;
        private IScriptContext context = new ScriptContext();

        public SimpleShScriptEngine(IScriptEngineFactory factory)
        {
            this.factory = factory;
        }

        public IScriptEngineFactory Factory { get { return factory; } }

        public IScriptContext Context
        {
            get { return context; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                context = value;
            }
        }

        public IBindings CreateBindings()
        {
            return new SimpleBindings();
        }

        public object Eval(string script)
        {
            return Eval(script, context);
        }

        public object Eval(string script, IBindings bindings)
        {
            return Eval(script, ContextWith(bindings));
        }

        public object Eval(string script, IScriptContext scriptContext)
        {
            return Compile(script).Eval(scriptContext);
        }

        public object Eval(TextReader reader)
        {
            return Eval(reader.ReadToEnd(), context);
        }

        public object Eval(TextReader reader, IBindings bindings)
        {
            return Eval(reader.ReadToEnd(), ContextWith(bindings));
        }

        public object Eval(TextReader reader, IScriptContext scriptContext)
        {
            return Eval(reader.ReadToEnd(), scriptContext);
        }

        public object Get(string name)
        {
            return context.GetAttribute(name, ScriptContext.EngineScope);
        }

        public void Put(string name, object value)
        {
            context.SetAttribute(name, value, ScriptContext.EngineScope);
        }

        public IBindings GetBindings(int scope)
        {
            return context.GetBindings(scope);
        }

        public void SetBindings(IBindings bindings, int scope)
        {
            context.SetBindings(bindings, scope);
        }

        public CompiledScript Compile(string script)
        {
            return new SimpleShCompiledScript(script);
        }

        public CompiledScript Compile(TextReader reader)
        {
            return Compile(reader.ReadToEnd());
        }

        /// <summary>
        /// A context like the engine's own, with the given bindings as its engine scope.
        /// </summary>
        private IScriptContext ContextWith(IBindings bindings)
        {
            ScriptContext result = new ScriptContext();
            result.Writer = context.Writer;
            result.ErrorWriter = context.ErrorWriter;
            result.Reader = context.Reader;
            result.SetBindings(bindings, ScriptContext.EngineScope);
            result.SetBindings(context.GetBindings(ScriptContext.GlobalScope), ScriptContext.GlobalScope);
            return result;
        }
    }
}
