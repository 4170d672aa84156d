using System;
using Xunit;

namespace Game.Tests
{
	// Accounts: the game's AccountManager runs its sign-up and log-in jobs against the backend
	// and keeps the accounts that succeed.
	public class AccountTests
	{
		internal const string Password = "secret-1";

		// Starts one of the manager's jobs and runs frames until the manager has taken its result.
		internal static void RunJob(Func<BackendJob> start)
		{
			Assert.NotNull(start());
			Assert.True(TestSetup.RunFramesUntil(() => AccountManager.Instance.IsCurrentJobFinished()), "job did not finish");
		}

		internal static Account SignUp(string name)
		{
			AccountManager manager = AccountManager.Instance;
			RunJob(() => manager.RegisterAccount(name, name + "@example.com", Password, "12345"));
			Assert.True(manager.JobSuccess(), manager.JobStatus());
			return manager.GetAccountByUserName(name);
		}

		// The signed-in player: the primary account, the one that holds a session.
		internal static Account Player()
		{
			return AccountManager.PrimaryAccount ?? SignUp("Fay");
		}

		[Fact]
		public void SignUpThenLogInWithThePassword()
		{
			AccountManager manager = AccountManager.Instance;
			Account created = SignUp("Ada");
			manager.SignOut(created);
			Assert.Null(manager.GetAccountByUserName("Ada"));

			RunJob(() => manager.SignIn("Ada", Password));

			Assert.True(manager.JobSuccess(), manager.JobStatus());
			Account signedIn = manager.GetAccountByUserName("Ada");
			Assert.Equal(created.ID, signedIn.ID);
			Assert.Equal("ada@example.com", signedIn.Email);
		}

		[Fact]
		public void LogInIsRefusedForAWrongPasswordOrAUserAlreadyIn()
		{
			AccountManager manager = AccountManager.Instance;
			Account created = SignUp("Bea");

			RunJob(() => manager.SignIn("bea", Password));
			Assert.False(manager.JobSuccess());
			Assert.Equal("User Already Logged In", manager.JobStatus());

			manager.SignOut(created);
			RunJob(() => manager.SignIn("Bea", "wrong-password"));
			Assert.False(manager.JobSuccess());
			Assert.Equal(AccountLogInJob.INVALID_LOGIN_INFORMATION_MESSAGE, manager.JobStatus());
			Assert.Null(manager.GetAccountByUserName("Bea"));
		}

		[Fact]
		public void SignUpIsRefusedForATakenNameOrEmail()
		{
			AccountManager manager = AccountManager.Instance;
			SignUp("Cid");

			RunJob(() => manager.RegisterAccount("CID", "other@example.com", Password, "12345"));
			Assert.False(manager.JobSuccess());
			Assert.Equal("Username Taken!", manager.JobStatus());

			RunJob(() => manager.RegisterAccount("Dee", "cid@example.com", Password, "12345"));
			Assert.False(manager.JobSuccess());
			Assert.Contains("already registered", manager.JobStatus());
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
			AccountManager manager = AccountManager.Instance;

			RunJob(() => manager.RegisterAccount("Eve", "not-an-email", Password, "12345"));
			Assert.StartsWith("Invalid Email Format!", manager.JobStatus());
			RunJob(() => manager.RegisterAccount("Eve", "eve@example.com", "abc", "12345"));
			Assert.StartsWith("Invalid Password Format!", manager.JobStatus());
			Assert.False(manager.JobSuccess());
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
