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


			var launcher = new BattaMenuItem ("InApp", LaunchInApp, 0xf07a);
			stack.Children.Add (launcher);


			var launcher2 = new BattaMenuItem ("Meng Punkten", ScorePageLaunch, 0xf006);
			stack.Children.Add (launcher2);

			var launcher3 = new BattaMenuItem ("SynoTia", SynoTiaPageLaunch, 0xf1f9);
			stack.Children.Add (launcher3);




			var launcher5 = new BattaMenuItem ("Astellungen", SettingsPageLaunch, 0xf013);
			stack.Children.Add (launcher5);
			var launcher6 = new BattaMenuItem ("Login", LoginPageLaunch, 0xf007);
			stack.Children.Add (launcher6);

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
			if (!LaunchingSubPage) {
				GamePage.Refresh (true);
			} else
				LaunchingSubPage = false;
		}

		}

	public class BattaHeaderClose:BattaHeader
	{
		double baseSize;
		Action closeAction;

		public BattaHeaderClose ()
		{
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
			var oblab = new BattaOptionalLabel (closebutton, "Ausgang");
			oblab.Clicked += (sender, e) => {
				Navigation.PopModalAsync ();
			};
			grid.Children.Add (oblab, 1, 0);


		}

	}
}
