namespace ZENVORIA.Scripting
{
    /// <summary>
    /// A script that an engine has compiled once (see <see cref="ICompilable"/>), to be run any
    /// number of times.
    /// </summary>
    public abstract class CompiledScript
    {
        /// <summary>
        /// Runs the script with the given context; gives the value of the last statement.
        /// </summary>
        public abstract object Eval(IScriptContext context);
    }
}
