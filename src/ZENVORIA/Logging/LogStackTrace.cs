using System.Text;

namespace ZENVORIA.Logging
{
    /// <summary>
    /// The call stack at a log call, starting at the frame that called the log.
    /// </summary>
    internal sealed class LogStackTrace : IStackTrace
    {
        private readonly IStackFrame[] frames;

        /// <param name="skipFrames">Frames of the logging framework itself to leave out.</param>
        public LogStackTrace(int skipFrames)
        {
            System.Diagnostics.StackFrame[] raw = new System.Diagnostics.StackTrace(skipFrames + 1, true).GetFrames();
            if (raw == null)
            {
                raw = new System.Diagnostics.StackFrame[0];
            }
            frames = new IStackFrame[raw.Length];
            for (int i = 0; i < raw.Length; i++)
            {
                frames[i] = new LogStackFrame(raw[i]);
            }
        }

        public int FrameCount { get { return frames.Length; } }

        public IStackFrame GetFrame(int index)
        {
            return frames[index];
        }

        public IStackFrame[] GetFrames()
        {
            return (IStackFrame[])frames.Clone();
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < frames.Length; i++)
            {
                builder.Append("  at ").Append(frames[i].ToString()).Append('\n');
            }
            return builder.ToString();
        }
    }
}
