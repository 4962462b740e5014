/*
 * Holds an info page with links to a web site, a platform store and a credits page, along with the
 * language switch that SettingsPage uses. BattaLanguageSwitch creates one BattaLangButton per
 * language, and all of them share a single list that each button adds itself to. Every tap
 * activates the tapped language in Controller. A tap on an inactive button also repaints every
 * button in the list, so that only the tapped one shows the dark color. SekiPage shows fixed text
 * in the same header and white scroll layout as the other pages.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalteRo
{
	// **********************************************
	public class SynoTiaPage : ContentPage 
	{
		// **********************************************
		public SynoTiaPage() {	
			BackgroundColor = Constants.BattaGray;

			StackLayout mainStack = new StackLayout { Spacing = 0 };
			mainStack.Children.Add(new BattaPageTitle("SynoTia"));
			mainStack.Children.Add(new BattaMenuItem("Méi informatiounen op SynoTia", LaunchWeb));
			mainStack.Children.Add(new BattaMenuItem("Aaner app vun SynoTia", LaunchStore));
			mainStack.Children.Add(new BattaMenuItem("Séki?", LaunchSeki));

			ScrollView sv = new ScrollView { 
				BackgroundColor= Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			sv.Content = mainStack;

			StackLayout container = new StackLayout();
			container.Children.Add(new BattaHeaderClose());
			container.Children.Add(sv);
			container.HorizontalOptions = LayoutOptions.FillAndExpand;
			container.VerticalOptions = LayoutOptions.FillAndExpand;
			container.Spacing = 3;
			Content = container;
		}

		// **********************************************
		void LaunchWeb() {
			Device.OpenUri(new Uri("http://www.synotia.example"));
		}

		// **********************************************
		void LaunchStore() {
			// Picks the store by running platform: iOS opens an App Store link, and every other
			// platform opens a Play Store web page.
			if (Device.OS == TargetPlatform.iOS)
				Device.OpenUri(new Uri("itms://itunes.apple.com/lu/developer/synotia-sarl/id000000000#"));
			else
				Device.OpenUri (new Uri ("https://play.google.com/store/apps/developer?id=SynoTia+SàRL"));
		}

		// **********************************************
		void LaunchSeki() {
			// The credits page opens as a modal page.
			Navigation.PushModalAsync(new SekiPage());
		}
	}

	// **********************************************
	public class BattaLangButton : ContentView
	{
		/// <summary>
		/// Tracks whether this button's language is active; the tap handler reads it to skip
		/// repainting when the active button is tapped again.
		/// </summary>
		private bool isActive;

		// **********************************************
		public BattaLangButton(string lang, List<BattaLangButton> others)
		{
			Padding = 5;

			// Adding itself to the shared list lets a sibling's tap reach this button. All buttons
			// of one switch must receive the same list instance.
			others.Add(this);
			isActive = Controller.IsLanguageActive(lang);

			BackgroundColor = isActive ? Constants.DarkColor : Constants.BattaGray;
		
			Content = new CoolLabel {
				Text = lang,
				HorizontalOptions = LayoutOptions.End,
				TextColor = Color.White,
				VerticalOptions = LayoutOptions.Center
			};

			var g = new TapGestureRecognizer();
			GestureRecognizers.Add(g);
			g.Tapped += (sender, e) => {
				Controller.ActivateLanguage(lang);
				// For example, with A active and B inactive, tapping B makes B dark and A gray.
				// Tapping A only repeats the Controller call.
				if (!isActive)
					others.ForEach((t) => t.SetActive(t == this));
			};
		}

		// **********************************************
		private void SetActive(bool status) {
			isActive = status;
			// The color change is posted to the main thread, while isActive changes at once on the
			// calling thread.
			Device.BeginInvokeOnMainThread(
				() => BackgroundColor = isActive ? Constants.DarkColor : Constants.BattaGray
			);
		}
	}

	// **********************************************
	public class BattaLanguageSwitch : XShape.XShapeView {
		public BattaLanguageSwitch(string text, List<string> langs) {
			BorderThickness = 1;
			Padding = 24;

			OutlineColor = Constants.BattaGray;
			Rounded = 0;
			HasShadow = false;

			StackLayout container = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions=LayoutOptions.FillAndExpand, Spacing=10 };
			// One list per switch keeps the active state exclusive among that switch's buttons
			// only.
			List<BattaLangButton> others = new List<BattaLangButton>();

			container.Children.Add(new CoolLabel {
				Text = text,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				TextColor = Color.Gray,
				VerticalOptions = LayoutOptions.Center
			});

			foreach(var lang in langs)
				container.Children.Add(new BattaLangButton(lang, others));

			Content = container;
		}
	}

	// **********************************************
	public class SekiPage : ContentPage 
	{
		// **********************************************
		public SekiPage() {	
			BackgroundColor = Constants.BattaGray;

			StackLayout mainStack = new StackLayout { Spacing = 0, Padding = new Thickness(10,0) };
			mainStack.Children.Add(new BattaPageTitle("Séki ?"));
			mainStack.Children.Add(new CoolLabel{Text = txt});

			ScrollView sv = new ScrollView { 
				BackgroundColor= Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};
			sv.Content = mainStack;

			StackLayout container = new StackLayout();
			container.Children.Add(new BattaHeaderClose());
			container.Children.Add(sv);
			container.HorizontalOptions = LayoutOptions.FillAndExpand;
			container.VerticalOptions = LayoutOptions.FillAndExpand;
			container.Spacing = 3;
			Content = container;
		}

		// **********************************************
		string txt = "Konzept, Dréibuch a Graphik\n" +
			"SynoTia SàRL\n" +
			"GarviRen@SynoTia.example\n" +
			"\n" +
			"Programmatioun\n" +
			"Norritra-Group\n" +
			"info@norritra-group.example\n" +
			"\n" +
			"Pilotprojet\n" +
			"Marc Weber\n" +
			"\n" +
			"Nogekuckt  a Korrektur\n" +
			"Paul Schmit\n" +
			"\n" +
			"Revisioun a Stëmm\n" +
			"Anne Kayser";
	}
}
