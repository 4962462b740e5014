/*
 * Shows a page name as centered gray text at four times the normal size, with padding of 30.
 */
using Xamarin.Forms;

namespace CalteRo
{
	public class BattaPageTitle:ContentView
	{

		public BattaPageTitle (string page)
		{
			Padding = 30;
			Content = new CoolLabel () {
				Text = page,
				FontSize = Constants.NormalTextSize * 4,
				HorizontalTextAlignment = TextAlignment.Center,
				TextColor = Color.Gray
			};
		}
	}

}
