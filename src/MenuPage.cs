/*
 * Builds the menu of tappable rows, each of which opens a sub-page modally. Also defines
 * BattaHeaderClose, the close header placed on top of this page and InAppPage. LaunchingSubPage
 * records that the menu is disappearing because a sub-page was pushed over it. Any other
 * disappearance refreshes GamePage.
 */
using System;
using Xamarin.Forms;
using XQuickIcon;

namespace CalteRo
{
	public class MenuPage:ContentPage
	{
		bool LaunchingSubPage;

		public MenuPage ()
		{
			BackgroundColor = Constants.BattaGray;
			var stack = new StackLayout () {
				Spacing = 0
			};
			stack.Children.Add (new BattaPageTitle ("Menü"));


			// The third argument is the FontAwesome glyph code for the row icon.
			var inAppItem = new BattaMenuItem ("InApp", LaunchInApp, 0xf07a);
			stack.Children.Add (inAppItem);


			var scoreItem = new BattaMenuItem ("Meng Punkten", ScorePageLaunch, 0xf006);
			stack.Children.Add (scoreItem);

			var synoTiaItem = new BattaMenuItem ("SynoTia", SynoTiaPageLaunch, 0xf1f9);
			stack.Children.Add (synoTiaItem);




			var settingsItem = new BattaMenuItem ("Astellungen", SettingsPageLaunch, 0xf013);
			stack.Children.Add (settingsItem);
			var loginItem = new BattaMenuItem ("Login", LoginPageLaunch, 0xf007);
			stack.Children.Add (loginItem);

			var scr = new ScrollView () {
				BackgroundColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = stack
			};
			Content = new StackLayout () {
				Children = { 
					new BattaHeaderClose (),
					scr


				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 3
			};
		}

		void Cheat ()
		{
			Controller.Cheat ();
		}

		void ErrorReport ()
		{
			Controller.ShowLastException ();
		}

		void CheatTen ()
		{
			Controller.CheatTen ();
		}

		void CheatEnd ()
		{
			Controller.CheatEnd ();
		}

		void CheatFamily ()
		{
			Controller.CheatFamily ();
		}

		void CheatPuzzle ()
		{
			Controller.CheatPuzzle ();
		}

		void LaunchInApp ()
		{
			// The flag is set before pushing, so the OnDisappearing raised as the sub-page covers
			// the menu skips the GamePage refresh.
			LaunchingSubPage = true;
			Navigation.PushModalAsync (new InAppPage ());
		}

		void ScorePageLaunch ()
		{
			LaunchingSubPage = true;
			Navigation.PushModalAsync (new ScorePage ());
		}

		void SettingsPageLaunch ()
		{
			LaunchingSubPage = true;
			Navigation.PushModalAsync (new SettingsPage ());
		}

		void LoginPageLaunch ()
		{
			LaunchingSubPage = true;
			Navigation.PushModalAsync (new LoginPage ());
		}
		void SynoTiaPageLaunch ()
		{
			LaunchingSubPage = true;
			Navigation.PushModalAsync (new SynoTiaPage ());
		}
		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// Only a real close refreshes GamePage. A sub-page launch uses up the flag here, so
			// closing the menu after returning refreshes normally.
			if (!LaunchingSubPage) {
				GamePage.Refresh (true);
			} else
				LaunchingSubPage = false;
		}

		}

	/// <summary>
	/// A header holding a single close control in a four-column grid: 5-unit margins on both sides,
	/// an auto-sized column for the button, and a star column taking the remaining width.
	/// </summary>
	public class BattaHeaderClose:BattaHeader
	{
		double baseSize;
		Action closeAction;

		public BattaHeaderClose ()
		{
			// The button is 36 on phones and 48 otherwise, with its icon at 90% of that size.
			baseSize = Device.Idiom == TargetIdiom.Phone ? 36 : 48;
			var grid = new Grid () {

				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Start
			};

			Content = grid;
			grid.RowDefinitions.Add (new RowDefinition () {
				Height = GridLength.Auto
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = 5
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = GridLength.Auto
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = GridLength.Star
			});
			grid.ColumnDefinitions.Add (new ColumnDefinition () {
				Width = 5
			});
			var closebutton = new BattaRoundButton (new XQuickIcon.XQIcon ((int)(baseSize * 0.9), "FontAwesome", 0xf00d, Constants.DarkColor), baseSize, Constants.LightColor, Constants.LightColor, Constants.BattaGray);
			var holderClose = new BattaOptionalLabel (closebutton, "Ausgang");
			// Tapping pops whatever modal page is hosting this header.
			holderClose.Clicked += (sender, e) => {
				Navigation.PopModalAsync ();
			};
			grid.Children.Add (holderClose, 1, 0);


		}

	}
}
