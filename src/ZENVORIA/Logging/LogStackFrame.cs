/*
 * Captures, at construction, the text of one diagnostic stack frame: the method, the source file
 * and the line. It renders them as "method (file:line)", or as the method alone when no file is
 * known.
 */
namespace ZENVORIA.Logging
{
    /// <summary>
    /// One frame of a <see cref="LogStackTrace"/>.
    /// </summary>
    internal sealed class LogStackFrame : IStackFrame
    {
        private readonly string method;
        private readonly string fileName;
        private readonly int fileLineNumber;

        public LogStackFrame(System.Diagnostics.StackFrame frame)
        {
            System.Reflection.MethodBase m = frame.GetMethod();
            // A frame with no method gives "?". A method with no declaring type gives only its
            // name. Otherwise the declaring type's full name is joined to the method name by a
            // dot.
            method = m == null ? "?" : (m.DeclaringType == null ? m.Name : m.DeclaringType.FullName + "." + m.Name);
            fileName = frame.GetFileName();
            fileLineNumber = frame.GetFileLineNumber();
        }

        public string Method { get { return method; } }
        public string FileName { get { return fileName; } }
        public int FileLineNumber { get { return fileLineNumber; } }

        public override string ToString()
        {
            // With no file name, the line number is left out as well.
            if (string.IsNullOrEmpty(fileName))
            {
                return method;
            }
            return method + " (" + fileName + ":" + fileLineNumber + ")";
        }
    }
}
