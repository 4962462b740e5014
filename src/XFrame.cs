/*
 * A bordered container with a light gray 1-unit outline, corner rounding of 5, no shadow and
 * padding of 5.
 */
using XShape;
using Xamarin.Forms;

namespace CalteRo
{
	public class XFrame:XShapeView
	{
		public XFrame ()
		{
			OutlineColor = Color.FromHex ("#EEEEEE");
			Rounded = 5;
			BorderThickness = 1;
			HasShadow = false;
			Padding = new Thickness (5, 5, 5, 5);

		}
	}
}
