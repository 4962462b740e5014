/*
 * Builds a modal login form in code; a valid e-mail and password are sent to
 * Controller.ActivateNewCode, whose result is an id or null on failure. A non-null id goes to
 * LaunchDownload, which starts Controller.LaunchDownload and pushes a LoadingPage that can close
 * itself through CloseDisplay. The Create new account link swaps this page's content for a
 * registration form that creates the account and then follows the same activation and download
 * path. Both Cancel buttons pop the whole modal page.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalteRo
{
	public partial class LoginPage : ContentPage
	{
		public LoginPage ()
		{
			BackgroundColor = Constants.DarkColor;

			Entry mailEntry = new Entry { Keyboard = Keyboard.Email };
			Entry codeEntry = new Entry { Keyboard = Keyboard.Email, IsPassword = true };
			Button codeButton = new Button { Text = "Go" };
			Label mailLabel = new Label { Text = "E-mail", TextColor = Color.White };
			Label codeLabel = new Label { Text = "Password", TextColor = Color.White };

			// Both delegates are created on the first attempt and reused on later ones, since they
			// capture the same controls.
			Action success = null;
			Action fail = null;

			void UpdateFail()
			{
				DisplayAlert("Error", "The password you entered is not valid, or you are not connected to the Internet. Please try again.", "OK");
				codeEntry.Text = "";
			}

			codeButton.Clicked += async (sender, e) =>
			{
				if (!string.IsNullOrWhiteSpace(mailEntry.Text) && mailEntry.Text.Contains("@") && mailEntry.Text.Contains(".")
					&& !string.IsNullOrWhiteSpace(codeEntry.Text))
				{
					// Fields are hidden by opacity, so they keep their place in the layout, and
					// the button is disabled so no second request starts while awaiting.
					codeEntry.Opacity = 0;
					mailEntry.Opacity = 0;
					mailLabel.Opacity = 0;
					codeButton.IsEnabled = false;
					codeLabel.Text = "Please wait...";

					var newobjid = await Controller.ActivateNewCode(mailEntry.Text, codeEntry.Text);

					if (success == null) success = () => {
						codeEntry.Opacity = 1;
						mailEntry.Opacity = 1;
						mailLabel.Opacity = 1;
						codeButton.IsEnabled = true;
						codeLabel.Text = "Password";
					};
					// Controls are restored whether or not activation succeeded; the restore is
					// queued on the main thread.
					Device.BeginInvokeOnMainThread(success);

					// A null id covers both a wrong password and a lost connection, so one message
					// names both.
					if (newobjid == null)
					{
						if (fail == null) fail = UpdateFail;
						Device.BeginInvokeOnMainThread(fail);
					}
					else
					{
						LaunchDownload(newobjid);
					}
				}
				else
				{
					DisplayAlert("Error", "Please fill-in with a valid e-mail and password.", "OK");
				}
			};

			StackLayout loginStack = new StackLayout { WidthRequest = 200, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Children = { mailLabel, mailEntry, codeLabel, codeEntry, codeButton } };
			StackLayout stack = new StackLayout { Children = { new ContentView { VerticalOptions = LayoutOptions.FillAndExpand }, loginStack, new ContentView { VerticalOptions = LayoutOptions.FillAndExpand } } };

			Button exitButton = new Button { Text = "Cancel" };

			exitButton.Clicked += (sender, e) =>
			{
				this.Navigation.PopModalAsync();
			};

			loginStack.Children.Add(exitButton);

			TextButton createAccountButton = new TextButton { Text = "Create new account", TextColor = Color.White, HorizontalOptions = LayoutOptions.Center };

			createAccountButton.Clicked += (sender, e) =>
			{
				CreateAccountSetup();
			};

			stack.Children.Add(createAccountButton);

			Content = stack;
		}

		void LaunchDownload(String effectiveId)
		{
			Controller.LaunchDownload(effectiveId);
			// CloseDisplay is handed to the loading page; calling it pops the top modal page.
			Navigation.PushModalAsync(new LoadingPage(true, CloseDisplay));
		}

		void CloseDisplay()
		{
			Navigation.PopModalAsync();
		}

		/// <summary>
		/// Replaces this page's Content rather than navigating, so the login form is gone and
		/// Cancel closes the whole page.
		/// </summary>
		void CreateAccountSetup()
		{
			BackgroundColor = Constants.DarkColor;

			Entry mailEntry = new Entry { Keyboard = Keyboard.Email };
			Entry codeEntry = new Entry { IsPassword = true };
			Entry code2Entry = new Entry { IsPassword = true };
			Button codeButton = new Button { Text = "Create account" };
			Button exitButton = new Button { Text = "Cancel" };
			Label mailLabel = new Label { Text = "E-mail", TextColor = Color.White };
			Label codeLabel = new Label { Text = "Password", TextColor = Color.White };
			Label code2Label = new Label { Text = "Confirm Password", TextColor = Color.White };

			Action success = null;
			codeButton.Clicked += async (sender, e) =>
			{
				if (!string.IsNullOrWhiteSpace(mailEntry.Text) && mailEntry.Text.Contains("@") && mailEntry.Text.Contains(".")
					&& !string.IsNullOrWhiteSpace(codeEntry.Text))
				{
					// A blank confirmation is caught here because it differs from the non-blank
					// password; length is checked next, so a matching "abc12" is still rejected at
					// 5 characters.
					if (codeEntry.Text != code2Entry.Text)
					{
						DisplayAlert("Error", "Passwords do not match", "OK");
						return;
					}

					if (codeEntry.Text.Length < 6)
					{
						DisplayAlert("Error", "Password should be at least 6 characters long.", "OK");
						return;
					}	

					codeEntry.Opacity = 0;
					mailEntry.Opacity = 0;
					mailLabel.Opacity = 0;
					code2Entry.Opacity = 0;
					code2Label.Opacity = 0;
					codeButton.IsEnabled = false;
					exitButton.IsEnabled = false;
					codeLabel.Text = "Please wait...";

					// The account creation result is not waited on or checked; activation is tried
					// right away with the same credentials, and its null result is the only
					// failure reported.
					Controller.CreateAccount(mailEntry.Text, codeEntry.Text);
					var newobjid = await Controller.ActivateNewCode(mailEntry.Text, codeEntry.Text);

					if (success == null) success = () => {
						codeEntry.Opacity = 1;
						mailEntry.Opacity = 1;
						mailLabel.Opacity = 1;
						code2Entry.Opacity = 1;
						code2Label.Opacity = 1;
						codeButton.IsEnabled = true;
						exitButton.IsEnabled = true;
						codeLabel.Text = "Password";
					};
					Device.BeginInvokeOnMainThread(success);

					// Unlike the login form, a null id here is reported only as a connection
					// problem.
					if (newobjid == null)
						{ Device.BeginInvokeOnMainThread(() => {DisplayAlert("Error", "You are not connected to the Internet. Please try again.", "OK");}); }
					else
					{
						LaunchDownload(newobjid);
					}
				}
				else
				{
					DisplayAlert("Error", "Please fill-in with a valid e-mail and password.", "OK");
				}
			};

			StackLayout newAccountStack = new StackLayout { WidthRequest = 200, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Children = { mailLabel, mailEntry, codeLabel, codeEntry, code2Label, code2Entry, codeButton, exitButton } };

			exitButton.Clicked += (sender, e) =>
			{
				this.Navigation.PopModalAsync();
			};

			Content = new ContentView { Content = newAccountStack };
		}
	}
}
