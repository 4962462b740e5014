// Stand-in for XMagic: a layout that wraps its children in rows, Spacing apart.
using System;
using Xamarin.Forms;

namespace XMagic
{
	public class XMagicView : Layout<View>
	{
		public double Spacing { get; set; }

		protected override SizeRequest OnMeasure(double widthConstraint, double heightConstraint)
		{
			var height = Arrange(0, 0, widthConstraint, false);
			return new SizeRequest(new Size(double.IsInfinity(widthConstraint) ? 360 : widthConstraint, height));
		}

		protected override void LayoutChildren(double x, double y, double width, double height) => Arrange(x, y, width, true);

		double Arrange(double left, double top, double width, bool place)
		{
			double x = 0, y = 0, row = 0;
			foreach (var child in Children) {
				if (!child.IsVisible)
					continue;
				var size = child.Measure(width, double.PositiveInfinity, MeasureFlags.IncludeMargins).Request;
				if (x > 0 && x + size.Width > width) {
					x = 0;
					y += row + Spacing;
					row = 0;
				}
				if (place)
					LayoutChildIntoBoundingRegion(child, new Rectangle(left + x, top + y, size.Width, size.Height));
				x += size.Width + Spacing;
				row = Math.Max(row, size.Height);
			}
			return y + row;
		}
	}
}
