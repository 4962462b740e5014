/*
 * Builds a bordered, square-cornered, shadowless tappable row showing an optional icon, gray text
 * and a trailing ">" marker. Each tap makes the row invisible for 200 ms and then runs the
 * optional action.
 */
using Xamarin.Forms;
using System;
using XShape;
using System.Threading.Tasks;
using XQuickIcon;

namespace CalteRo
{
	public class BattaMenuItem:XShapeView
	{
		TapGestureRecognizer tap = new TapGestureRecognizer ();

		/// <summary>
		/// Clicked passes straight through to the tap recognizer's Tapped event and hides any
		/// inherited Clicked, so handlers fire on taps anywhere on the view.
		/// </summary>
		public new event EventHandler Clicked {
			add { tap.Tapped += value; }
			remove { tap.Tapped -= value; }
		}

		public BattaMenuItem (string text, Action a = null, int? iconCode = null)
		{
			BorderThickness = 1;
			Padding = 24;
			OutlineColor = Constants.BattaGray;
			Rounded = 0;
			HasShadow = false;
			GestureRecognizers.Add (tap);
			Clicked += async (sender, e) => {
				Opacity = 0;
				// The continuation runs on the captured UI synchronization context, so Opacity is
				// restored on the same thread that cleared it.
				await Task.Delay (200).ContinueWith ((t) => {
					Opacity = 1;
				}, TaskScheduler.FromCurrentSynchronizationContext ());
			};
			// The flash handler is subscribed first, so on each tap it starts before the action
			// runs.
			if (a != null) {
				Clicked += (sender, e) => {
					a ();
				};
			}
			var stack = new StackLayout () {
				Orientation = StackOrientation.Horizontal,
				HorizontalOptions = LayoutOptions.FillAndExpand
			};
			// A null iconCode leaves the icon out; otherwise the value is a FontAwesome glyph code
			// drawn at size 32.
			if (iconCode != null)
				stack.Children.Add (new XQuickIcon.XQIcon (32, "FontAwesome", (int)iconCode, Constants.DarkColor) { VerticalOptions = LayoutOptions.Center });
			stack.Children.Add (new CoolLabel () { Text = text, HorizontalOptions = LayoutOptions.FillAndExpand, 
				TextColor = Color.Gray,
				VerticalOptions=LayoutOptions.Center
			});
			stack.Children.Add (new Label () { 
				Text = ">", 
				TextColor = Color.Gray, 
				VerticalOptions = LayoutOptions.Center,
				HorizontalOptions=LayoutOptions.Fill,
				HorizontalTextAlignment = TextAlignment.End});
			Content = stack;
		}

	}
}
