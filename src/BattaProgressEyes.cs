/*
 * Loading indicator with a fixed size of 230: a progress ring, a centred 200-unit image and two
 * 10-unit black dots moving on an ellipse. It redraws continuously, advancing the dots one step
 * per draw.
 */
using System;
using Xamarin.Forms;
using NGraphics;
using Color = Xamarin.Forms.Color;

namespace CalteRo
{
	public class BattaProgressEyes:BattaProgress
	{
		IImage rawImage;
		int t = 0;
		
		public BattaProgressEyes (double inStartProgress, Color inActiveColor, Color inBorderColor, Color inInactiveColor) : base(null, 230,inStartProgress,inActiveColor,inBorderColor,inInactiveColor)
		{
			rawImage = Platforms.Current.LoadImage (Controller.GetOSPath ("progress.png"));
			padding = 10;
		}

		public override void Draw (ICanvas canvas, Rect rect)
		{
			var r = rect.Width / Width;
			rect = new Rect(0,0,rect.Width/r, rect.Height/r);
			canvas.Transform (Transform.Scale (r));
			var x = ((rect.Width-200)/2);
			var y = ((rect.Height-200)/2);
			base.Draw (canvas, rect);
			canvas.DrawImage (rawImage, new Rect (x, y, 200, 200));
			// t acts as degrees: the dots swing ±5 horizontally and ±12 vertically. At t = 90 the
			// left dot's box starts at (72+x, 112+y), so its centre is (77+x, 117+y).
			var eyeL = new Rect (77+x-5 + 5*Math.Cos(t*Math.PI/180), 105+y-5 + 12*Math.Sin(t*Math.PI/180), 10, 10);
			var eyeR = new Rect (130 +x-5+ 5*Math.Cos(t*Math.PI/180), 105 +y- 5+ 12*Math.Sin(t*Math.PI/180), 10, 10);
			canvas.DrawEllipse (eyeL, null, Brushes.Black);
			canvas.DrawEllipse (eyeR, null, Brushes.Black);
			t++;
			// Calling Animate on every draw keeps the dots moving.
			Animate (0);
		}
	}
}
