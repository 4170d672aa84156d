/*
 * Exposes a call stack as frames, fetched by index or all together.
 */
namespace ZENVORIA.Logging
{
    public interface IStackTrace
    {
        int FrameCount { get; }
        IStackFrame GetFrame(int index);
        IStackFrame[] GetFrames();
        string ToString();
    }
}
