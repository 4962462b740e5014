// Stand-in for XShape: a ContentView with an outline, rounded corners and an optional shadow.
using Xamarin.Forms;

namespace XShape
{
	public class XShapeView : ContentView
	{
		public Color OutlineColor { get; set; }
		public double BorderThickness { get; set; }
		public double Rounded { get; set; }
		public bool HasShadow { get; set; }
	}
}
