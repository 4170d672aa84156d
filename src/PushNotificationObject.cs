/// <summary>
/// One push notification: its text, the action it offers ("join/&lt;game&gt;" for an invite) and the invite it belongs to.
/// </summary>
public class PushNotificationObject
{
	public string alertBody;
	public string action;
	public string gameInviteObjectID;
}
