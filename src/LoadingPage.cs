/*
 * Shows the eyes progress indicator and polls the controller's loading progress every 100 ms until
 * it reaches 1. It then either closes itself as a modal and runs the optional callback, or
 * replaces the main page with a new GamePage.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
namespace CalteRo
{
	public class LoadingPage : ContentPage
	{
		BattaProgress mainProgress;

		public LoadingPage (bool isModal, Action refreshWhenDone = null)
		{
			mainProgress = new BattaProgressEyes (0, Constants.LightColor, Constants.LightColor, Constants.BattaGray);

			Content = new ContentView {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Content = new ContentView {
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					Content = new ContentView
					{ Content = mainProgress, WidthRequest = 230, HeightRequest = 230}
				}
			};

			// Starts polling after 500 ms and moves it onto the main thread, because the delay's
			// continuation runs elsewhere.
			Task.Delay (500).ContinueWith(async t=>{
				Device.BeginInvokeOnMainThread (()=>UpdateLoop(isModal,refreshWhenDone));
			});
		}

		async void UpdateLoop(bool isModal,Action refreshWhenDone){
			double current = 0;
			// Each pass shows the value read on the previous pass, so the first frame shows 0 and
			// the loop exits right after reading a value of 1 or more.
			do{
				await Task.Delay (100);
				mainProgress.SetProgress (current);
				current = Controller.GetLoadingProgress ();
				Console.WriteLine ("Progress : "+current);
			} while(current < 1);

			Device.BeginInvokeOnMainThread (()=>{
				// A modal page pops itself before the callback runs; a non-modal page swaps the
				// whole main page instead.
				if (isModal) {
					Navigation.PopModalAsync ();
					if (refreshWhenDone != null)
						refreshWhenDone ();
				}
				else
					App.SetMainPage (new GamePage ());
			});
		}
	}
}
