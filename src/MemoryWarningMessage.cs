/// <summary>
/// A UIMessage with no fields of its own and an empty constructor.
/// </summary>
public class MemoryWarningMessage : UIMessage
{

    public MemoryWarningMessage()
    { }
}
