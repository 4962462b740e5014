/*
 * A modal page that stacks the close header above the purchase view on a gray background.
 */
using Xamarin.Forms;

namespace CalteRo
{
	public class InAppPage:ContentPage
	{
		public InAppPage ()
		{
			
			BackgroundColor = Constants.BattaGray;
			Content = new StackLayout () {
				Children = { 
					new BattaHeaderClose (),
					new InAppView ()
				},
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Spacing = 3
			};
		}

		protected override void OnDisappearing ()
		{
			base.OnDisappearing ();
			// Leaving the page, by any route, clears the shared Controller.isDownloading flag.
			Controller.isDownloading = false;
		}

	}
}
