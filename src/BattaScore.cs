/*
 * Draws a six-digit rolling score counter in a rounded, layered frame and animates it toward a
 * target value. IncrementToScore sets the target and requests a frame. Each Draw renders the
 * digits from the fractional currentScore, then advances currentScore by an eased speed scaled by
 * elapsed time until it reaches the target. Digit glyphs are pre-rendered into a shared cache for
 * one size, and each digit slot is composed on an off-screen canvas twice its on-screen size
 * before being drawn into it.
 */
using System;
using NGraphics;
using System.Collections.Generic;
using Xamarin.Forms;
using XQuickIcon;
using Point = NGraphics.Point;
using Size = NGraphics.Size;
using TextAlignment = NGraphics.TextAlignment;

namespace CalteRo
{
	public class BattaScore : XAnimatedNControlView
	{
		double size;
		double letterHeight;
		double letterWidth;
		double currentScore;
		int targetScore;
		double speed;
		double hpad;
		double vpad;
		Dictionary<int,IImage> digitCache = new Dictionary<int, IImage> ();
		NGraphics.Size digitZoneSize = Size.Zero;
		IImageCanvas digitZone;
		NGraphics.Rect digitZoneRect;
		DateTime lastStep;

		/// <summary>
		/// Sizes come from inSize. For 70, the padding is 10, the digit height is floor(70-20)=50
		/// and the digit width is floor(100/3)=33, so the requested width is 33*6+20=218.
		/// </summary>
		public BattaScore (double inSize)
		{
			size = inSize;
			hpad = inSize / 7;
			vpad = hpad;
			HeightRequest = inSize;
			letterHeight = Math.Floor (inSize - vpad * 2);
			letterWidth = Math.Floor (letterHeight * 2 / 3);
			WidthRequest = letterWidth * 6 + hpad * 2;
			lastStep = DateTime.Now;
		}

		public void IncrementToScore (int value)
		{
			// Large upward jumps are clamped so that only the last 30 units roll. Going from 0 to
			// 100, currentScore starts at 70.
			if (currentScore < value - 30)
				currentScore = value - 30;
			targetScore = value;
			// Resetting lastStep stops the first frame's time delta from spanning the idle time
			// before this call.
			lastStep = DateTime.Now;
			Animate (0);
		}

		private IImage GetCache (int digit,Size digitSize)
		{
			// A missing digit or a size change rebuilds all ten glyphs at the new size, so the
			// cache holds glyphs of a single size.
			if (!digitCache.ContainsKey (digit) || digitCache [digit].Size != digitSize) {
				lock (digitCache) {
					digitCache.Clear ();
					var r = new NGraphics.Rect (0, 0, digitSize.Width, digitSize.Height);
					for (int d = 0; d < 10; d++) {
						Console.WriteLine ("Generating cached digit " + d);
						var canvas = NGraphics.Platforms.Current.CreateImageCanvas (digitSize, 1, true);
						var letter = "" + d;
						var font = new NGraphics.Font ("ArialMT", digitSize.Height);
						var lsize = canvas.MeasureText (letter, font);
						var dx = (digitSize.Width - lsize.Width) / 2;
						// Each glyph sits on a white background with its text origin at 90% of the
						// cell height, centered horizontally by the measured text width.
						var lr = new Rect (new Point (dx, digitSize.Height * 0.9), digitSize);
						canvas.DrawRectangle (r, Size.One, Pens.White, Brushes.White);
						canvas.DrawText (letter, lr, font, TextAlignment.Left, null, new SolidBrush (Constants.DarkColor.ToNGraphics ()));
						digitCache [d] = canvas.GetImage ();
					}
				}
			}
			return digitCache [digit];
		}

