/*
 * Draws a 74-unit badge for one family with a 20-unit name strip below it. Below a progress of 1,
 * it shows a question mark inside a progress ring that starts at 0 and fills to the real value
 * after a delay. At 1 or more, it shows only the name and loads the family's badge image, which
 * Draw paints into the top square.
 */
using Xamarin.Forms;
using NGraphics;
using TextAlignment = Xamarin.Forms.TextAlignment;
using System.Threading.Tasks;

namespace CalteRo
{
	public class BattaFamilyBadge:XAnimatedNControlView
	{
		const int legend = 20;
		const int size = 74;
		IImage img;

		public BattaFamilyBadge (string Family,double inProgress)
		{
			Padding = 0;
			WidthRequest = size;
			if (inProgress < 1) { // not yet unlocked
				HeightRequest = size+legend;
				var questionMark = new CoolLabel{ Text="?", FontSize=24, HorizontalOptions=LayoutOptions.Fill, VerticalOptions=LayoutOptions.Fill, VerticalTextAlignment=TextAlignment.Center, HorizontalTextAlignment=TextAlignment.Center };
				var progress = new BattaProgress(questionMark,size,0,Constants.LightColor,Constants.LightColor,Constants.BattaGray);
				var name = new CoolLabel{ Text=Family,TextColor=Constants.BattaGray, HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.End, HeightRequest=legend };
				var main = new StackLayout { 
					Spacing = 0,
					Children = { 
						progress,	
						name
					}
				};
				main.Padding = 0;
				this.Content = main;
				// ContinueWith runs off the UI thread, so the progress update goes back through
				// the main thread after 500 ms.
				Task.Delay (500).ContinueWith (arg => Device.BeginInvokeOnMainThread (()=>progress.SetProgress(inProgress)));
			} else {
				HeightRequest = size+legend;
				this.Content = new CoolLabel{ Text=Family, HorizontalOptions=LayoutOptions.Center, VerticalOptions=LayoutOptions.EndAndExpand };
				img = Platforms.Current.LoadImage (Controller.GetBadge (Family));
			}
		}

		public override void Draw (ICanvas canvas, Rect rect)
		{
			base.Draw (canvas, rect);
			// r converts layout units to canvas pixels; a 148-pixel canvas for a 74-unit view
			// gives r = 2, so the image square below can be given in layout units.
			var r = rect.Width / Width;
			rect = new Rect(0,0,rect.Width/r, rect.Height/r);
			canvas.SaveState ();
			canvas.Transform (Transform.Scale (r));
			// img is only loaded for unlocked families, so a locked badge draws nothing extra
			// here.
			if (img != null) {
				var imgSquare = new Rect (0, 0, size, size);
				canvas.DrawImage (img, imgSquare);
			}
			canvas.RestoreState ();
		}
	}
}
