// Stand-in for NControl: a Xamarin.Forms view drawn through NGraphics. Invalidate asks the device
// stand-in's screen for a Draw on its next frame; the screen calls TouchesBegan and TouchesEnded.
using System.Collections.Generic;
using NGraphics;
using Point = NGraphics.Point;
using Rect = NGraphics.Rect;
using Xamarin.Forms;

namespace NControl.Abstractions
{
	public class NControlView : ContentView
	{
		/// <summary>What the last Draw recorded, in the view's own coordinates.</summary>
		public List<Drawn> Drawn { get; internal set; } = new List<Drawn>();

		public NControlView()
		{
			SizeChanged += (sender, e) => Invalidate();
		}

		public void Invalidate() => Xamarin.Forms.Platform.Android.PhoneScreen.Invalidate(this);

		public virtual void Draw(ICanvas canvas, Rect rect) { }

		public virtual bool TouchesBegan(IEnumerable<Point> points) => false;

		public virtual bool TouchesEnded(IEnumerable<Point> points) => false;
	}
}
