/// <summary>
/// Sent before a golem is selected from the stylus; a module that must not let a golem be selected
/// now (a modal screen) consumes it, and the sender then drops the selection.
/// </summary>
public class UIBlockGolemSelectionMessage : UIMessage
{
	public UIBlockGolemSelectionMessage() : base()
	{
		MessageName = "UIBlockGolemSelectionMessage";
	}

	public bool GolemMessagingBlocked { get { return Consumed; } }
}
