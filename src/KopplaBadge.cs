/*
 * Shows a score number over an image that spins continuously around the view's centre. The angle
 * is taken from the time since construction, not from a frame count, so the speed does not depend
 * on how often Draw runs.
 */
using System;
using Xamarin.Forms;
using NGraphics;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace CalteRo
{
	public class KopplaBadge:XAnimatedNControlView
	{
		IImage img;

		DateTime launch;

		public KopplaBadge(int score)
		{
			WidthRequest = 120;
			HeightRequest = 120;
			VerticalOptions = LayoutOptions.Start;
			HorizontalOptions = LayoutOptions.Center;

			Content = new CoolLabel { Text = score.ToString(), FontSize=32, HorizontalOptions=LayoutOptions.Fill, VerticalOptions=LayoutOptions.Fill, VerticalTextAlignment=TextAlignment.Center, HorizontalTextAlignment=TextAlignment.Center };
			img = Platforms.Current.LoadImage (Controller.GetUIImg ("Kopplabunz"));
			launch = DateTime.Now;
		}

		public override void Draw (ICanvas canvas, Rect rect)
		{
			base.Draw (canvas, rect);
			canvas.SaveState ();
			canvas.Transform (Transform.Translate(rect.Width / 2, rect.Height / 2));
			// The rotation argument is elapsed seconds times 100, so 1.5 s gives 150. The
			// translate, rotate and translate-back steps make it pivot on the centre instead of
			// the top-left corner.
			canvas.Transform (Transform.Rotate(((DateTime.Now.Subtract(launch).TotalSeconds))*100));
			canvas.Transform (Transform.Translate(-rect.Width / 2, -rect.Height / 2));
			canvas.DrawImage(img, rect);
			canvas.RestoreState ();
			// Draw requests more animation each time, so the spin keeps redrawing.
			Animate (10);
		}
	}
}
