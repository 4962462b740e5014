/*
 * Base for the headers: a dark background, with top padding of 40 on Android and 15 on other
 * platforms.
 */
using Xamarin.Forms;

namespace CalteRo {
	public class BattaHeader : ContentView {
    public BattaHeader() {
      BackgroundColor = Constants.DarkColor;
      Padding = new Thickness(0, ((Device.OS == TargetPlatform.Android) ? 40 : 15), 0, 5);
    }
  }
}