		private void DrawDigit (int old, int rep, double progress, ICanvas canvas, NGraphics.Rect rect)
		{
			// On Android a new off-screen canvas is created for every digit. Elsewhere the canvas
			// is reused until the slot size changes. It is twice the slot size, and the glyph
			// cache is requested at that doubled size.
			if ((Device.OS == TargetPlatform.Android)
			   || (digitZone == null) || (digitZone.Size.Width != rect.Size.Width * 2) || (digitZone.Size.Height != rect.Size.Height * 2)) {
				digitZoneSize = new Size (rect.Width * 2, rect.Height * 2);
				digitZone = Platforms.Current.CreateImageCanvas (digitZoneSize);
				digitZoneRect = new NGraphics.Rect (Point.Zero, digitZoneSize);
			}
			// The old digit slides up and out while the new one rises from below. At progress 0.25
			// with a slot height of 50, the old digit is drawn at y -25 and the new one at 75 in
			// the doubled canvas.
			digitZone.DrawImage (GetCache (old, digitZoneSize), new NGraphics.Rect (new Point (0, -progress * 2 * rect.Height), digitZoneSize));
			digitZone.DrawImage (GetCache (rep, digitZoneSize), new NGraphics.Rect (new Point (0, (rect.Height * 2) - progress * 2 * rect.Height), digitZoneSize));
			canvas.DrawImage (digitZone.GetImage (), rect);
			canvas.DrawRectangle (rect, new Size (3), new Pen (Colors.DarkGray, 0.5), null);
		}


		public override void Draw (ICanvas canvas, NGraphics.Rect rect)
		{
			base.Draw (canvas, rect);
			// unit is pixels per unit of Width. The rect is divided by unit and the canvas is
			// scaled back up, so the layout below uses the same units as the constructor.
			var unit = rect.Width / Width;
			rect = new NGraphics.Rect (0, 0, rect.Width / unit, rect.Height / unit);
			canvas.Transform (Transform.Scale (unit));
			var cr = rect.Height / 4;
			// Three nested rounded rectangles form the frame: a light outer fill, a gray ring 2
			// units in, then a white interior.
			canvas.DrawRectangle (rect, new Size (cr), null, new SolidBrush (Constants.LightColor.ToNGraphics ()));
			var inner = new NGraphics.Rect (rect.Size);
			inner.Inflate (new Size (-2));
			canvas.DrawRectangle (inner, new Size (cr - 1), null, new SolidBrush (Constants.BattaGray.ToNGraphics ()));
			inner.Inflate (new Size (-1));
			canvas.DrawRectangle (inner, new Size (cr - 2), null, Brushes.White);
			for (int d = 0; d < 6; d++) {

				// Digit d is read from both the floor and the ceiling of currentScore, and only
				// places that differ roll. At 129.4, the floor gives 9,2,1 and the ceiling 130
				// gives 0,3,1, so the ones and tens roll at progress 0.4 and the hundreds stay
				// put.
				var progress = currentScore - Math.Floor (currentScore);
				var oldv = (int)Math.Floor (currentScore / Math.Pow (10, d)) % 10;
				var repv = (int)Math.Floor (Math.Ceiling (currentScore) / Math.Pow (10, d)) % 10;
				if (oldv == repv)
					progress = 0;
				// Slot 5-d puts digit 0, the ones place, in the rightmost position.
				DrawDigit (oldv, repv, progress, canvas, new NGraphics.Rect (letterWidth * (5 - d) + hpad, vpad, letterWidth, letterHeight));


			}
			if (currentScore != targetScore) {
				var now = DateTime.Now;
				double delta = now.Subtract (lastStep).TotalMilliseconds / 1000;
				lastStep = now;
				// The target speed is four thirds of the remaining distance per second, never
				// below 8. With 30 units left it is 40, and each frame blends 10% of it into the
				// running speed.
				double newSpeed = Math.Max(8,(targetScore - currentScore) * 4 / 3);
				speed = (9 * speed + newSpeed) / 10;
				currentScore += speed * delta;
				// Landing within 0.1 of the target or past it snaps to the target. This also
				// settles any case where currentScore was already above the target.
				if ((Math.Abs (currentScore - targetScore) < 0.1) || (currentScore > targetScore))
					currentScore = targetScore;
				// Draw keeps calling Animate(0) while currentScore differs from targetScore and
				// stops once they match.
				Animate (0);
			} else {
				// Clearing speed makes the next increment ease up from zero.
				speed = 0;
				if (Device.OS == TargetPlatform.Android)
					GC.Collect (1);
			}


		}
	}
}
