/*
 * Draws circular controls with NGraphics on NControl views. BattaProgress paints a ring whose arc
 * moves toward a target fraction a little on each Draw. It calls Animate on XAnimatedNControlView
 * to request the next frame until the arc reaches the target. Animate schedules a main-thread
 * Invalidate after a delay and sets a pending flag that Draw clears. BattaRoundButton paints the
 * same ring without progress, and BattaOptionalLabel stacks a view over an optional caption and
 * flashes when tapped.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using NGraphics;
using System.Threading.Tasks;
using Point = NGraphics.Point;
using Size = NGraphics.Size;
using Color = Xamarin.Forms.Color;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace CalteRo
{
	/// <summary>
	/// Progress runs from 0 to 1. currentProgress starts at 0, so the first frames animate up to
	/// the start value.
	/// </summary>
	public class BattaProgress: XAnimatedNControlView
	{
		double size;
		protected double padding;

		NGraphics.Color activeColor;
		NGraphics.Color borderColor;
		NGraphics.Color inactiveColor;
		double border = 2;
		double currentProgress;
		double targetProgress;
		DateTime lastStep;

		public BattaProgress(View inInsideView, double inSize, double inStartProgress, Xamarin.Forms.Color inActiveColor, 
			Xamarin.Forms.Color inBorderColor, Xamarin.Forms.Color inInactiveColor){	

			Content = inInsideView;
			activeColor = new NGraphics.Color (inActiveColor.R, inActiveColor.G, inActiveColor.B);
			inactiveColor = new NGraphics.Color (inInactiveColor.R, inInactiveColor.G, inInactiveColor.B);
			borderColor = new NGraphics.Color (inBorderColor.R, inBorderColor.G, inBorderColor.B);
			targetProgress = inStartProgress;
			size = inSize;
			// Padding is the ring's thickness. For example, size 60 gives a 10-unit ring.
			padding = size / 6;
			WidthRequest = size;
			HeightRequest = size;
			lastStep = DateTime.Now;
		}

		public override void Draw(ICanvas canvas, Rect rect)
		{
			base.Draw(canvas, rect);
			// Scale is pixel width over layout width, for example 180 / 60 = 3. The canvas is
			// scaled so that all shapes below are laid out in layout units.
			double scale = rect.Width / Width;

			rect = new Rect (0, 0, rect.Width / scale, rect.Height / scale);

			canvas.SaveState ();
			canvas.Transform (Transform.Scale (scale));

			// The outer disc stays the inactive color until progress reaches 1, and then the whole
			// ring shows the active color.
			canvas.DrawEllipse (new Rect (border, border, size - 2 * border, size - 2 * border), 
				new Pen (borderColor, border),
				currentProgress < 1 ? new SolidBrush (inactiveColor) : new SolidBrush (activeColor));

			canvas.DrawEllipse (new Rect (border + padding, border + padding, size - 2 * (border + padding), size - 2 * (border + padding)), 
				Pens.White.WithWidth (border), 
				Brushes.White);

			// The arc is drawn only strictly between 0 and 1. At 1 the filled outer disc already
			// shows completion.
			if (currentProgress != 0 && currentProgress < 1) {
				PathOp[] pa = new PathOp[2];	

				// p is the radius to the middle of the ring. With size 60, the outer edge is at 28
				// and the inner edge at 18, so p = 25 - 2 = 23.
				double p = (size - padding) / 2 - border;
				// The angle runs clockwise from the top. For progress 0.25, a = π/2, so the end
				// point is (size/2 + p, size/2), right of center.
				double a = (2 * Math.PI) * currentProgress;

				var start = new Point (size / 2, size / 2 - p);
				var end = new Point ((Math.Sin (a) * p) + size / 2, size / 2 - Math.Cos (a) * p);

				// The arc flags depend on the platform. On Android the large-arc flag is inverted
				// and the sweep flag passed to ArcTo is true; elsewhere the sweep flag is false.
				bool largeArc = currentProgress < 0.5;
				if (Device.OS == TargetPlatform.Android) {
					largeArc = !largeArc;
				}

				pa [0] = new MoveTo (start);	
				pa [1] = new ArcTo (new Size (p, p), largeArc, Device.OS == TargetPlatform.Android, end);

				canvas.DrawPath (pa, new Pen (activeColor, padding - 1), null);
			}

			if (currentProgress != targetProgress) {
				DateTime currentTime = DateTime.Now;
				// Progress advances at 1 per 2000 ms, so 100 ms adds 0.05. Math.Min stops it at
				// the target when rising. A target below the current value is reached in one step.
				currentProgress = Math.Min (currentProgress + currentTime.Subtract (lastStep).TotalMilliseconds / 2000, targetProgress);
				Animate (0);
				lastStep = currentTime;
			}

			canvas.RestoreState ();	
		}

		/// <summary>
		/// Resetting lastStep makes the first increment count only the time since this call.
		/// </summary>
		public void SetProgress(double newValue){
			targetProgress = newValue;
			lastStep = DateTime.Now;
			Animate (0);
		}
	}

	public class XAnimatedNControlView: NControl.Abstractions.NControlView{
		protected bool WillRefresh;
		int minDelay;

		/// <summary>
		/// A call returns early while a refresh is pending whose recorded delay is larger than the
		/// new one. Otherwise it records the delay and starts a task that waits delay - 10 ms, so
		/// Animate(100) waits 90 ms and delays of 10 or less invalidate at once.
		/// </summary>
		protected void Animate(int delay)
		{
			if (WillRefresh && minDelay > delay) {
				return;
			}

			WillRefresh = true;
			minDelay = delay;

			Task.Factory.StartNew (async () => {
				delay -= 10;
				if (delay > 0) {
					await Task.Delay(delay);
				}
				// Invalidate is marshalled to the main thread because the task runs off it.
				Device.BeginInvokeOnMainThread(() => Invalidate());
			});
		}

		public override void Draw(ICanvas canvas, Rect rect)
		{
			// The flag is cleared before drawing, so an Animate call made during a subclass's Draw
			// schedules a new frame.
			WillRefresh = false;
			base.Draw(canvas, rect);
		}
	}

	public class BattaRoundButton: NControl.Abstractions.NControlView{
		double size;

		double padding;

		NGraphics.Color activeColor;
		NGraphics.Color borderColor;
		NGraphics.Color inactiveColor;
		double border = 2;

		public BattaRoundButton(View inInsideView, double inSize, 
			Xamarin.Forms.Color inActiveColor, Xamarin.Forms.Color inBorderColor, Xamarin.Forms.Color inInactiveColor){
			
			Content = inInsideView;
			activeColor = inActiveColor.ToNGraphics();
			inactiveColor = inInactiveColor.ToNGraphics();
			borderColor = inBorderColor.ToNGraphics();
			HorizontalOptions = LayoutOptions.Center;
			size = inSize;
			// Padding is twice the border, 4 units, so this ring is thin and does not depend on
			// size.
			padding = border*2;
			WidthRequest = size;
			HeightRequest = size;
		}

		public override void Draw(ICanvas canvas, Rect rect)
		{
			base.Draw(canvas, rect);
			double scale = rect.Width / Width;

			rect = new Rect (0, 0, rect.Width / scale, rect.Height / scale);
			
			canvas.SaveState ();
			canvas.Transform (Transform.Scale (scale));

			canvas.DrawEllipse (new Rect (border, border, size - 2 * border, size - 2 * border), 
				new Pen (borderColor, border),
				new SolidBrush(inactiveColor));

			canvas.DrawEllipse (new Rect (border + padding, border + padding, size - 2 * (border + padding), size - 2 * (border + padding)), 
				Pens.White.WithWidth (border), 
				Brushes.White);
			
			canvas.RestoreState ();	
		}
	}

	public class BattaOptionalLabel: StackLayout{

		/// <summary>
		/// Clicked forwards subscriptions to the tap recognizer's Tapped event.
		/// </summary>
		public event EventHandler Clicked {
			add{ tap.Tapped += value; }
			remove{ tap.Tapped -= value; }
		}

		TapGestureRecognizer tap = new TapGestureRecognizer();

		public BattaOptionalLabel(View inView, string inLabel){
			Spacing = 1;
			Children.Add (inView);
			// The caption is added only on non-tablet idioms.
			if (Device.Idiom != TargetIdiom.Tablet) {
				Label l = new Label () {
					Text = inLabel,
					TextColor = Color.White,
					FontSize = Constants.HeaderLabelSize,
					VerticalTextAlignment = TextAlignment.Center,
					HorizontalTextAlignment = TextAlignment.Center,
					HorizontalOptions = LayoutOptions.Center
				};
				Children.Add (l);
			}

			GestureRecognizers.Add(tap);
			// This built-in handler hides the control for 200 ms. The continuation runs on the
			// tap's synchronization context so that Opacity is restored on the UI thread.
			Clicked+= async (object sender, EventArgs e) => {
				Opacity = 0;
				await Task.Delay(200).ContinueWith(t => {
					Opacity = 1;
				},TaskScheduler.FromCurrentSynchronizationContext());
			};
		}
	}
}
