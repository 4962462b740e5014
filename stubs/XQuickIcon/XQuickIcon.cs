// Stand-in for XQuickIcon: a glyph of an icon font, shown on the screen as its code in brackets
// (e.g. [f082]); XQButton raises Clicked on a tap.
using System;
using Xamarin.Forms;

namespace XQuickIcon
{
	public class XQIcon : Label
	{
		public XQIcon(int size, string fontFamily, int code, Color color)
		{
			Text = "[" + code.ToString("x4") + "]";
			FontFamily = fontFamily;
			FontSize = size;
			TextColor = color;
		}
	}

	public class XQButton : XQIcon
	{
		public event EventHandler Clicked;

		public XQButton(int size, string fontFamily, int code, Color color) : base(size, fontFamily, code, color)
		{
			var tap = new TapGestureRecognizer();
			tap.Tapped += (sender, e) => Clicked?.Invoke(this, e);
			GestureRecognizers.Add(tap);
		}
	}
}
