/*
 * A Label that raises Clicked on taps and hides itself for 200 ms on each tap, restoring its
 * opacity on the captured UI context.
 */
using System;
using Xamarin.Forms;
using System.Threading.Tasks;

namespace CalteRo
{
	public class TextButton:Label
	{
		TapGestureRecognizer tap = new TapGestureRecognizer ();

		public new event EventHandler Clicked {
			add { tap.Tapped += value; }
			remove { tap.Tapped -= value; }
		}

		public TextButton ()
		{
			GestureRecognizers.Add (tap);
			Clicked += async (sender, e) => {
				Opacity = 0;
				await Task.Delay (200).ContinueWith ((t) => {
					Opacity = 1;
				}, TaskScheduler.FromCurrentSynchronizationContext ());
			};

		}
	}
}
