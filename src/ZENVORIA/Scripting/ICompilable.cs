using System.IO;

namespace ZENVORIA.Scripting
{
    /// <summary>
    /// Implemented by engines that can compile a script once and run it many times.
    /// </summary>
    public interface ICompilable
    {
        /// <summary>
        /// Compiles the script (source) represented by the Reader for later execution.
        /// </summary>
        CompiledScript Compile(TextReader reader);

        /// <summary>
        /// Compiles the script (source) for later execution.
        /// </summary>
        CompiledScript Compile(string script);
    }
}
