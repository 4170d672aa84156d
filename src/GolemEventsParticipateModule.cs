/// <summary>
/// Declares a UI module subclass that adds no fields or behavior.
/// </summary>
public class GolemEventsParticipateModule : UIModule
{
}
