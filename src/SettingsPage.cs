/*
 * Settings page with a title, a language switch and a score reset item, placed in a white scroll
 * area below a close header. Reset closes the page by popping it from the modal stack.
 */
using Xamarin.Forms;

namespace CalteRo
{
	// **********************************************
	public class SettingsPage : ContentPage {

		public SettingsPage() {	
			BackgroundColor = Constants.BattaGray;

			StackLayout mainStack = new StackLayout { Spacing = 0 };
			mainStack.Children.Add(new BattaPageTitle("Astellungen"));

			var langs = Controller.GetAllLanguages();
			// The language switch appears only when more than one language exists.
			if(langs.Count > 1)
				mainStack.Children.Add(new BattaLanguageSwitch("Hëllef", langs));

			mainStack.Children.Add(new BattaMenuItem("Punkten Zereck Setzen", Reset));

			ScrollView sv = new ScrollView {
				BackgroundColor = Color.White,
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
		void Reset() {
			// Scores are cleared through Controller before the page is popped.
			Controller.ResetScores();
			Navigation.PopModalAsync();
		}
	}
}
