/*
 * Drives the account screens through the simulated phone. Each test starts a fresh app on a wiped
 * documents folder, taps controls by their visible text, types into numbered entry fields, and
 * checks the alerts, the saved user.json and the captured console output. Phone.Server is static
 * state shared by every test, so the offline test must put a working server back and point
 * Constants.WebServer at its new URL before it ends.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CalteRo.Tests
{
	public class AccountTests
	{
		/// <summary>
		/// The same alert is expected for a wrong password and for an unreachable server.
		/// </summary>
		const string NotValid = "The password you entered is not valid";

		/// <summary>
		/// Waits until the alert text shows, then dismisses the alert with its OK button.
		/// </summary>
		static void Alert(string text)
		{
			Phone.WaitFor(text);
			Phone.Tap("OK");
		}

		[Fact]
		public void LoginChecksTheEmailAndPasswordAndDownloadsWithTheAccountMadeOnThisPhone()
		{
			Phone.Start();
			// Runs on the main thread; Wait blocks until the account exists, so the login below
			// can find it.
			Phone.OnMain(() => Controller.CreateAccount("anna@example.lu", "Kaffi1").Wait());
			Phone.Tap("Menü");
			Phone.Tap("Login");
			Phone.Tap("Go");
			Alert("Please fill-in with a valid e-mail and password.");
			Phone.Type(1, "anna-example");
			Phone.Type(2, "Kaffi1");
			// The typed password must not appear in the screen text, so the field masks its input.
			Assert.DoesNotContain("Kaffi1", Phone.Screen);
			Phone.Tap("Go");
			Alert("Please fill-in with a valid e-mail and password.");
			Phone.Type(1, "anna@example.lu");
			Phone.Type(2, "Kaffi2");
			Phone.Tap("Go");
			Alert(NotValid);
			// "Kaffi2" was refused above but "kaffi1" is accepted, so the password is compared
			// without regard to case.
			Phone.Type(2, "kaffi1");
			Phone.Tap("Go");
			Phone.WaitFor("image progress.png");
			Phone.WaitFor("Meng Punkten");
			// A successful login starts the download of the base package.
			Assert.Contains("LaunchDownload lu.synotia.batta.garvirenpro.base", Phone.Output);
			Assert.Contains("Downloading done.", Phone.Output);
			Assert.DoesNotContain("Problem with download", Phone.Output);
		}

		[Fact]
		public void NewAccountChecksThePasswordStoresTheAccountAndDownloadsTheBase()
		{
			Phone.Start();
			Phone.Tap("Menü");
			Phone.Tap("Login");
			Phone.Tap("Create new account");
			Phone.Type(1, "ben@example.lu");
			Phone.Type(2, "Gromper");
			// The confirmation differs from the password by one letter.
			Phone.Type(3, "Grompr");
			Phone.Tap("Create account");
			Alert("Passwords do not match");
			// "Bir" has 3 characters, which is below the 6-character minimum in the expected
			// alert.
			Phone.Type(2, "Bir");
			Phone.Type(3, "Bir");
			Phone.Tap("Create account");
			Alert("Password should be at least 6 characters long.");
			Phone.Type(2, "Gromper");
			Phone.Type(3, "Gromper");
			Phone.Tap("Create account");
			Phone.WaitFor("image progress.png");
			Phone.WaitFor("Meng Punkten");
			// The new account's email and password are stored in the saved user file.
			Assert.Equal("ben@example.lu", (string)Phone.User["StoredEmail"]);
			Assert.Equal("Gromper", (string)Phone.User["StoredPassword"]);
			Assert.Contains("LaunchDownload lu.synotia.batta.garvirenpro.base", Phone.Output);
			Assert.DoesNotContain("Problem with download", Phone.Output);
		}

		[Fact]
		public void WithoutTheServerLoginSaysItIsNotValidOrNotConnected()
		{
			Phone.Start();
			// Stopping the listener makes requests fail, and the app reports this with the
			// wrong-password alert.
			Phone.Server.Dispose();
			try {
				Phone.Tap("Menü");
				Phone.Tap("Login");
				Phone.Type(1, "anna@example.lu");
				Phone.Type(2, "Kaffi1");
				Phone.Tap("Go");
				Alert(NotValid);
				// The login button shows again, so the login page stays open.
				Phone.WaitFor("[Go]");
			} finally {
				// A new server gets a new free port, so WebServer must be updated or later tests
				// would call the stopped port.
				Phone.Server = new ContentServer.StaticServer();
				Constants.WebServer = Phone.Server.Url;
			}
		}

		[Fact]
		public void ACodeIsCheckedAgainstTheEmailAndAWrongPasswordIsRefused()
		{
			Phone.Start();
			Phone.OnMain(() => Controller.CreateAccount("anna@example.lu", "Kaffi1").Wait());
			Assert.Null(Controller.ActivateNewCode("anna@example.lu", "SCHOUL2016").Result);
			Assert.Null(Controller.ActivateNewCode("other@example.lu", "Kaffi1").Result);
			Assert.Equal("lu.synotia.batta.garvirenpro.base", Controller.ActivateNewCode(" Anna@Example.lu ", "KAFFI1").Result);
		}
	}
}
