/*
 * Converts a Xamarin.Forms color to NGraphics by passing its R, G, B and A components.
 */
using NGraphics;

namespace CalteRo
{
	public static class XNGraphicsTools
	{
		public static Color ToNGraphics (this Xamarin.Forms.Color color)
		{
			return new Color (color.R, color.G, color.B, color.A);
		}
	}
}
