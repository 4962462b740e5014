/*
 * Turns a progress ring into a tappable button whose Clicked event is forwarded straight to a tap
 * recognizer.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace CalteRo
{
	public class BattaProgressButton:BattaProgress
	{
		public event EventHandler Clicked {
			add {tap.Tapped+=value;}
			remove {tap.Tapped-=value;}
		}
		TapGestureRecognizer tap = new TapGestureRecognizer();

		public BattaProgressButton (View inInsideView, double inSize, double inStartProgress, Color inActiveColor, Color inBorderColor, Color inInactiveColor) : base(inInsideView, inSize, inStartProgress, inActiveColor, inBorderColor, inInactiveColor)
		{
			GestureRecognizers.Add (tap);
			// Each tap hides the control and restores it 200 ms later. Using the captured
			// synchronization context sets Opacity back on the UI thread.
			Clicked += async (object sender, EventArgs e) => {
				Opacity = 0;
				await Task.Delay(200).ContinueWith(t=>Opacity = 1,TaskScheduler.FromCurrentSynchronizationContext());
			};
		}
	}
}
