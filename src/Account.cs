/*
 * Keeps one player's profile, role flags, wallet balances, inventory, saved armies and hosted
 * events, and saves them as AES-encrypted JSON in a folder named after the lower-cased username.
 * An account comes from a finished sign-up or log-in job, from a QR code scenario join (an import
 * account that never saves or syncs), or from disk. Most changing methods save at once and then
 * start a backend job. Each job's completion callback updates state and removes the job from a
 * pending list, and CanEnterArmyBuilder and CanAlterArmy read those lists. Army sync pulls cloud
 * armies, matches them to local ones by ServerID and timestamps, renames clashing names, then
 * pushes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class Account
{
    /// <summary>
    /// Save writes this file, and LoadFromDisk and LoadReconciliationData read it, inside the
    /// lower-cased username folder under AccountManager.AccountSaveLocation.
    /// </summary>
    public const string DATA_FILE_NAME = "data.bytes";

    /// <summary>
    /// Only the QR-code constructor sets this. When true, Save, SyncEvents, SyncArmies and SyncArmy
    /// return early, and UpdateQRCodeScenarioJoin accepts updates.
    /// </summary>
    private bool isImport = false;
    private bool isDevAccount = false;
    /// <summary>
    /// Bit flags. LoadFromDisk makes sure the 8 bit is set. Save leaves the value out when it is 0,
    /// and the loader then reads it as 8.
    /// </summary>
    private int currentDevState = 0;
    /// <summary>
    /// Null until a golem is released or a loaded file has a non-empty removedGolems string. Save
    /// writes null as an empty string, and a successful inventory save sets it back to null.
    /// </summary>
    public List<string> ReleasedGolems;
    /// <summary>
    /// Null until a relic is released or a loaded file has a non-empty removedRelics string. It is
    /// created lazily in ReleaseClaimedRelic.
    /// </summary>
    public List<string> ReleasedRelics;

    /// <summary>
    /// The four balances come from GetWallet, the saved wallet object or UpdatePostPurchase.
    /// SuccessfulPurchaseHadInventoryError lowers them locally.
    /// </summary>
    private int vcwalletBalance = 0;
    private int epwalletBalance = 0;
    private int epe0 = 0;
    private int epe1 = 0;

    private string id = string.Empty;
    /// <summary>
    /// Lower-cased, it names the save folder and seeds the encryption key. A save and a later load
    /// must use the same username for decryption to work.
    /// </summary>
    private string username = string.Empty;
    private string email = string.Empty;
    private string sessionToken = string.Empty;
    private string zipcode = string.Empty;

    /// <summary>
    /// Both this initializer and LoadFromDisk fall back to "Manifest.txt" when no value is stored.
    /// </summary>
    private string currentServerManifest = "Manifest.txt";

    /// <summary>
    /// The local list of armies. Sync routines add, remove, rename and detach entries in place.
    /// GetSavedArmies hands out this same list, while GetSavedArmyReferences returns a copy.
    /// </summary>
    private List<GolemArcana.ArmyReference> savedArmies = new List<GolemArcana.ArmyReference>();
    /// <summary>
    /// Entries carry a one-letter prefix, such as "G12". purchases holds both "K" and "A" entries,
    /// and Save splits them by first letter.
    /// </summary>
    private List<string> claimedGolems = new List<string>();
    private List<string> claimedRelics = new List<string>();
    private List<string> purchases = new List<string>();

    /// <summary>
    /// Not null while a hosted-events fetch is running. SyncingEvents reports this, and SyncEvents
    /// will not start a second fetch.
    /// </summary>
    private GetHostedEventsJob getHostedEventsJob;
    private List<GolemEvent> myParticipatedEvents = new List<GolemEvent>();
    private List<GolemEvent> myHostedEvents = new List<GolemEvent>();

    /// <summary>
    /// Wallet and inventory jobs. While any is pending, CanEnterArmyBuilder is false. Each callback
    /// removes its own job.
    /// </summary>
    private List<BackendJob> synchronizationJobs = new List<BackendJob>();

    /// <summary>
    /// Pull jobs. Any pending entry blocks CanEnterArmyBuilder.
    /// </summary>
    private List<GetSavedArmiesJob> getArmyJobs = new List<GetSavedArmiesJob>();
    /// <summary>
    /// Push jobs. CanAlterArmy checks them to keep an army from being edited while it is being
    /// uploaded.
    /// </summary>
    private List<SaveArmiesToCloudJob> saveArmyJobs = new List<SaveArmiesToCloudJob>();
    /// <summary>
    /// Delete jobs, kept from start until DeleteArmyFromCloudComplete removes them.
    /// </summary>
    private List<DeleteArmyFromCloudJob> deleteArmyJobs = new List<DeleteArmyFromCloudJob>();

    private static ZENVORIA.Logging.ILog log = ZENVORIA.Logging.Logger.GetLogger("Account");

    public bool IsImport
    {
        get { return isImport; }
    }

    public string ID
    {
        get { return id; }
    }

    public string Username
    {
        get { return username; }
    }

    public string Email
    {
        get { return email; }
    }

    public string SessionToken
    {
        get { return sessionToken; }
    }

    public bool IsDevAccount
    {
        get { return isDevAccount; }
    }

    /// <summary>
    /// HandleLogInData also reads this flag, to decide whether to log that the login events fetch
    /// failed.
    /// </summary>
    public bool IsBetaAccount
    {
        get;
        private set;
    }

    public bool IsAlphaAccount
    {
        get;
        private set;
    }

    public bool IsEmissaryAccount
    {
        get;
        private set;
    }

    public string Zipcode
    {
        get { return zipcode; }
    }

    public int CurrentDevState
    {
        get { return currentDevState; }
    }

    /// <summary>
    /// Saves at once. Setting 0 means devState is not written, so the next LoadFromDisk reads it as
    /// 8.
    /// </summary>
    public void SetDevState(int devState)
    {
        currentDevState = devState;
        Save();
    }

    public string CurrentServerManifest
    {
        get { return currentServerManifest; }
    }

    /// <summary>
    /// Saves at once. For an import account the value lives only in memory, because Save returns
    /// early.
    /// </summary>
    public void SetServerManifest(string manifestName)
    {
        currentServerManifest = manifestName;
        Save();
    }

    /// <summary>
    /// True only when the backend client has a current user whose ObjectId equals this account's id
    /// and who reports being authenticated. A different logged-in user gives false.
    /// </summary>
    public bool Authenticated
    {
        get
        {
            var user = Parse.ParseUser.CurrentUser;
            if (user != null)
            {
                return (user.ObjectId == id) && user.IsAuthenticated;
            }
            return false;
        }
    }

    /// <summary>
    /// SuccessfulPurchaseHadInventoryError sets this when given a non-empty error. ClearSyncErrors
    /// resets it to null.
    /// </summary>
    public string LastSyncError
    {
        get;
        private set;
    }

    public int VCWalletBalance
    {
        get { return vcwalletBalance; }
    }

    public int EPWalletBalance
    {
        get { return epwalletBalance; }
    }

    public int EPE0
    {
        get { return epe0; }
    }

    public int EPE1
    {
        get { return epe1; }
    }

    /// <summary>
    /// Only a successful GetWallet sets this. Save does not write it, so an account loaded from
    /// disk has null here until its wallet is synced.
    /// </summary>
    public string ActiveEPE
    {
        get;
        private set;
    }

    /// <summary>
    /// Used by LoadFromDisk, which then fills every field from the decrypted JSON.
    /// </summary>
    private Account()
    {
        // Intentionally blank
    }

    /// <summary>
    /// A sign-up job brings identity and flags but no inventory or wallet. Those lists stay empty
    /// and the balances stay 0 until a sync fills them.
    /// </summary>
    private Account(AccountSignUpJob signUpJob)
    {
        id = signUpJob.ParseObjectID;
        username = signUpJob.Username;
        email = signUpJob.Email;
        isDevAccount = signUpJob.IsZENVORIADev;
        IsAlphaAccount = signUpJob.IsAlpha;
        IsBetaAccount = signUpJob.IsBeta;
        IsEmissaryAccount = signUpJob.IsEmissary;
        zipcode = signUpJob.Zipcode;
        sessionToken = signUpJob.SessionToken;
    }

    /// <summary>
    /// Besides identity, a log-in job carries inventory strings and a wallet job. GetInventory
    /// parses the strings, and GetWallet copies the balances only if the wallet job did not fail.
    /// </summary>
    private Account(AccountLogInJob logInJob)
    {
        id = logInJob.ParseObjectID;
        username = logInJob.Username;
        email = logInJob.Email;
        isDevAccount = logInJob.IsZENVORIADev;
        IsAlphaAccount = logInJob.IsAlpha;
        IsBetaAccount = logInJob.IsBeta;
        IsEmissaryAccount = logInJob.IsEmissary;
        zipcode = logInJob.Zipcode;
        sessionToken = logInJob.SessionToken;
        GetInventory(logInJob.InventoryJob.Golems, logInJob.InventoryJob.Knights, logInJob.InventoryJob.Ancients, logInJob.InventoryJob.Relics);
        GetWallet(logInJob.WalletJob);
    }

    /// <summary>
    /// Builds a temporary import account with no email, token or roles. isImport must be set before
    /// SaveArmy runs, so that its Save and SyncArmy calls return early and nothing reaches disk or
    /// the backend.
    /// </summary>
    private Account(string id, string username, GolemArcana.ArmyReference optionalArmy)
    {
        this.isImport = true;

        this.id = id;
        this.username = username;
        this.email = string.Empty;
        this.isDevAccount = false;
        this.IsBetaAccount = false;
        this.IsEmissaryAccount = false;
        this.zipcode = string.Empty;
        this.sessionToken = string.Empty;

        // We have an optional army, add it.
        if (optionalArmy != null)
        {
            log.Debug("Adding Optional Army");
            SaveArmy(optionalArmy);
        }
    }

    #region Create/Save/Load

    /// <summary>
    /// Returns null when the join has an empty player id or name, or when anything throws.
    /// Exceptions are logged, not rethrown.
    /// </summary>
    public static Account CreateAccountFromQRCodeScenarioJoin(QRCodeScenarioJoin qrCodeScenarioJoin)
    {
        try
        {

            bool canCreate = !string.IsNullOrEmpty(qrCodeScenarioJoin.PlayerID)
                && !string.IsNullOrEmpty(qrCodeScenarioJoin.PlayerName);

            if (!canCreate)
            {
                log.Warn("qr code scenario join doesn't contain the information needed to create the temp account");
                return null;
            }

            string id = qrCodeScenarioJoin.PlayerID;
            string username = qrCodeScenarioJoin.PlayerName;

            GolemArcana.ArmyReference optionalArmy = null;
            // The army makeup is optional. Without it the account starts with no saved armies.
            if (qrCodeScenarioJoin.OptionalArmyMakeup.HasValue)
            {
                optionalArmy = new GolemArcana.ArmyReference(qrCodeScenarioJoin.OptionalArmyMakeup.Value);
            }

            var account = new Account(id, username, optionalArmy);
            return account;
        }
        catch (Exception e)
        {
            log.Warn("UNABLE TO CREATE ACCOUNT FROM QR CODE SCENARIO JOIN: " + e.ToString());
        }
        return null;
    }

    /// <summary>
    /// Only a sign-up or log-in job that has finished, did not fail and is authenticated yields an
    /// account. Every other case logs the job's message and returns null.
    /// </summary>
    public static Account CreateAccount(BackendJob job)
    {
        AccountSignUpJob signUp = job as AccountSignUpJob;
        AccountLogInJob logIn = job as AccountLogInJob;

        if (signUp != null)
        {
            if ((signUp != null) && (signUp.IsFinished) && (!signUp.Failed) && (signUp.Authenticated))
            {
                return new Account(signUp);
            }
        }
        else if (logIn != null)
        {
            if ((logIn != null) && (logIn.IsFinished) && (!logIn.Failed) && (logIn.Authenticated))
            {
                return new Account(logIn);
            }
        }
        else
        {
            log.Error("Invalid Backend Job!");
        }

        log.Debug("Unablel to Create Account: " + job.Message);
        return null;
    }

    /// <summary>
    /// Null is ignored and an empty string is accepted. Neither this nor SetZipcode saves, so the
    /// change reaches disk only with the next Save.
    /// </summary>
    public void SetEmail(string newEmail)
    {
        if (newEmail == null)
        {
            return;
        }

        email = newEmail;
    }

    public void SetZipcode(string newZipcode)
    {
        if (newZipcode == null)
        {
            return;
        }

        zipcode = newZipcode;
    }

    /// <summary>
    /// Only import accounts accept updates, and both the player id and name must match exactly. It
    /// returns true even when no army is included. An included army goes through SaveArmy, which
    /// adds it as a new entry.
    /// </summary>
    public bool UpdateQRCodeScenarioJoin(QRCodeScenarioJoin qrCodeScenarioJoin)
    {
        if (!isImport)
        {
            return false;
        }

        string id = qrCodeScenarioJoin.PlayerID;
        string username = qrCodeScenarioJoin.PlayerName;

        if (id != this.id || username != this.username)
        {
            return false;
        }

        if (qrCodeScenarioJoin.OptionalArmyMakeup.HasValue)
        {
            SaveArmy(new GolemArcana.ArmyReference(qrCodeScenarioJoin.OptionalArmyMakeup.Value));
        }

        return true;
    }

    /// <summary>
    /// Reads only the hosted events and saved armies from the file into this existing account. Both
    /// loaders append to the current lists rather than replace them. Missing folder, missing file,
    /// a bad decode or any exception gives false.
    /// </summary>
    public bool LoadReconciliationData()
    {
        try
        {
            string lowerCaseUsername = username.ToLower();
            string accountPath = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, lowerCaseUsername);
            if (!System.IO.Directory.Exists(accountPath))
            {
                log.Debug("Account Has Not Been Cached");
                return false;
            }

            string filePath = Utilities.CombineAsPath(accountPath, DATA_FILE_NAME);

            if (System.IO.File.Exists(filePath))
            {
                // Uses the same username-derived key and IV as Save. A file written for another
                // username will not decrypt, and the resulting exception falls to the catch below.
                string decryptedString = decryptStringFromBytes_AES(System.IO.File.ReadAllBytes(filePath), GetKey(lowerCaseUsername), GetIV());
                Hashtable decryptedObject = fastJSON.JSON.Parse(decryptedString) as Hashtable;

                if (decryptedObject != null)
                {
                    if (decryptedObject.ContainsKey("hostedEvents"))
                    {
                        LoadHostedEventReferences((ArrayList)decryptedObject["hostedEvents"]);
                    }

                    // savedArmies is read without a ContainsKey check. If it is missing, the null
                    // reaches LoadArmyReferences and throws, and the catch returns false.
                    LoadArmyReferences((ArrayList)decryptedObject["savedArmies"]);
                    return true;
                }
                else
                {
                    log.Error("Unable To Decode Saved Account");
                    return false;
                }
            }
            else
            {
                log.Warn("Missing `data.bytes` for " + lowerCaseUsername);
                return false;
            }

        }
        catch (Exception e)
        {
            log.Error("Failed To Load Account: " + e.ToString());
        }
        return false;
    }


    /// <summary>
    /// Returns null when the folder or file is missing, the JSON does not parse to an object, or
    /// any read throws. Optional keys are checked with ContainsKey so older files still load.
    /// isDevAccount and savedArmies are read directly, and a missing value throws into the catch.
    /// </summary>
    public static Account LoadFromDisk(string username)
    {
        try
        {
            string lowerCaseUsername = username.ToLower();
            string accountPath = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, lowerCaseUsername);
            if (!System.IO.Directory.Exists(accountPath))
            {
                log.Debug("Account `" + lowerCaseUsername + "` DNE");
                return null;
            }

            string filePath = Utilities.CombineAsPath(accountPath, DATA_FILE_NAME);

            if (System.IO.File.Exists(filePath))
            {
                Account account = new Account();

                string decryptedString = decryptStringFromBytes_AES(System.IO.File.ReadAllBytes(filePath), GetKey(lowerCaseUsername), GetIV());
                Hashtable decryptedObject = fastJSON.JSON.Parse(decryptedString) as Hashtable;

                if (decryptedObject != null)
                {
                    account.id = (string)decryptedObject["id"];
                    account.username = (string)decryptedObject["username"];
                    account.email = (string)decryptedObject["email"];
                    account.zipcode = (string)decryptedObject["zipcode"];
                    account.isDevAccount = (bool)decryptedObject["isDevAccount"];

                    if (decryptedObject.ContainsKey("sessionToken"))
                    {
                        account.sessionToken = (string)decryptedObject["sessionToken"];
                    }

                    if (decryptedObject.ContainsKey("isBetaAccount"))
                    {
                        account.IsBetaAccount = (bool)decryptedObject["isBetaAccount"];
                    }

                    if (decryptedObject.ContainsKey("IsAlphaAccount"))
                    {
                        account.IsAlphaAccount = (bool)decryptedObject["IsAlphaAccount"];
                    }

                    if (decryptedObject.ContainsKey("isEmissaryAccount"))
                    {
                        account.IsEmissaryAccount = (bool)decryptedObject["isEmissaryAccount"];
                    }

                    if (decryptedObject.ContainsKey("devState"))
                    {
                        // The JSON parser returns numbers as double. Unboxing straight to int
                        // would throw InvalidCastException, so the code unboxes to double and then
                        // converts.
                        account.currentDevState = (int)(double)decryptedObject["devState"];
                        // Forces the 8 bit on. A stored 3 becomes 11, and a stored 12 stays 12.
                        if ((account.currentDevState & 8) == 0)
                        {
                            account.currentDevState |= 8;
                        }
                    }
                    else
                    {
                        account.currentDevState = 8;
                    }

                    if (decryptedObject.ContainsKey("currentServerManifest"))
                    {
                        account.currentServerManifest = (string)decryptedObject["currentServerManifest"];
                    }
                    else
                    {
                        account.currentServerManifest = "Manifest.txt";
                    }

                    account.LoadArmyReferences((ArrayList)decryptedObject["savedArmies"]);

                    if (decryptedObject.ContainsKey("hostedEvents"))
                    {
                        account.LoadHostedEventReferences((ArrayList)decryptedObject["hostedEvents"]);
                    }

                    // Golem ids are stored as 3-digit chunks. See ProcessInventoryString.
                    ProcessInventoryString((string)decryptedObject["claimedGolems"], 3, "G", account.claimedGolems);

                    string removedGolems = (string)decryptedObject["removedGolems"];
                    if (!string.IsNullOrEmpty(removedGolems))
                    {
                        account.ReleasedGolems = new List<string>();
                        ProcessInventoryString(removedGolems, 3, "G", account.ReleasedGolems);
                    }

                    // removedRelics is read only when claimedRelics exists.
                    if (decryptedObject.ContainsKey("claimedRelics"))
                    {
                        ProcessInventoryString((string)decryptedObject["claimedRelics"], 4, "R", account.claimedRelics);

                        string removedRelics = (string)decryptedObject["removedRelics"];
                        if (!string.IsNullOrEmpty(removedRelics))
                        {
                            account.ReleasedRelics = new List<string>();
                            ProcessInventoryString(removedRelics, 4, "R", account.ReleasedRelics);
                        }
                    }

                    // Knights (4 digits) and ancients (3 digits) both go into purchases. Save
                    // splits them again by prefix letter.
                    ProcessInventoryString((string)decryptedObject["purchasedKnights"], 4, "K", account.purchases);
                    ProcessInventoryString((string)decryptedObject["purchasedAncients"], 3, "A", account.purchases);

                    if (decryptedObject.ContainsKey("wallet"))
                    {
                        Hashtable wallet = (Hashtable)decryptedObject["wallet"];
                        // Each wallet number must be present and numeric once the wallet object
                        // exists. Otherwise the unboxing throws and the whole load returns null.
                        account.vcwalletBalance = (int)(double)wallet["vc0"];
                        account.epwalletBalance = (int)(double)wallet["ep"];
                        account.epe0 = (int)(double)wallet["epe0"];
                        account.epe1 = (int)(double)wallet["epe1"];
                    }

                    return account;
                }
                else
                {
                    log.Error("Unable To Decode Saved Account");
                    return null;
                }
            }
            else
            {
                log.Warn("Missing `data.bytes` for " + lowerCaseUsername);
            }
        }
        catch (Exception e)
        {
            log.Error("Failed To Load Account: " + e.ToString());
        }
        return null;
    }

    private void LoadFailedArmyCloudDeletions(ArrayList failedDeletions)
    {
    }

    /// <summary>
    /// Each element must be a Hashtable or the cast throws and stops the loop.
    /// ArmyReference.CreateFromJSON gets this account as owner, and null results are dropped.
    /// </summary>
    private void LoadArmyReferences(ArrayList savedArmies)
    {
        object[] armies = savedArmies.ToArray();
        for (int i = 0; i < armies.Length; ++i)
        {
            GolemArcana.ArmyReference armyReference = GolemArcana.ArmyReference.CreateFromJSON((Hashtable)armies[i], this);
            if (armyReference != null)
            {
                this.savedArmies.Add(armyReference);
            }
        }
    }

    /// <summary>
    /// Each event is parsed inside its own try. A bad or non-object entry is logged and skipped,
    /// and the rest still load.
    /// </summary>
    private void LoadHostedEventReferences(ArrayList savedHostedEvents)
    {
        object[] hostedEvents = savedHostedEvents.ToArray();
        for (int i = 0; i < hostedEvents.Length; ++i)
        {
            try
            {
                GolemEvent hostedEvent = new GolemEvent((Hashtable)hostedEvents[i]);
                myHostedEvents.Add(hostedEvent);
            }
            catch (Exception e)
            {
                log.Warn("Unable to load cached event: " + e);
            }
        }
    }

    /// <summary>
    /// Rewrites the whole encrypted file from current state. Import accounts are skipped. Any
    /// exception is only logged, so callers get no sign of failure.
    /// </summary>
    public void Save()
    {
        if (isImport)
        {
            log.Info("Not Saving Imported Account");
            return;
        }

        try
        {
            string lowerCaseUsername = username.ToLower();
            string accountPath = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, lowerCaseUsername);
            if (!System.IO.Directory.Exists(accountPath))
            {
                // A missing folder is created only when its parent directory equals
                // AccountManager.AccountSaveLocation exactly. Otherwise nothing is written.
                if (System.IO.Path.GetDirectoryName(accountPath) != AccountManager.AccountSaveLocation)
                {
                    log.Warn("User Tried Saving To A Different Directory!");
                    return;
                }

                System.IO.Directory.CreateDirectory(accountPath);
            }

            string filePath = Utilities.CombineAsPath(accountPath, DATA_FILE_NAME);

            ZENVORIA.Json.JsonWriter writer = new ZENVORIA.Json.JsonWriter(pretty: false);
            writer.WriteObjectStart();

            writer.WriteObjectField("id", id);
            writer.WriteObjectField("username", username);
            writer.WriteObjectField("email", email);
            writer.WriteObjectField("zipcode", zipcode);
            writer.WriteObjectField("isDevAccount", isDevAccount);
            writer.WriteObjectField("isBetaAccount", IsBetaAccount);
            writer.WriteObjectField("IsAlphaAccount", IsAlphaAccount);
            writer.WriteObjectField("isEmissaryAccount", IsEmissaryAccount);
            // Only the primary account keeps its session token. For any other account the field is
            // cleared in memory as well as in the file, so SessionToken reads empty after this
            // Save.
            if (AccountManager.Instance.GetPrimaryAccount() != this)
            {
                sessionToken = string.Empty;
            }
            writer.WriteObjectField("sessionToken", sessionToken);

            // Zero is left out. The loader treats a missing devState as 8.
            if (currentDevState != 0)
            {
                writer.WriteObjectField("devState", currentDevState);
            }

            writer.WriteObjectField("currentServerManifest", currentServerManifest);

            writer.WriteObjectFieldName("savedArmies");
            writer.WriteArrayStart();
            foreach (GolemArcana.ArmyReference army in savedArmies)
            {
                army.AddToWriter(writer);
            }
            writer.WriteArrayEnd();

            // A null ReleasedGolems or ReleasedRelics list is written as an empty string by
            // CreateInventoryString.
            writer.WriteObjectField("claimedGolems", CreateInventoryString(claimedGolems, 3, "G"));
            writer.WriteObjectField("removedGolems", CreateInventoryString(ReleasedGolems, 3, "G"));
            writer.WriteObjectField("claimedRelics", CreateInventoryString(claimedRelics, 4, "R"));
            writer.WriteObjectField("removedRelics", CreateInventoryString(ReleasedRelics, 4, "R"));

            // purchases is split by first letter. An entry that starts with neither "K" nor "A" is
            // not written.
            List<string> knights = purchases.FindAll(x => x.StartsWith("K"));
            writer.WriteObjectField("purchasedKnights", CreateInventoryString(knights, 4, "K"));

            List<string> ancients = purchases.FindAll(x => x.StartsWith("A"));
            writer.WriteObjectField("purchasedAncients", CreateInventoryString(ancients, 3, "A"));

            writer.WriteObjectFieldName("wallet");
            writer.WriteObjectStart();
            writer.WriteObjectField("vc0", vcwalletBalance);
            writer.WriteObjectField("ep", epwalletBalance);
            writer.WriteObjectField("epe0", epe0);
            writer.WriteObjectField("epe1", epe1);
            writer.WriteObjectEnd();

            // Each event serializes itself, and its JSON is placed into the array as is.
            writer.WriteObjectFieldName("hostedEvents");
            writer.WriteArrayStart();
            foreach (var hostedEvent in myHostedEvents)
            {
                writer.WriteJSONObjectFromString(hostedEvent.ToJSON());
            }
            writer.WriteArrayEnd();

            writer.WriteObjectEnd();

            // The file is overwritten in one call with the encrypted JSON text.
            System.IO.File.WriteAllBytes(filePath, encryptStringToBytes_AES(writer.ToString(), GetKey(lowerCaseUsername), GetIV()));

            writer.Flush();
            writer.Close();
        }
        catch (Exception e)
        {
            log.Error("Unable To Save Account: " + e.ToString());
        }
    }
    #endregion

    #region Event Syncing

    public bool SyncingEvents
    {
        get { return getHostedEventsJob != null; }
    }

    public List<GolemEvent> MyHostedEvents
    {
        get { return myHostedEvents; }
    }

    public List<GolemEvent> MyParticipatedEvents
    {
        get { return myParticipatedEvents; }
    }

    /// <summary>
    /// Every call throws, so nothing may call this.
    /// </summary>
    public void AddParticipatedEvent(GolemEvent golemEvent)
    {
        throw new NotImplementedException("back end support of previous events not ready");
    }

    /// <summary>
    /// Allows only one fetch at a time. SyncEventsComplete takes the result, saves it and clears
    /// the job.
    /// </summary>
    public void SyncEvents()
    {
        if (isImport)
        {
            log.Info("Not Syncing Events for Imported Account");
            return;
        }

        if (getHostedEventsJob != null)
        {
            log.Warn("Already Syncing Events");
            return;
        }

        log.Debug("Syncing Events");
        getHostedEventsJob = new GetHostedEventsJob(SyncEventsComplete);
        getHostedEventsJob.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// On failure the cached hosted events stay. The job is cleared either way so a later
    /// SyncEvents can start.
    /// </summary>
    private void SyncEventsComplete()
    {
        if (!getHostedEventsJob.Failed)
        {
            myHostedEvents = getHostedEventsJob.GolemEvents;
            Save();
        }

        getHostedEventsJob = null;
        log.Debug("Syncing Events Complete");
    }

    #endregion

    #region Private Army Helpers

    /// <summary>
    /// True when ServerID, name and LastModifiedAt all match. GetNewerArmy returns null only when
    /// the timestamps are equal. A mismatch logs both armies.
    /// </summary>
    private bool ArmiesAreIdentical(GolemArcana.ArmyReference army1, GolemArcana.ArmyReference army2)
    {
        bool allSame = army1.ServerID == army2.ServerID && army1.ArmyName == army2.ArmyName && GetNewerArmy(army1, army2) == null;
        if (allSame)
        {
            return true;
        }

        log.Debug("Army1 {" + army1.ServerID + "," + army1.ArmyName + "," + GolemArcana.ArmyReference.DebugDateTimeToString(army1.LastModifiedAt) + "}");
        log.Debug("Army2 {" + army2.ServerID + "," + army2.ArmyName + "," + GolemArcana.ArmyReference.DebugDateTimeToString(army2.LastModifiedAt) + "}");
        return false;
    }

    /// <summary>
    /// Walks backwards so that RemoveAt(i) does not shift entries not yet visited. Entries with no
    /// ServerID were never uploaded and are kept. Entries whose ServerID is gone from the cloud are
    /// dropped, unless they were changed since their last sync; those are turned into new, unsynced
    /// armies.
    /// </summary>
    private void PurgeArmiesRemovedFromCloudAndFailedDeletions(List<GolemArcana.ArmyReference> armiesToPurge, List<GolemArcana.ArmyReference> cloudArmies)
    {
        for (int i = armiesToPurge.Count - 1; i >= 0; --i)
        {
            GolemArcana.ArmyReference armyToPurge = armiesToPurge[i];
            if (string.IsNullOrEmpty(armyToPurge.ServerID))
            {
                log.Debug("Never been synced, keep army!");
                continue;
            }

            bool removeThisLocalEntry = true;
            foreach(GolemArcana.ArmyReference cloudArmy in cloudArmies)
            {
                if(armyToPurge.ServerID == cloudArmy.ServerID)
                {
                    log.Debug("NO need to delete this entry " + armyToPurge.ToString());
                    removeThisLocalEntry = false;
                    break;
                }
            }

            if(removeThisLocalEntry)
            {
                log.Debug("Should remove " + armyToPurge.ToString());

                if(armyToPurge.SyncLessThanModifed)
                {
                    log.Debug("This was deleted, but we modified it, so keep it as a whole new entry");

                    // The list being purged is usually savedArmies itself, which still holds
                    // armyToPurge. GetNameForCollision skips it by reference, so it does not clash
                    // with itself.
                    armyToPurge.ArmyName = GetNameForCollision(armyToPurge, this.savedArmies, cloudArmies);

                    // Clearing the ServerID and marking the army modified makes the next push
                    // create it as a new cloud army rather than update the deleted one.
                    armyToPurge.ServerID = string.Empty;
                    armyToPurge.SetAsModified();
                }
                else
                {
                    armiesToPurge.RemoveAt(i);
                }
            }
        }
    }

    /// <summary>
    /// Tries the original name, then "Name (1)", "Name (2)" and so on, until no other army in
    /// either list has that name. currentArmy is skipped by reference. Example: for "Wolves", with
    /// local "Wolves" and cloud "Wolves (1)", index 0 clashes locally, 1 clashes on the cloud, and
    /// "Wolves (2)" is returned.
    /// </summary>
    private string GetNameForCollision(GolemArcana.ArmyReference currentArmy, List<GolemArcana.ArmyReference> localArmies, List<GolemArcana.ArmyReference> cloudArmies)
    {
        bool tryAgain = true;

        int currentDuplicateIndex = -1;
        string armyName = currentArmy.ArmyName;
        while (tryAgain)
        {
            // After suffix 101 has been tried, the loop stops and returns that name even if it
            // still clashes.
            if (currentDuplicateIndex > 100)
            {
                // we have a problem...
                log.Warn("currentDuplicateIndex > 100");
                break;
            }

            tryAgain = false;

            ++currentDuplicateIndex;
            if (currentDuplicateIndex != 0)
            {
                armyName = currentArmy.ArmyName + " (" + currentDuplicateIndex.ToString() + ")";
            }

            foreach (GolemArcana.ArmyReference army in localArmies)
            {
                if (currentArmy == army)
                {
                    continue;
                }

                if (army.ArmyName == armyName)
                {
                    tryAgain = true;
                    break;
                }
            }

            if (!tryAgain)
            {
                foreach (GolemArcana.ArmyReference army in cloudArmies)
                {
                    if (currentArmy == army)
                    {
                        continue;
                    }

                    if (army.ArmyName == armyName)
                    {
                        tryAgain = true;
                        break;
                    }
                }
            }
        }

        return armyName;
    }

    /// <summary>
    /// Returns the army with the later LastModifiedAt, or null when the two are equal. GetOlderArmy
    /// below mirrors this.
    /// </summary>
    private GolemArcana.ArmyReference GetNewerArmy(GolemArcana.ArmyReference army1, GolemArcana.ArmyReference army2)
    {
        int compareResult = DateTime.Compare(army1.LastModifiedAt, army2.LastModifiedAt);
        if (compareResult > 0)
        {
            return army1;
        }

        if (compareResult < 0)
        {
            return army2;
        }

        return null;
    }

    private GolemArcana.ArmyReference GetOlderArmy(GolemArcana.ArmyReference army1, GolemArcana.ArmyReference army2)
    {
        int compareResult = DateTime.Compare(army1.LastModifiedAt, army2.LastModifiedAt);
        if (compareResult < 0)
        {
            return army1;
        }

        if (compareResult > 0)
        {
            return army2;
        }

        return null;
    }

    #endregion

    #region Army Syncing

    /// <summary>
    /// Uses the armies and events that the log-in job already fetched, instead of new requests.
    /// Armies take the same path as SyncArmies, including the final push. Events replace the hosted
    /// list without a Save.
    /// </summary>
    public void HandleLogInData(AccountLogInJob logInJob)
    {
        var sav = logInJob.GetArmiesJob;
        if (sav != null && !sav.Failed)
        {
            log.Debug("Log In Job had saved armies job (pulled for us)");
            GotSavedArmies(sav);
        }
        else
        {
            log.Debug("Log In Job failed to proved saved armies!");
        }

        var events = logInJob.GrabEventsJob;
        if (events != null && !events.Failed)
        {
            log.Debug("Log In Job has EVENTS!");
            myHostedEvents = events.GolemEvents;
        }
        else if (IsBetaAccount)
        {
            log.Debug("Log In Job Failed to Grab Events!");
        }
    }

    /// <summary>
    /// Saves and unregisters the push whether it failed or not. That unblocks CanAlterArmy for the
    /// armies it covered.
    /// </summary>
    private void SyncComplete(SaveArmiesToCloudJob job)
    {
        Save();
        saveArmyJobs.Remove(job);
        log.Debug("Pushed army job complete: " + job.Message);
        if (saveArmyJobs.Count == 0)
        {
            log.Debug("All Push Army Jobs Complete");
        }
    }

    /// <summary>
    /// Pushes the whole account. CanAlterArmy treats a save job with a null IndividualArmy as
    /// covering every army.
    /// </summary>
    private void PushArmiesToCloud()
    {
        log.Debug("Pushing armies to cloud");

        SaveArmiesToCloudJob newJob = new SaveArmiesToCloudJob(this, SyncComplete);
        saveArmyJobs.Add(newJob);
        newJob.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// Pushes a single army. While it runs, CanAlterArmy blocks only that army and any
    /// whole-account push.
    /// </summary>
    private void PushArmyToCloud(GolemArcana.ArmyReference army)
    {
        log.Debug("Pushing army to cloud");
        SaveArmiesToCloudJob newJob = new SaveArmiesToCloudJob(this, army, SyncComplete);
        saveArmyJobs.Add(newJob);
        newJob.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// Pulls every cloud army for this account. GotSavedArmies merges the result and then pushes
    /// the whole account.
    /// </summary>
    public void SyncArmies()
    {
        if (isImport)
        {
            log.Info("Not Syncing Armies for Import Account");
            return;
        }

        log.Debug("Pulling armies from cloud");

        GetSavedArmiesJob newJob = new GetSavedArmiesJob(ID, GotSavedArmies);
        getArmyJobs.Add(newJob);
        newJob.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// Pulls one army by server id. The id may be empty for a never-synced army, and GotSavedArmy
    /// then pushes the local copy.
    /// </summary>
    public void SyncArmy(string serverID)
    {
        if (isImport)
        {
            log.Info("Not Syncing Army for Import Account");
            return;
        }

        log.Debug("Pulling army from cloud");

        GetSavedArmiesJob newJob = new GetSavedArmiesJob(ID, serverID, GotSavedArmy);
        getArmyJobs.Add(newJob);
        newJob.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// False while any pull, wallet or inventory job is pending. Push and delete jobs do not block
    /// here.
    /// </summary>
    public bool CanEnterArmyBuilder
    {
        get { return getArmyJobs.Count == 0 && synchronizationJobs.Count == 0; }
    }

    /// <summary>
    /// Returns false while a whole-account push runs, or while a push for this exact army reference
    /// runs. Otherwise true.
    /// </summary>
    public bool CanAlterArmy(GolemArcana.ArmyReference armyReference)
    {
        if (saveArmyJobs.Count > 0)
        {
            foreach (var saveJob in saveArmyJobs)
            {
                if (null == saveJob.IndividualArmy || (armyReference == saveJob.IndividualArmy))
                {
                    // we cannot edit/delete an army that is currently saving.
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The order matters. Purging first drops or detaches local armies deleted from the cloud.
    /// Merging each cloud army then adopts or reconciles it. One push of the whole account uploads
    /// every result. On failure local armies are left as they were.
    /// </summary>
    private void GotSavedArmies(GetSavedArmiesJob job)
    {
        if (!job.Failed)
        {
            PurgeArmiesRemovedFromCloudAndFailedDeletions(this.savedArmies, job.CloudArmies);

            foreach (GolemArcana.ArmyReference entry in job.CloudArmies)
            {
                HandleSyncArmyPull(entry, job.CloudArmies);
            }

            PushArmiesToCloud();
        }
        else
        {
            log.Warn("GetSavedArmies Job Failed");
        }

        getArmyJobs.Remove(job);
        log.Debug("Army pull job complete: " + job.Message);

        if (getArmyJobs.Count == 0)
        {
            log.Debug("All Pull Army Jobs Complete");
        }
    }

    /// <summary>
    /// Starts from the local army with the requested ServerID, which may be null, and collects the
    /// armies to push. If the cloud has nothing, the army is either new or was deleted remotely. If
    /// the cloud has one match, HandleSyncArmyPull decides the result. If it has several, only the
    /// error is logged and the local copy is pushed.
    /// </summary>
    private void GotSavedArmy(GetSavedArmiesJob job)
    {
        if (!job.Failed)
        {
            GolemArcana.ArmyReference localArmy = null;
            List<GolemArcana.ArmyReference> statusOfThisArmy = new List<GolemArcana.ArmyReference>(1);

            foreach (GolemArcana.ArmyReference entry in this.savedArmies)
            {
                if (entry.ServerID == job.IndividualArmyID)
                {
                    localArmy = entry;
                    break;
                }
            }
            statusOfThisArmy.Add(localArmy);

            if (job.CloudArmies.Count == 0)
            {
                if (string.IsNullOrEmpty(job.IndividualArmyID))
                {
                    log.Debug("Army never synced with cloud, just push it");
                }
                else
                {
                    // Clearing the ServerID makes the push below create a fresh cloud army instead
                    // of updating the deleted one.
                    log.Debug("This army was deleted since our last sync, we'll have to reset this armies server ID");
                    localArmy.ServerID = string.Empty;
                }
            }
            else if (job.CloudArmies.Count == 1)
            {
                log.Debug("Found the army on the cloud, let's handle any merging");
                statusOfThisArmy = HandleSyncArmyPull(job.CloudArmies[0], job.CloudArmies);
            }
            else
            {
                log.Error("multiple armies with same ID");
            }

            foreach (var army in statusOfThisArmy)
            {
                PushArmyToCloud(army);
            }
        }
        else
        {
            log.Warn("GetSavedArmies Job Failed");
        }

        getArmyJobs.Remove(job);
        log.Debug("Single army pull job complete: " + job.Message);

        if (getArmyJobs.Count == 0)
        {
            log.Debug("All Pull Army Jobs Complete");
        }
    }

    /// <summary>
    /// Merges one cloud army into savedArmies and returns the armies that still need pushing. With
    /// no local match, the cloud army is adopted and renamed if its name clashes. Otherwise the
    /// result depends on whether the local copy changed since its last sync and on how the
    /// timestamps compare.
    /// </summary>
    private List<GolemArcana.ArmyReference> HandleSyncArmyPull(GolemArcana.ArmyReference cloudArmy, List<GolemArcana.ArmyReference> cloudArmies)
    {
        cloudArmy.Owner = this;

        GolemArcana.ArmyReference localArmy = null;

        foreach (GolemArcana.ArmyReference entry in this.savedArmies)
        {
            if (entry.ServerID == cloudArmy.ServerID)
            {
                localArmy = entry;
                break;
            }
        }

        if (localArmy == null)
        {
            log.Debug("The army pulled doesn't exist locally, let's take it! " + cloudArmy.ToString());

            string oldName = cloudArmy.ArmyName;
            cloudArmy.ArmyName = GetNameForCollision(cloudArmy, savedArmies, cloudArmies);

            if(cloudArmy.ArmyName != oldName)
            {
                log.Debug("We modified the name because it collided, it needs to be pushed");
            }
            else
            {
                log.Debug("Just pulled this fresh new army, no need to push later!");
                // A cloud LastModifiedAt of DateTime.MinValue is treated as a bad timestamp. The
                // army is marked modified instead of synced, so it gets pushed.
                bool forceModified = DateTime.Compare(cloudArmy.LastModifiedAt, DateTime.MinValue) == 0;
                if (!forceModified)
                {
                    cloudArmy.OnSyncedWithCloud();
                }
                else
                {
                    log.Warn("932 Forcing Cloud Army Modified");
                    cloudArmy.SetAsModified();
                }
            }

            this.savedArmies.Add(cloudArmy);
            List<GolemArcana.ArmyReference> status = new List<GolemArcana.ArmyReference>(1);
            status.Add(cloudArmy);
            return status;
        }

        List<GolemArcana.ArmyReference> armiesThatNeedToBePushed = new List<GolemArcana.ArmyReference>(2);
        log.Debug("Working with LOCAL: " + localArmy.ToString() + "\nAND CLOUD: " + cloudArmy.ToString());

        // handle military conflicts here
        if (localArmy.SyncLessThanModifed)
        {
            log.Debug("Local army has chanced since last sync");

            // Our last sync time equals the cloud's modification time, so the cloud has not
            // changed since we pulled it. The local edit wins and is pushed.
            if (DateTime.Compare(localArmy.LastCloudSyncAt, cloudArmy.LastModifiedAt) == 0)
            {
                log.Debug("We modified this army since it was last modified on the cloud AND we were the last one to modify the cloud. Keep ours");
                armiesThatNeedToBePushed.Add(localArmy);
            }
            else
            {
                // The cloud changed after our last sync while we also edited it. Both copies are
                // kept: the cloud copy joins savedArmies, and the local copy loses its ServerID so
                // it uploads as a new army.
                if (DateTime.Compare(localArmy.LastCloudSyncAt, cloudArmy.LastModifiedAt) > 0)
                {
                    if (DateTime.Compare(cloudArmy.LastModifiedAt, DateTime.MinValue) == 0)
                    {
                        log.Warn("This most most likely the result of a bad timestamp on cloud. This will be corrected now. Issue fixed (7/23/14): Last sync time (" + GolemArcana.ArmyReference.DebugDateTimeToString(localArmy.LastCloudSyncAt) + ") is greater than when the cloud object was modified (" + GolemArcana.ArmyReference.DebugDateTimeToString(cloudArmy.LastModifiedAt) + ")");
                    }
                    else
                    {
                        log.Error("Last sync time (" + GolemArcana.ArmyReference.DebugDateTimeToString(localArmy.LastCloudSyncAt) + ") is greater than when the cloud object was modified (" + GolemArcana.ArmyReference.DebugDateTimeToString(cloudArmy.LastModifiedAt) + ")");
                    }
                }

                log.Debug("We modified the army, but the cloud has a different version than we originally sarted with. Conflict! Creating duplicates!");
                log.Debug("Duplicating: modifiying ours, keeping theirs");
                log.Warn("duplicate army routine in account");
                this.savedArmies.Add(cloudArmy);

                localArmy.ServerID = string.Empty;
                localArmy.SetAsModified();

                string oldName = cloudArmy.ArmyName;

                GolemArcana.ArmyReference newerArmy = GetNewerArmy(cloudArmy, localArmy);
                // The copy renamed first takes the suffix. Example: both are named "Keep". If
                // local is newer or the times tie, the cloud copy becomes "Keep (1)" and local
                // keeps "Keep". If the cloud is newer, local becomes "Keep (1)".
                if (newerArmy == null ||
                    localArmy == newerArmy)
                {
                    log.Debug("Local Army is newer, testing name collisions on cloud first");
                    cloudArmy.ArmyName = GetNameForCollision(cloudArmy, this.savedArmies, cloudArmies);
                    localArmy.ArmyName = GetNameForCollision(localArmy, this.savedArmies, cloudArmies);
                }
                else
                {
                    log.Debug("Cloud Army is newer, testing name collisions on local first");
                    localArmy.ArmyName = GetNameForCollision(localArmy, this.savedArmies, cloudArmies);
                    cloudArmy.ArmyName = GetNameForCollision(cloudArmy, this.savedArmies, cloudArmies);
                }

                // A renamed cloud copy, or one with a DateTime.MinValue timestamp, is marked
                // modified so that the push uploads it.
                bool forceModified = DateTime.Compare(cloudArmy.LastModifiedAt, DateTime.MinValue) == 0;

                if (cloudArmy.ArmyName != oldName || forceModified)
                {
                    if (forceModified)
                    {
                        log.Warn("996 Forcing Cloud Army Modified");
                    }
                    cloudArmy.SetAsModified();
                }


                armiesThatNeedToBePushed.Add(cloudArmy);
                armiesThatNeedToBePushed.Add(localArmy);
            }
        }
        else
        {
            log.Debug("Local army untouched since last sync");

            // Local has not changed since its last sync. If the cloud still has that same version,
            // the local copy is pushed as is.
            if (DateTime.Compare(localArmy.LastCloudSyncAt, cloudArmy.LastModifiedAt) == 0)
            {
                log.Debug("army on cloud matches local. continuing.");
                armiesThatNeedToBePushed.Add(localArmy);
            }
            else if (DateTime.Compare(localArmy.LastModifiedAt, cloudArmy.LastModifiedAt) < 0)
            {
                log.Debug("cloud army is newer, take theirs");
                this.savedArmies.Remove(localArmy);
                this.savedArmies.Add(cloudArmy);

                string oldName = cloudArmy.ArmyName;
                cloudArmy.ArmyName = GetNameForCollision(cloudArmy, this.savedArmies, cloudArmies);
                bool forceModified = DateTime.Compare(cloudArmy.LastModifiedAt, DateTime.MinValue) == 0;

                if (cloudArmy.ArmyName != oldName || forceModified)
                {
                    if (forceModified)
                    {
                        log.Warn("1047 Forcing Cloud Army Modified");
                    }
                    cloudArmy.SetAsModified();
                }

                armiesThatNeedToBePushed.Add(cloudArmy);
            }
            else
            {
                log.Warn("our army is newer, keep ours");
                armiesThatNeedToBePushed.Add(localArmy);
            }
        }

        return armiesThatNeedToBePushed;
    }

    /// <summary>
    /// The army is already gone locally and on disk. A failure only tells the user that the cloud
    /// copy remains. The job is unregistered either way.
    /// </summary>
    private void DeleteArmyFromCloudComplete(DeleteArmyFromCloudJob job)
    {
        if (job.Failed)
        {
            log.Debug("Army failed to delete! ID = " + job.ArmyID);

            UIManager.Instance.Root.AddChild(Popup.CreateMe(Localize.Strings.T("Failed to delete army from cloud"), Localize.Strings.T("The army has been deleted locally but will have to be deleted again once you're connected to the internet."), null, null, Popup.PopupSize.Small, true));
        }

        deleteArmyJobs.Remove(job);
        log.Debug("army delete job complete: " + job.Message);
        if (deleteArmyJobs.Count == 0)
        {
            log.Debug("All Delete Army Jobs Complete");
        }
    }

    /// <summary>
    /// Builds the path from the username exactly as stored. Save and both loaders lower-case it
    /// first.
    /// </summary>
    public bool AccountFolderExists()
    {
        string accountPath = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, username);
        return System.IO.Directory.Exists(accountPath);
    }

    /// <summary>
    /// Returns the live list, so callers' changes affect the account directly.
    /// </summary>
    public List<GolemArcana.ArmyReference> GetSavedArmies()
    {
        return savedArmies;
    }

    /// <summary>
    /// A shallow copy: the list is new, but the army objects are shared with the account.
    /// </summary>
    public List<GolemArcana.ArmyReference> GetSavedArmyReferences()
    {
        List<GolemArcana.ArmyReference> references = new List<GolemArcana.ArmyReference>();
        foreach (GolemArcana.ArmyReference armyReference in this.savedArmies)
        {
            references.Add(armyReference);
        }
        return references;
    }

    /// <summary>
    /// Matches by reference. An unknown army leaves everything unchanged and returns a copy of the
    /// list. Otherwise the army is removed locally, deleted from the cloud only if it was ever
    /// uploaded, and saved.
    /// </summary>
    public List<GolemArcana.ArmyReference> DeleteArmy(GolemArcana.ArmyReference armyReference)
    {
        GolemArcana.ArmyReference armyToDelete = null;
        foreach (GolemArcana.ArmyReference army in savedArmies)
        {
            if (army == armyReference)
            {
                armyToDelete = army;
                break;
            }
        }

        if (armyToDelete == null)
        {
            log.Warn("Deleting Army encountered NULL SavedArmy, Aborting");
            return GetSavedArmyReferences();
        }

        savedArmies.Remove(armyToDelete);

        if (!string.IsNullOrEmpty(armyToDelete.ServerID))
        {
            DeleteArmyFromCloudJob newJob = new DeleteArmyFromCloudJob(armyToDelete.ServerID, DeleteArmyFromCloudComplete);
            deleteArmyJobs.Add(newJob);
            newJob.StartJob(AccountManager.Instance);
        }

        Save();
        return GetSavedArmyReferences();
    }

    /// <summary>
    /// Exact, case-sensitive match on ArmyName.
    /// </summary>
    public bool ArmyExists(string armyName)
    {
        foreach (GolemArcana.ArmyReference army in savedArmies)
        {
            if (army.ArmyName == armyName)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A reference not yet in the list is appended. A known one is marked modified, but a new one
    /// is not. The method then saves, pulls this army by its ServerID (empty if never uploaded) and
    /// returns a fresh copy of the list.
    /// </summary>
    public List<GolemArcana.ArmyReference> SaveArmy(GolemArcana.ArmyReference armyReference)
    {
        armyReference.Owner = this;

        GolemArcana.ArmyReference armyToSave = null;
        foreach (GolemArcana.ArmyReference army in this.savedArmies)
        {
            if (army == armyReference)
            {
                armyToSave = army;
                break;
            }
        }

        if (armyToSave == null)
        {
            log.Debug("army didn't exist before, saving");
            this.savedArmies.Add(armyReference);
        }
        else
        {
            log.Debug("army did exist before, saving");
            armyToSave.SetAsModified();
        }
        Save();
        SyncArmy(armyReference.ServerID);
        return GetSavedArmyReferences();
    }

    #endregion

    #region Wallet/Inventory

    /// <summary>
    /// The callback gets true when the wallet fetch succeeded. The job is unregistered after the
    /// callback runs, so CanEnterArmyBuilder stays false until the callback returns.
    /// </summary>
    public void SyncWallet(System.Action<bool> completeCallback = null)
    {
        GetWalletJob job = new GetWalletJob(username, (GetWalletJob job2) =>
        {
            GetWallet(job2);

            if (completeCallback != null)
            {
                completeCallback(!job2.Failed);
            }

            synchronizationJobs.Remove(job2);
        }, true);
        synchronizationJobs.Add(job);
        job.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// On failure the previous balances and ActiveEPE stay. Nothing is saved here.
    /// </summary>
    private void GetWallet(GetWalletJob walletJob)
    {
        if (!walletJob.Failed)
        {
            vcwalletBalance = walletJob.VC0;
            epwalletBalance = walletJob.EP;
            epe0 = walletJob.EPE0;
            epe1 = walletJob.EPE1;
            ActiveEPE = walletJob.ActiveEPE;
            log.Debug(string.Format("Wallet did sync! VC:{0} EP:{1}", vcwalletBalance, epwalletBalance));
        }
        else
        {
            log.Debug("Sync Wallet Job FAILED " + walletJob.Message);
        }
    }

    /// <summary>
    /// This and the next two getters return copies, so callers cannot change the inventory through
    /// them.
    /// </summary>
    public List<string> GetPurchases()
    {
        return new List<string>(purchases);
    }

    public List<string> GetClaimedGolems()
    {
        return new List<string>(claimedGolems);
    }

    public List<string> GetClaimedRelics()
    {
        return new List<string>(claimedRelics);
    }

    public bool OwnsItem(string uid)
    {
        return this.purchases.Contains(uid);
    }

    public bool HasClaimedGolem(string uid)
    {
        return this.claimedGolems.Contains(uid);
    }

    public bool HasClaimedRelic(string uid)
    {
        return this.claimedRelics.Contains(uid);
    }

    /// <summary>
    /// A golem already claimed is refused with false. Otherwise it is saved at once and an
    /// inventory sync is started.
    /// </summary>
    public bool ClaimGolem(string uid)
    {
        if (claimedGolems.Contains(uid))
        {
            return false;
        }

        claimedGolems.Add(uid);

        Save();
        SyncInventory();
        return true;
    }

    /// <summary>
    /// Moves the id from claimed to ReleasedGolems, creating that list if needed, then saves and
    /// syncs. An id not claimed gives false and changes nothing.
    /// </summary>
    public bool ReleaseClaimedGolem(string uid)
    {
        if (!claimedGolems.Contains(uid))
        {
            return false;
        }

        claimedGolems.Remove(uid);

        if (ReleasedGolems == null)
        {
            ReleasedGolems = new List<string>();
        }

        ReleasedGolems.Add(uid);
        Save();
        SyncInventory();
        return true;
    }

    public bool ClaimRelic(string uid)
    {
        if (claimedRelics.Contains(uid))
        {
            return false;
        }

        claimedRelics.Add(uid);

        Save();
        SyncInventory();
        return true;
    }

    public bool ReleaseClaimedRelic(string uid)
    {
        if (!claimedRelics.Contains(uid))
        {
            return false;
        }

        claimedRelics.Remove(uid);

        if (ReleasedRelics == null)
        {
            ReleasedRelics = new List<string>();
        }

        ReleasedRelics.Add(uid);
        Save();
        SyncInventory();
        return true;
    }

    /// <summary>
    /// Replaces all claimed and purchased entries with the parsed strings. Knights and ancients are
    /// merged into purchases.
    /// </summary>
    private void GetInventory(string golems, string knights, string ancients, string relics)
    {
        claimedGolems.Clear();
        claimedRelics.Clear();
        purchases.Clear();

        ProcessInventoryString(golems, 3, "G", claimedGolems);
        ProcessInventoryString(relics, 4, "R", claimedRelics);
        ProcessInventoryString(knights, 4, "K", this.purchases);
        ProcessInventoryString(ancients, 3, "A", this.purchases);
    }

    /// <summary>
    /// Checks everything before changing anything, so a false return leaves state as it was. An
    /// empty knights or ancients string is refused when the account already owns one of that kind.
    /// Example: vc0Balance "abc" returns false with balances untouched. Nothing is saved.
    /// </summary>
    public bool UpdatePostPurchase(string vc0Balance, string epBalance, string knights, string ancients)
    {
        string oldKnights = this.purchases.Find(x => x.StartsWith("K"));
        if (string.IsNullOrEmpty(knights) && !string.IsNullOrEmpty(oldKnights))
        {
            log.Warn("UpdatePostPurchase: Empty Knight update " + knights + "vs " + oldKnights);
            return false;
        }

        string oldAncients = this.purchases.Find(x => x.StartsWith("A"));
        if (string.IsNullOrEmpty(ancients) && !string.IsNullOrEmpty(oldAncients))
        {
            log.Warn("UpdatePostPurchase: Empty Ancient update " + ancients + "vs " + oldAncients);
            return false;
        }

        int newVC0Balance = -1;
        int newEPBalance = -1;

        if (!int.TryParse(vc0Balance, out newVC0Balance))
        {
            log.Warn("Could not parse new VC0 Balance " + vc0Balance);
            return false;
        }

        if (!int.TryParse(epBalance, out newEPBalance))
        {
            log.Warn("Could not parse new EP Balance " + epBalance);
            return false;
        }

        this.vcwalletBalance = newVC0Balance;
        this.epwalletBalance = newEPBalance;

        this.purchases.Clear();

        ProcessInventoryString(knights, 4, "K", this.purchases);
        ProcessInventoryString(ancients, 3, "A", this.purchases);

        return true;
    }

    /// <summary>
    /// InventorySaved was added to the delegate first, so it runs before the caller's callback and
    /// the callback sees the refreshed inventory.
    /// </summary>
    public void SyncInventory(System.Action<SaveInventoryJob> callback = null)
    {
        log.Debug("Syncing inventory with cloud");

        System.Action<SaveInventoryJob> onFinish = InventorySaved;
        if (callback != null)
        {
            onFinish += callback;
        }
        SaveInventoryJob job = new SaveInventoryJob(this, onFinish);
        synchronizationJobs.Add(job);
        job.StartJob(AccountManager.Instance);
    }

    /// <summary>
    /// Grants each SKU's item unlocks locally and takes the summed price from the chosen wallet.
    /// Chained SKUs recurse with a null error, so only the top-level error is stored. Example: EP
    /// prices 100 and 50 with useEP take 150 from EP, and a chained SKU priced 30 takes another 30
    /// in its own call.
    /// </summary>
    public void SuccessfulPurchaseHadInventoryError(List<GolemArcana.SKU> skus, bool useEP, string error)
    {
        if (skus == null || skus.Count == 0)
        {
            return;
        }

        if (!string.IsNullOrEmpty(error))
        {
            log.Warn(error);
            LastSyncError = error;
        }

        int totalCost = 0;

        GolemArcana.SKU currentSKU;
        for (int i = 0; i < skus.Count; ++i)
        {
            currentSKU = skus[i];

            totalCost += (useEP ? currentSKU.EPPrice : currentSKU.VCPrice);

            List<string> unlocked = currentSKU.GetItemUnlocks();
            for (int j = 0; j < unlocked.Count; ++j)
            {
                // Added without a duplicate check, so an item can appear in purchases more than
                // once.
                this.purchases.Add(unlocked[j]);
            }

            List<string> chained = currentSKU.GetSKUUnlocks();
            if (chained.Count > 0)
            {
                List<GolemArcana.SKU> chainedSKUs = GolemArcana.IAP.Instance.GetAvailableSKUs().FindAll(x => chained.Contains(x.Id));
                SuccessfulPurchaseHadInventoryError(chainedSKUs, useEP, null);
            }
        }

        if (useEP)
        {
            this.epwalletBalance -= totalCost;
        }
        else
        {
            this.vcwalletBalance -= totalCost;
        }
    }

    public void ClearSyncErrors()
    {
        LastSyncError = null;
    }

    /// <summary>
    /// On success the inventory is rebuilt from the strings the job returned and ReleasedGolems is
    /// cleared. On failure local state stays. The job is unregistered either way.
    /// </summary>
    private void InventorySaved(SaveInventoryJob job)
    {
        if (!job.Failed)
        {
            GetInventory(job.Golems, job.Knights, job.Ancients, job.Relics);
            ReleasedGolems = null;
        }
        else
        {
            log.Warn("Save Inventory Job Failed");
        }

        synchronizationJobs.Remove(job);
    }

    #endregion

    #region Misc

    /// <summary>
    /// Cuts source into fixed-width chunks, strips leading zeros and adds the prefix. Example:
    /// "012003" with width 3 and prefix "G" gives "G12" and "G3". The length must be a multiple of
    /// processLength, or Substring throws on the last chunk. A chunk of all zeros becomes the bare
    /// prefix.
    /// </summary>
    public static void ProcessInventoryString(string source, int processLength, string prefix, List<string> target)
    {
        if (string.IsNullOrEmpty(source))
        {
            return;
        }

        while (source.Length > 0)
        {
            string item = source.Substring(0, processLength);
            target.Add(prefix + item.TrimStart('0'));
            source = source.Remove(0, processLength);
        }
    }

    /// <summary>
    /// The reverse of ProcessInventoryString. It trims prefix characters, left-pads each id with
    /// zeros to processLength, and concatenates. Example: "G12" and "G3" at width 3 give "012003".
    /// An id longer than the width is written in full and shifts later chunks when read back. A
    /// null list gives an empty string.
    /// </summary>
    public static string CreateInventoryString(List<string> source, int processLength, string prefix)
    {
        if (source == null)
        {
            return string.Empty;
        }

        string itemString = string.Empty;
        char[] charactersToTrim = prefix.ToCharArray();
        for (int i = 0; i < source.Count; ++i)
        {
            string rawItem = source[i].TrimStart(charactersToTrim);
            while (rawItem.Length < processLength)
            {
                rawItem = "0" + rawItem;
            }
            itemString += rawItem;
        }

        return itemString;
    }

    /// <summary>
    /// True when the UserScenarios subfolder of this account's folder holds a ".scn" file whose
    /// base name equals scenarioId with ordinal, case-sensitive comparison.
    /// </summary>
    public bool OwnsCustomScenario(string scenarioId)
    {
        string lowerCaseUsername = username.ToLower();
        string accountPath = Utilities.CombineAsPath(AccountManager.AccountSaveLocation, lowerCaseUsername);
        string userScenariosFolder = "UserScenarios";

        if (Directory.Exists(accountPath))
        {
            accountPath = Utilities.CombineAsPath(accountPath, userScenariosFolder);

            if (Directory.Exists(accountPath))
            {
                string[] filePaths = Directory.GetFiles(accountPath, "*.scn");

                for (int i = 0; i < filePaths.Length; ++i)
                {
                    string fileName = Path.GetFileNameWithoutExtension(filePaths[i]);
                    if (!string.IsNullOrEmpty(fileName) && scenarioId.Equals(fileName))
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Copies up to the first 16 UTF-8 bytes of the lower-cased username over the start of a fixed
    /// key. Example: "bob" replaces the first 3 bytes and the rest stays. Usernames that share
    /// their first 16 bytes get the same key.
    /// </summary>
    private static byte[] GetKey(string username)
    {
        username = username.ToLower();

        byte[] key = Encoding.UTF8.GetBytes("PLACEHOLDER_KEY_0123456789ABCDEF");
        byte[] usernameBytes = Encoding.UTF8.GetBytes(username);

        // key must be <= 32 bytes
        int usernameByteLength = Math.Max(Math.Min(16, usernameBytes.Length), 1);

        // Could throw an exception!
        Buffer.BlockCopy(usernameBytes, 0, key, 0, usernameByteLength);

        return key;
    }

    /// <summary>
    /// Returns the same IV on every call. Save and both loaders depend on this to read back what
    /// was written.
    /// </summary>
    private static byte[] GetIV()
    {
        return Encoding.UTF8.GetBytes("PLACEHOLDER_IV__");
    }

    /// <summary>
    /// Writes the text through a StreamWriter into an encrypting CryptoStream. Closing the writer
    /// flushes it and closes the CryptoStream, which writes the final padded block.
    /// MemoryStream.ToArray still works after Close, so the full ciphertext is returned.
    /// </summary>
    static byte[] encryptStringToBytes_AES(string plainText, byte[] Key, byte[] IV)
    {
        if (plainText == null || plainText.Length <= 0)
        {
            throw new ArgumentNullException("plainText");
        }

        if (Key == null || Key.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }

        MemoryStream msEncrypt = null;
        CryptoStream csEncrypt = null;
        StreamWriter swEncrypt = null;
        Aes aesAlg = null;

        try
        {
            aesAlg = Aes.Create();
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for encryption.
            msEncrypt = new MemoryStream();
            csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
            swEncrypt = new StreamWriter(csEncrypt);

            //Write all data to the stream.
            swEncrypt.Write(plainText);
        }
        finally
        {
            // Clean things up.

            // Close the streams.
            if (swEncrypt != null)
                swEncrypt.Close();
            if (csEncrypt != null)
                csEncrypt.Close();
            if (msEncrypt != null)
                msEncrypt.Close();

            // Clear the Aes object.
            if (aesAlg != null)
                aesAlg.Clear();
        }

        // Return the encrypted bytes from the memory stream.
        return msEncrypt.ToArray();
    }

    /// <summary>
    /// Decrypts and reads the whole stream as text. A wrong key or damaged data can throw here, and
    /// both loaders catch that and report failure.
    /// </summary>
    static string decryptStringFromBytes_AES(byte[] cipherText, byte[] Key, byte[] IV)
    {
        if (cipherText == null || cipherText.Length <= 0)
        {
            throw new ArgumentNullException("cipherText");
        }

        if (Key == null || Key.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }

        if (IV == null || IV.Length <= 0)
        {
            throw new ArgumentNullException("Key");
        }

        MemoryStream msDecrypt = null;
        CryptoStream csDecrypt = null;
        StreamReader srDecrypt = null;
        Aes aesAlg = null;
        string plaintext = null;

        try
        {
            aesAlg = Aes.Create();
            aesAlg.Key = Key;
            aesAlg.IV = IV;

            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            msDecrypt = new MemoryStream(cipherText);
            csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
            srDecrypt = new StreamReader(csDecrypt);

            // Read the decrypted bytes from the decrypting stream and place them in a string.
            plaintext = srDecrypt.ReadToEnd();
        }
        finally
        {
            // Clean things up.

            // Close the streams.
            if (srDecrypt != null)
                srDecrypt.Close();
            if (csDecrypt != null)
                csDecrypt.Close();
            if (msDecrypt != null)
                msDecrypt.Close();

            // Clear the Aes object.
            if (aesAlg != null)
                aesAlg.Clear();
        }

        return plaintext;
    }
    #endregion

}
