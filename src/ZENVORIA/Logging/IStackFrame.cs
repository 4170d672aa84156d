/*
 * Describes one call-stack frame by method, file and line number.
 */
namespace ZENVORIA.Logging
{
    public interface IStackFrame
    {
        string Method { get; }
        string FileName { get; }
        int FileLineNumber { get; }
    }
}
