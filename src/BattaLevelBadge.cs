/*
 * Shows one level badge with a "Niveau" caption along the bottom. Its image is picked by level
 * number and active state and is drawn into the top 74-unit square, scaled from layout units to
 * canvas pixels.
 */
using Xamarin.Forms;
using NGraphics;

namespace CalteRo
{
	public class BattaLevelBadge:XAnimatedNControlView
	{
		const int legend = 20;
		const int size = 74;

		IImage img;

		public BattaLevelBadge (int level,bool isActive)
		{
			this.Content = new CoolLabel { Text = "Niveau "+level, HorizontalOptions=LayoutOptions.Center, VerticalOptions = LayoutOptions.EndAndExpand };
			WidthRequest = size;
			HeightRequest = size + legend;
			img = Platforms.Current.LoadImage (Controller.GetLevelBadge (level,isActive));
		}

		public override void Draw (ICanvas canvas, Rect rect)
		{
			base.Draw (canvas, rect);
			var r = rect.Width / Width;
			rect = new Rect(0,0,rect.Width/r, rect.Height/r);
			canvas.Transform (Transform.Scale (r));
			var imgSquare = new Rect (0, 0, size, size);
			canvas.DrawImage (img, imgSquare);
		}
	}
}
