using System;
using Xunit;

namespace Game.Tests
{
	// Accounts: from the main menu the player opens the account screen, types into its fields and
	// presses its buttons; the game's AccountManager runs the sign-up, log-in and edit jobs
	// against the backend and keeps the accounts that succeed, and a password reset is asked for
	// by email.
	public class AccountTests
	{
		internal const string Password = "secret-1";

		// Starts one of the manager's jobs and runs frames until the manager has taken its result.
		internal static void RunJob(Func<BackendJob> start)
		{
			Assert.NotNull(start());
			Assert.True(TestSetup.RunFramesUntil(() => AccountManager.Instance.IsCurrentJobFinished()), "job did not finish");
		}

		// The account screen, opened from the main menu (a game in progress is left first).
		private static AccountSignInModuleV7 OpenScreen()
		{
			TestSetup.Boot();
			GameModelTests.LeaveGame();
			MainMenuModuleV7 menu = null;
			Assert.True(TestSetup.RunFramesUntil(() => (menu = LazySingletonBehavior<UIManager>.Instance.GetFirstChild<MainMenuModuleV7>() as MainMenuModuleV7) != null
				&& !AccountManager.Instance.WaitingForActiveUserSwitch()), "main menu not up");
			menu.OnAccountSettingsPress();
			return MapBuilderTests.Find<AccountSignInModuleV7>();
		}

		// Typing into the shown page's text fields of that group, in order.
		private static void Type(AccountSignInModuleV7 screen, string fields, params string[] text)
		{
			UIInput[] inputs = Array.FindAll(screen.GetComponentsInChildren<UIInput>(true), i => i.name == fields);
			for (int i = 0; i < text.Length; i++)
			{
				inputs[i].value = text[i];
			}
		}

		// The page's confirm button pressed: the waiting popup shows the job's outcome (header and
		// message) until its OK is pressed.
		private static string Confirm(Action press)
		{
			press();
			MainMenuAccountJobWaitingV6 waiting = MapBuilderTests.Find<MainMenuAccountJobWaitingV6>();
			Assert.NotNull(waiting);
			UILabel[] labels = waiting.GetComponentsInChildren<UILabel>();
			UILabel header = Array.Find(labels, l => l.name == "headerLabelSmall");
			UILabel message = Array.Find(labels, l => l.name == "messageLabelSmall");
			Assert.True(TestSetup.RunFramesUntil(() => Array.Exists(waiting.GetComponentsInChildren<UnityEngine.Transform>(), t => t.name == "smallOK")), "job did not finish");
			string outcome = header.text + ": " + message.text;
			waiting.HandleOK();
			UnityEngine.EngineLoop.RunFrame();
			return outcome;
		}

		internal static Account SignUp(string name)
		{
			AccountSignInModuleV7 screen = OpenScreen();
			if (AccountManager.PrimaryAccount != null)
			{
				screen.ConfirmSignOutClicked();
			}
			screen.GotoCreateAccountClicked();
			Type(screen, "InputFieldsCreateAccount", name, Password, Password, name + "@example.com", "12345");
			screen.Over13ConfirmationClicked();
			Assert.Equal("SUCCESS!: Account Created Succesfully!", Confirm(screen.ConfirmCreateAccountClicked));
			return AccountManager.Instance.GetAccountByUserName(name);
		}

		// The signed-in player: the primary account, the one that holds a session (Fay signs in,
		// or up the first time).
		internal static Account Player()
		{
			if (AccountManager.PrimaryAccount == null && !SignIn("Fay", Password).StartsWith("SUCCESS"))
			{
				SignUp("Fay");
			}
			return AccountManager.PrimaryAccount;
		}

		private static string SignIn(string name, string password)
		{
			AccountSignInModuleV7 screen = OpenScreen();
			screen.GotoLogIntoExisitingAccountClicked();
			Type(screen, "InputFieldsLogin", name, password);
			return Confirm(screen.ConfirmSignIntoExistingClicked);
		}

		internal static void SignOut()
		{
			OpenScreen().ConfirmSignOutClicked();
			Assert.Null(AccountManager.PrimaryAccount);
		}

		[Fact]
		public void SignUpThenLogInWithThePassword()
		{
			AccountManager manager = AccountManager.Instance;
			Account created = SignUp("Ada");
			Assert.Same(created, AccountManager.PrimaryAccount);
			SignOut();
			Assert.Null(manager.GetAccountByUserName("Ada"));

			Assert.Equal("SUCCESS!: User Logged In!", SignIn("Ada", Password));

			Account signedIn = manager.GetAccountByUserName("Ada");
			Assert.Equal(created.ID, signedIn.ID);
			Assert.Equal("ada@example.com", signedIn.Email);
		}

		[Fact]
		public void LogInIsRefusedForAWrongPasswordOrAUserAlreadyIn()
		{
			SignUp("Bea");

			Assert.Equal("SIGN IN FAILED: User Already Logged In", SignIn("bea", Password));

			SignOut();
			Assert.Equal("SIGN IN FAILED: " + AccountLogInJob.INVALID_LOGIN_INFORMATION_MESSAGE, SignIn("Bea", "wrong-password"));
			Assert.Null(AccountManager.Instance.GetAccountByUserName("Bea"));
		}

