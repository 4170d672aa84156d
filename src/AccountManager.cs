/*
 * Keeps the accounts loaded in this session and one primary account, whose username is stored in
 * PlayerPrefs and restored from disk on Awake. Sign-up, log-in, update and forgot-password each
 * run as a BackendJob coroutine, one at a time through currentJob. Update polls that job every
 * frame; once it finishes, Update turns the result into a saved Account and posts an
 * AccountStateChangedMessage to the UI. On each main menu ping it makes the Parse current user
 * match the primary account, starting a BecomeActiveParseUser job when they differ, and syncs the
 * primary account after a sync error or ten minutes. On destroy or quit it logs out a Parse user
 * that is not the primary account.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Parse;
using ZENVORIA.Logging;
using Ionic.Zip;
using System.Text.RegularExpressions;
using System.Security;
using System.Security.Cryptography;
using Localize;

public class AccountManager : LazySingletonBehavior<AccountManager>
{
    public const string GUEST_ACCOUNT_ID = "Guest";
    public const bool ENFORCE_TEST_GROUPS = false;
    /// <summary>
    /// Awake reads this key, and SetAsPrimaryAccount writes or deletes it.
    /// </summary>
    private const string PLAYER_PREFS_PRIMARY_ACCOUNT_KEY = "PrimaryAccountUsername";
    private const string ACCOUNT_FOLDER_NAME = "Accounts";

    /// <summary>
    /// currentJob is the single account job in flight; the job starters refuse to start another
    /// while it is set, and Update moves it to lastJob on the frame it finishes.
    /// </summary>
    private BackendJob lastJob;
    private BackendJob currentJob;
    /// <summary>
    /// These two keep the outcome of the last processed job, so JobStatus and JobSuccess can report
    /// it after currentJob is cleared.
    /// </summary>
    private string localMessage = string.Empty;
    private bool jobSuccess;
    private List<Account> loadedAccounts = new List<Account>();
    private Account primaryAccount;
    /// <summary>
    /// Held until the main menu exists; WaitForMainMenu deploys it and clears it.
    /// </summary>
    private UIMessage accountLoadedOnAwakeMessage;
    /// <summary>
    /// Non-null while a Parse user switch is running, which stops MakeParseUserMatchAccount from
    /// starting a second one.
    /// </summary>
    private BecomeActiveParseUser becomeActiveUserJob;
    /// <summary>
    /// Starts at construction time, so the first timed sync on ping comes ten minutes after startup
    /// unless an error forces one sooner.
    /// </summary>
    private DateTime lastSyncOnPing = DateTime.UtcNow;
    private ILog log = ZENVORIA.Logging.Logger.GetLogger("AccountManager");

    public static string AccountSaveLocation
    {
        get
        {
            return Utilities.CombineAsPath(Application.persistentDataPath, ACCOUNT_FOLDER_NAME);
        }
    }

    private void Awake()
    {
        // Needs to be independent of scene
        DontDestroyOnLoad(this.gameObject);

        // If the player prefs say we have a primary account, attempt to load it
        if(PlayerPrefs.HasKey(PLAYER_PREFS_PRIMARY_ACCOUNT_KEY))
        {
            string primaryAccountName = PlayerPrefs.GetString(PLAYER_PREFS_PRIMARY_ACCOUNT_KEY);
            // A null result means no saved data for that name; the else branch then deletes the
            // stored key, so later launches don't try it again.
            primaryAccount = Account.LoadFromDisk(primaryAccountName);

            if (primaryAccount != null)
            {
                // Added while it is already primaryAccount, so AddAccount applies its dev state.
                AddAccount(primaryAccount);

                // SyncPrimaryAccount does nothing unless the Parse current user is the primary
                // account, so the sync is queued behind the user switch, or runs at once if no
                // switch is started.
                MakeParseUserMatchAccount(()=>
                {
                    log.Info("Sync On Load Starting Since Make Parse User Match Ended");
                    SyncPrimaryAccount();
                });

                // Messaging needs to be done during the main menu
                accountLoadedOnAwakeMessage = new AccountStateChangedMessage(primaryAccount, AccountStateChangedMessage.State.SIGN_IN);
                StartCoroutine(WaitForMainMenu());
                
                log.Debug("Loaded Primary Account");
            }
            else
            {
                log.Debug("Didn't Load Primary Account");
                SetAsPrimaryAccount(null);
            }
        }

    }

    private void Start()
    {
        // OnDestroy removes this handler.
        MainMenuModuleV7.OnMainMenuPing += OnMainMenuPing;
    }

    /// <summary>
    /// Import accounts are refused and leave the current primary unchanged. PlayerPrefs.Save writes
    /// the choice to disk right away instead of waiting for a normal shutdown.
    /// </summary>
    private void SetAsPrimaryAccount(Account account)
    {
        if (account != null && account.IsImport)
        {
            log.Debug("can't set import account as primary account!");
            return;
        }
        primaryAccount = account;
        if(primaryAccount != null)
        {
            PlayerPrefs.SetString(PLAYER_PREFS_PRIMARY_ACCOUNT_KEY, primaryAccount.Username);
        }
        else
        {
            PlayerPrefs.DeleteKey(PLAYER_PREFS_PRIMARY_ACCOUNT_KEY);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Duplicates are detected by ID. A repeat is ignored, and its dev-state step is skipped as
    /// well. The dev state is copied only when the account being added is the current primary.
    /// </summary>
    private void AddAccount(Account account)
    {
        foreach(Account acct in loadedAccounts)
        {
            if(acct.ID == account.ID)
            {
                log.Info("Account Already Added");
                return;
            }
        }
        // Temporarily enable dev state after building data for any dev accounts.
        if (account != null && account == primaryAccount && account.CurrentDevState != GolemArcana.ServerConstants.DevState.NONE )
        {
            DebugModule.activeDevelopmentStates = account.CurrentDevState;
        }

        loadedAccounts.Add(account);
    }

    /// <summary>
    /// Checks once per frame for the main menu root object and deploys the held message the first
    /// frame it appears; the loop ends once the message is cleared.
    /// </summary>
    private System.Collections.IEnumerator WaitForMainMenu()
    {
        while(accountLoadedOnAwakeMessage != null)
        {
            if(GameObject.Find("MainMenuRoot") != null)
            {
                LazySingletonBehavior<UIManager>.Instance.DeployMessage(accountLoadedOnAwakeMessage);
                accountLoadedOnAwakeMessage = null;
            }

            yield return null;
        }
    }

    private void Update()
    {
        // Acts only on the frame the job finishes. currentJob is cleared first so that a new job
        // can start from UI code that reacts to the messages sent below.
        if (currentJob != null && currentJob.IsFinished)
        {
            lastJob = currentJob;
            currentJob = null;

            localMessage = lastJob.Message;

            // Mark down failed states specifically (may also include other fail condition that don't
            // send a more specific message to AccountStateChangedMessage - in which case we still want
            // to report back a success state )
            if (lastJob as UpdateAccountJob != null)
            {
                // Update and forgot-password jobs take their success from the job's Failed flag;
                // the sign-up and log-in branches set it themselves.
                jobSuccess = !((UpdateAccountJob)lastJob).Failed;
            }
            if (lastJob as ForgotPasswordJob != null)
            {
                jobSuccess = !((ForgotPasswordJob)lastJob).Failed;
            }

            AccountSignUpJob signUpJob = lastJob as AccountSignUpJob;
            if (signUpJob != null)
            {
                // CreateAccount builds the Account from the finished job's data; null means the
                // sign-up produced no usable account, which is reported as JOB_FAILED.
                Account newAccount = Account.CreateAccount(lastJob);
                if (newAccount == null)
                {
					log.Info("No Valid Account Created");
					jobSuccess = false;
					LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(newAccount, AccountStateChangedMessage.State.JOB_FAILED));
                    return;
                }

                // The first account created when none is primary becomes the primary one and is
                // remembered in PlayerPrefs.
                if (primaryAccount == null)
                {
                    SetAsPrimaryAccount(newAccount);
                }

                newAccount.Save();
                AddAccount(newAccount);

                LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(newAccount, AccountStateChangedMessage.State.CREATED));
                jobSuccess = true;
            }

            AccountLogInJob logInJob = lastJob as AccountLogInJob;
            if (logInJob != null)
            {
                // Log-in follows the sign-up path, but it also reconciles with any local folder
                // and applies HandleLogInData after saving.
                Account newAccount = Account.CreateAccount(lastJob);
                if (newAccount == null)
                {
                    log.Info("No Valid Account Created");
                    jobSuccess = false;
                    LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(newAccount, AccountStateChangedMessage.State.JOB_FAILED));
                    return;
                }

                if (primaryAccount == null)
                {
                    SetAsPrimaryAccount(newAccount);
                }

                // This should only happen if the user has a locally loaded accound... and a new account found on the server it up's for grabs. We want to make sure the server data wins
                if(newAccount.AccountFolderExists())
                {
                    // When the job carries an AssociatedAccount, that account's local data is
                    // treated as already loaded, and reconciliation is skipped.
                    if(logInJob.AssociatedAccount == null)
                    {
                        newAccount.LoadReconciliationData();
                    }
                    else
                    {
                        log.Debug("This Account Should already be loaded, SKIPPING!");
                    }
                }

                newAccount.Save();
                newAccount.HandleLogInData(logInJob);
                jobSuccess = true;
                AddAccount(newAccount);                

				LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(newAccount, AccountStateChangedMessage.State.SIGN_IN));
            }
        }
    }

    #region Main Menu On Ping

    // Checks to see if the server needs to be connected to, and if so sets up the Parse User swich (or else just tells AccountMangaer to sync)
    private void MakeParseUserMatchAccount(BecomeActiveParseUser.OnFinish callback = null)
    {
        // A switch starts only when no switch is running, a primary account exists, and the Parse
        // current user is missing or has a different ObjectId. In every other case the callback is
        // invoked at once.
        ParseUser currentUser = ParseUser.CurrentUser;
        if (becomeActiveUserJob == null && primaryAccount != null && (currentUser == null || currentUser.ObjectId != primaryAccount.ID))
        {
            log.Info("Doing Account Switch - starting a Become Active User Job!");
            // Delegates in a multicast delegate run in the order they were added, so
            // becomeActiveUserJob is cleared before the caller's callback runs.
            BecomeActiveParseUser.OnFinish wrapper = OnBecomeActiveUserJobFinished;
            if(callback != null)
            {
                wrapper += callback;
            }
            becomeActiveUserJob = new BecomeActiveParseUser(primaryAccount, wrapper);
            becomeActiveUserJob.StartJob(this);
        }
        else if(callback != null)
        {
            callback.Invoke();
        }
    }

    private void OnBecomeActiveUserJobFinished()
    {
        log.Info("Become Active User Finished");
        becomeActiveUserJob = null;
    }

    /// <summary>
    /// True only when the primary account is already the active Parse user and its last sync left
    /// an error text; in every other case the ping falls back to the ten-minute timer.
    /// </summary>
    private bool PrimaryAccountNeedsRefresh()
    {
        if(primaryAccount == null)
        {
            return false;
        }
        if (ParseUser.CurrentUser == null || ParseUser.CurrentUser.ObjectId != primaryAccount.ID)
        {
            return false;
        }
        return !string.IsNullOrEmpty(primaryAccount.LastSyncError);
    }

    private void SyncPrimaryAccount()
    {
        log.Info("Syncing Primary Account");
        if (primaryAccount == null)
        {
            log.Warn("No Primary Account to Sync");
            return;
        }
        // The sync calls below depend on the Parse session being the primary account's, so a
        // mismatch stops the sync before any sync call runs.
        if (ParseUser.CurrentUser == null || ParseUser.CurrentUser.ObjectId != primaryAccount.ID)
        {
            log.Warn("Parse.ParseUser.CurrentUser does not match primaryAccount. primaryAccount must become active first.");
            return;
        }

        // Earlier errors are cleared before the four syncs, so LastSyncError, which
        // PrimaryAccountNeedsRefresh reads, only reflects this run.
        primaryAccount.ClearSyncErrors();
        primaryAccount.SyncArmies();
        primaryAccount.SyncEvents();
        primaryAccount.SyncInventory();
        primaryAccount.SyncWallet();
    }

    #endregion

    #region Account Types

    public static Account PrimaryAccount
    {
        get
        {
            return Instance.primaryAccount;
        }
    }

    public Account GetPrimaryAccount()
    {
        return primaryAccount;
    }

    /// <summary>
    /// Returns the internal list itself, so changes made by callers change the manager's state.
    /// </summary>
    public List<Account> GetLoadedAccounts()
    {
        return loadedAccounts;
    }

    public bool WaitingForActiveUserSwitch()
    {
        // False both when no switch was started and when the job finished but its callback has not
        // yet cleared the field.
        return becomeActiveUserJob != null && !becomeActiveUserJob.IsFinished;
    }

    public Account GetAccountById(string accountId)
    {
        // Linear scan by ID; returns null when no loaded account matches.
        for (int i = 0; i < loadedAccounts.Count; i++)
        {
                Account acc = loadedAccounts[i];
                if (acc.ID == accountId)
                {
                    return acc;
                }        
        }
        return null;
    }

    public Account GetAccountByUserName(string userName)
    {
        for (int i = 0; i < loadedAccounts.Count; i++)
        {
            Account acc = loadedAccounts[i];
            if (acc.Username == userName)
            {
                return acc;
            }
        }
        return null;
    }

    #endregion

    #region Account Jobs

    /// <summary>
    /// Like every job starter here, this returns null and starts nothing while another job is
    /// running, so callers must check for null. The returned job is also stored in currentJob, and
    /// Update handles its result.
    /// </summary>
    public AccountSignUpJob RegisterAccount(string username, string email, string password, string zipcode)
    {
        if (currentJob != null)
        {
            log.Warn("Job In Progress!");
            return null;
        }
        var job = new AccountSignUpJob(username, email, password, zipcode, false);
        job.StartJob(this);
        currentJob = job;
        return job;
    }

    public AccountLogInJob SignIn(Account account, string password)
    {
        if (currentJob != null)
        {
            log.Warn("Job In Progress!");
            return null;
        }
        // The account must be non-null; only its username is used.
        var job = new AccountLogInJob(account.Username, password, false);
        job.StartJob(this);
        currentJob = job;
        return job;
    }

    public AccountLogInJob SignIn(string username, string password)
    {
        if (currentJob != null)
        {
            log.Warn("Job In Progress!");
            return null;
        }
        var job = new AccountLogInJob(username, password, false);
        job.StartJob(this);
        currentJob = job;
        return job;
    }

    /// <summary>
    /// Null is ignored. The account is saved before it is removed. Clearing it as primary also
    /// deletes the PlayerPrefs key, so it is not reloaded on the next launch. The Parse session is
    /// left alone here; DestroyCurrentParseUserOnNoMatch logs it out on destroy or quit.
    /// </summary>
    public void SignOut(Account account)
    {
        if (account == null)
        {
            return;
        }
        if (account == primaryAccount)
        {
            SetAsPrimaryAccount(null);
        }
        account.Save();
        loadedAccounts.Remove(account);

        LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(account, AccountStateChangedMessage.State.SIGN_OUT));
    }

    public UpdateAccountJob UpdateAccount(Account account, 
                                          string password,  
                                          string newEmail, 
                                          string newPassword, 
                                          string newZipcode)
    {
        if (currentJob != null)
        {
            log.Warn("Job In Progress!");
            return null;
        }
        var job = new UpdateAccountJob(account, password, newEmail, newPassword, newZipcode);
        job.StartJob(this);
        currentJob = job;
        return job;
    }

    public void SignOutAllButPrimary()
    {
        // Unlike SignOut, this neither saves nor sends messages. With no primary account, every
        // non-null entry is removed.
        loadedAccounts.RemoveAll(x => x != primaryAccount);
    }

    public ForgotPasswordJob ForgotPassword(string email)
    {
        if (currentJob != null)
        {
            log.Warn("Job In Progress!");
            return null;
        }
        var job = new ForgotPasswordJob(email);
        job.StartJob(this);
        currentJob = job;
        return job;
    }

    #endregion

    public bool AlreadyLoggedIn(string username)
    {
        foreach(Account account in loadedAccounts)
        {
            // Case-insensitive through ToLower; for example, "Alice" and "alice" count as the same
            // user.
            if (account.Username.ToLower() == username.ToLower()) return true;   
        }
        return false;
    }

    /// <summary>
    /// There are four outcomes. No account means false with an import error. An already logged-in
    /// import account is refreshed with the new scenario join and signed in again. An already
    /// logged-in non-import account returns false. A new account is added and signed in. The
    /// message is set on every path.
    /// </summary>
    public bool CreateAccountFromQRScenarioJoin(QRCodeScenarioJoin qrCodeScenarioJoin, out string message)
    {
        var account = Account.CreateAccountFromQRCodeScenarioJoin(qrCodeScenarioJoin);

        if(account != null)
        {
            if(AlreadyLoggedIn(account.Username))
            {
                if(account.IsImport)
                {
                    // The logged-in check matched by username, but the existing entry is looked up
                    // by ID.
                    Account existingAccount = GetAccountById(account.ID);
					existingAccount.UpdateQRCodeScenarioJoin(qrCodeScenarioJoin);
                    LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(existingAccount, AccountStateChangedMessage.State.SIGN_IN));
                }
                else
                {
                    message = Strings.T("User {0} is already logged in", account.Username);
                    return false;
                }
                
            }
            else
            {
                AddAccount(account);
                LazySingletonBehavior<UIManager>.Instance.DeployMessage(new AccountStateChangedMessage(account, AccountStateChangedMessage.State.SIGN_IN));
            }
        }
        else
        {
            message = Strings.T("There was an error importing the account");
            return false;
        }
        message = Strings.T("Success!");
        return true;
    }

    #region Backend Job Accessors
    private void OnMainMenuPing()
    {
        // May start a user switch; the sync below waits until no switch job is stored.
        MakeParseUserMatchAccount();

        if(becomeActiveUserJob == null)
        {
            DateTime time = DateTime.UtcNow;
            // For example, a last sync at 12:00 and a ping at 12:11 gives 11 minutes, which is
            // over 10, so the account syncs and the timer resets; a sync forced by an error resets
            // the timer too.
            if (PrimaryAccountNeedsRefresh() || (time - lastSyncOnPing).TotalMinutes > 10)
            {
                SyncPrimaryAccount();
                lastSyncOnPing = time;
            }
        }       
    }

    public bool IsCurrentJobFinished()
    {
        // Update clears currentJob only on the frame after the job finishes, so a job that
        // finished but has not been processed still counts as unfinished.
        return currentJob == null;
    }

    public string JobStatus()
    {
        // With no job, this returns the last processed job's message. A finished but unprocessed
        // job gives its final message, and a running job gives its progress text.
        return currentJob == null ? localMessage : currentJob.IsFinished ? currentJob.Message : currentJob.ProgressMessage;
    }

    public bool JobSuccess()
    {
        return jobSuccess;
    }
        
    #endregion

    #region OnDestroy and OnApplicationQuit

    public override void OnDestroy()
    {
        // Unsubscribes so the static ping event no longer calls into a destroyed instance.
        MainMenuModuleV7.OnMainMenuPing -= OnMainMenuPing;
        DestroyCurrentParseUserOnNoMatch();
        base.OnDestroy();
    }

    private void OnApplicationQuit()
    {
        DestroyCurrentParseUserOnNoMatch();
    }

    private void DestroyCurrentParseUserOnNoMatch()
    {
        ParseUser currentUser = ParseUser.CurrentUser;
        // Logs out the Parse user when there is no primary account or its ID differs from the
        // user's ObjectId.
        if (currentUser != null && (primaryAccount == null || (primaryAccount.ID != currentUser.ObjectId)))
        {
            log.Info("Destroying Parse User Since Primary Account Doesn't match");
            ParseUser.LogOut();
        }
    }

    #endregion

    #region Misc Player Accessors

    public bool HasAccountData()
    {
        if(!Directory.Exists(AccountSaveLocation))
        {
            return false;
        }

        // Only subdirectories count; loose files alone give false.
        return Directory.GetDirectories(AccountSaveLocation).Length > 0;
    }

    public void FlushAccountData()
    {
        if(!Directory.Exists(AccountSaveLocation))
        {
            return;
        }

        // Contents go first because Directory.Delete without the recursive flag throws on a
        // non-empty directory.
        foreach(string directory in Directory.GetDirectories(AccountSaveLocation))
        {
            DeleteDirectoryRecursive(directory);
        }

        foreach(string file in Directory.GetFiles(AccountSaveLocation))
        {
            File.Delete(file);
        }

        Directory.Delete(AccountSaveLocation);
    }

    /// <summary>
    /// Deletes the files, then each subdirectory depth-first, then the now empty directory itself.
    /// </summary>
    private void DeleteDirectoryRecursive(string startingDirectory)
    {
        foreach(string file in Directory.GetFiles(startingDirectory))
        {
            File.Delete(file);
        }

        foreach(string directory in Directory.GetDirectories(startingDirectory))
        {
            DeleteDirectoryRecursive(directory);
        }

        Directory.Delete(startingDirectory);
    }

    #endregion
}
