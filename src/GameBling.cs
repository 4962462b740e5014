/*
 * Effect entry: image or text data, rotate, scale and shake flags, plus a cached image.
 */
namespace CalteRo
{
	public class GameBling
	{
		public bool isImg;
		public string data;
		public bool isRotating;
		public bool isScaling;
		public bool isShaking;
		public NGraphics.IImage cache;
	}
}