		[Fact]
		public void SignUpIsRefusedForATakenNameOrEmail()
		{
			SignUp("Cid");
			AccountSignInModuleV7 screen = OpenScreen();
			screen.ConfirmSignOutClicked();
			screen.GotoCreateAccountClicked();

			Type(screen, "InputFieldsCreateAccount", "CID", Password, Password, "other@example.com", "12345");
			screen.Over13ConfirmationClicked();
			Assert.Equal("ACCOUNT CREATION FAILED: Username Taken!", Confirm(screen.ConfirmCreateAccountClicked));

			Type(screen, "InputFieldsCreateAccount", "Dee", Password, Password, "cid@example.com", "12345");
			Assert.Contains("already registered", Confirm(screen.ConfirmCreateAccountClicked));
		}

		// Signing up with the main menu up: the new account is signed in, so the menu names it and
		// its debug module gives it its development state (which picks what the army creator lists).
		[Fact]
		public void SignUpOnTheMainMenuSignsTheNewAccountIn()
		{
			MainMenuModuleV7 menu = MapBuilderTests.MainMenu(Player());
			AccountManager.Instance.SignOut(AccountManager.PrimaryAccount);

			Account created = SignUp("Gil");

			UILabel name = Array.Find(menu.GetComponentsInChildren<UILabel>(true), l => l.name == "accountNameValueLabel");
			Assert.True(TestSetup.RunFramesUntil(() => name.text == "SIGNED IN: Gil", 5), name.text);
			Assert.NotEqual((int)GolemArcana.ServerConstants.DevState.NONE, created.CurrentDevState);
			Assert.Equal(created.CurrentDevState, DebugModule.activeDevelopmentStates);
		}

		[Fact]
		public void SignUpIsRefusedForBadInput()
		{
			AccountSignInModuleV7 screen = OpenScreen();
			if (AccountManager.PrimaryAccount != null)
			{
				screen.ConfirmSignOutClicked();
			}
			screen.GotoCreateAccountClicked();
			Type(screen, "InputFieldsCreateAccount", "Eve", Password, Password, "not-an-email", "12345");

			// without the age confirmation ticked nothing is sent
			screen.ConfirmCreateAccountClicked();
			Assert.StartsWith("You must be over 13", Array.Find(MapBuilderTests.Find<Popup>().GetComponentsInChildren<UILabel>(), l => l.name == "messageLabelSmall").text);
			MapBuilderTests.PressOK();

			screen.Over13ConfirmationClicked();
			Assert.StartsWith("ACCOUNT CREATION FAILED: Invalid Email Format!", Confirm(screen.ConfirmCreateAccountClicked));
			Type(screen, "InputFieldsCreateAccount", "Eve", "abc", "abc", "eve@example.com");
			Assert.StartsWith("ACCOUNT CREATION FAILED: Invalid Password Format!", Confirm(screen.ConfirmCreateAccountClicked));
			Assert.Null(AccountManager.Instance.GetAccountByUserName("Eve"));
		}

		[Fact]
		public void EditedPasswordSignsInAndAPasswordResetIsSent()
		{
			SignUp("Gus");
			AccountSignInModuleV7 screen = OpenScreen();
			screen.GotoEditAccountClicked();
			Type(screen, "InputFieldsEditAccount", Password, "secret-2", "secret-2");
			Assert.Equal("SUCCESS!: Account Updated!", Confirm(screen.ConfirmEditAccountSaveClicked));
			SignOut();

			Assert.StartsWith("SIGN IN FAILED", SignIn("Gus", Password));
			Assert.Equal("SUCCESS!: User Logged In!", SignIn("Gus", "secret-2"));

			screen = OpenScreen();
			screen.ConfirmSignOutClicked();
			screen.GotoForgotPasswordClicked();
			Type(screen, "InputFieldsForgotPassword", "nobody@example.com");
			Assert.Equal("FAILED TO RESET PASSWORD: Invalid Email Address", Confirm(screen.ConfirmForgotPasswordRequestClicked));
			Type(screen, "InputFieldsForgotPassword", "gus@example.com");
			Assert.Equal("SUCCESS!: Password Reset Request Sent", Confirm(screen.ConfirmForgotPasswordRequestClicked));
		}

		[Fact]
		public void AClaimedShippedGolemIsStillOwnedWhenTheAccountIsReadBack()
		{
			TestSetup.Boot();
			GolemArcana.GolemMetaData golem = null;
			ContentManager.LoadMetaData(data => golem = data.GolemsByDevelopmentState(GolemArcana.DevelopmentState.DevelopmentState_Released)[0]);
			Assert.True(TestSetup.RunFramesUntil(() => golem != null), "no content");
			Account player = SignUp("Hal");

			Assert.True(player.ClaimGolem(golem.FigureNumber));

			Assert.True(Account.LoadFromDisk("Hal").HasClaimedGolem(golem.FigureNumber));
			AccountManager.Instance.SignOut(player);
		}
	}
}
