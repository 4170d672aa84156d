/*
 * Fills a BugReport object from the description box, app version, platform, the primary account's
 * username when there is one, and, if asked, the captured log, then saves it in a coroutine and
 * pools the module; a failed save only logs a warning.
 */
using System.Collections;
using Parse;
using UnityEngine;
using ZENVORIA.Logging;

/// <summary>
/// Lets a player describe a bug and sends the report, with the recent log when asked, to the backend as a BugReport.
/// </summary>
public class BugSubmitter : UIModule
{
	[SerializeField]
	private UIInput descriptionInput;

	private bool attachLog;
	private RollingLogCapture logCapture;

	private static string prefabName = "UIPrefabs/BugSubmitter";

	public static BugSubmitter CreateMe(bool attachLog, RollingLogCapture logCapture)
	{
		BugSubmitter module = UIModule.GetModuleByType<BugSubmitter>(prefabName);
		module.attachLog = attachLog;
		module.logCapture = logCapture;
		return module;
	}

	public void OnSubmitClicked()
	{
		ParseObject report = new ParseObject("BugReport");
		report["description"] = descriptionInput.value;
		report["appVersion"] = AppVersionInfo.BundleVersion;
		report["platform"] = Application.platform.ToString();
		Account account = AccountManager.PrimaryAccount;
		if (account != null)
		{
			report["username"] = account.Username;
		}
		// With no capture, or when not asked, the report has no "log" field at all.
		if (attachLog && logCapture != null)
		{
			report["log"] = logCapture.ToString();
		}
		// The save runs on the AccountManager instance, not on this module, which Pool hands back
		// straight after.
		LazySingletonBehavior<AccountManager>.Instance.StartCoroutine(SendReport(report));
		Pool();
	}

	public void OnCancelClicked()
	{
		Pool();
	}

	private static IEnumerator SendReport(ParseObject report)
	{
		var saveTask = report.SaveAsync();
		// Waits one frame at a time until the save task completes, whether it succeeds or fails.
		while (!saveTask.IsCompleted)
		{
			yield return null;
		}
		string error;
		if (!TaskUtil.TaskSuccess(saveTask, out error))
		{
			log.Warn("Bug report not sent: " + error);
		}
	}
}
