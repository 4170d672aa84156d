using System.Collections;
using System.Collections.Generic;
using Parse;
using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// Sends the game's push notifications through the backend: a game invite is saved as a GameInvite
/// object holding the notification for each invited user's devices.
/// </summary>
public class PushNotificationsManager : SceneSingletonBehavior<PushNotificationsManager>
{
	private static ILog log = ZENVORIA.Logging.Logger.GetLogger("PushNotificationsManager");

	public void SendGameInvitePushNotification(string[] users, string url, string hostName, string scenarioName, int numberOfArmies)
	{
		if (users == null || users.Length == 0)
		{
			return;
		}
		string alert = Localize.Strings.T("{0} invites you to play {1} ({2} players)", hostName, scenarioName, numberOfArmies);
		ParseObject invite = new ParseObject("GameInvite");
		invite["users"] = new List<string>(users);
		invite["alert"] = alert;
		invite["action"] = "join/" + url;
		invite["host"] = hostName;
		StartCoroutine(SaveInvite(invite));
	}

	private IEnumerator SaveInvite(ParseObject invite)
	{
		var saveTask = invite.SaveAsync();
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}
		string error;
		if (!TaskUtil.TaskSuccess(saveTask, out error))
		{
			log.Warn("Game invite notification not sent: " + error);
		}
	}
}
