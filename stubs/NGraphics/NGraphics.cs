// Stand-in for NGraphics: the value types are computed for real; images read their size from the PNG
// header; a canvas records what is drawn on it (texts and image file names, where they land), which
// is what the device stand-in shows as a drawn view's part of the screen.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace NGraphics
{
	public struct Point
	{
		public double X, Y;
		public Point(double x, double y) { X = x; Y = y; }
		public static readonly Point Zero = new Point(0, 0);
	}

	public struct Size
	{
		public double Width, Height;
		public Size(double width, double height) { Width = width; Height = height; }
		public Size(double size) : this(size, size) { }
		public static readonly Size Zero = new Size(0);
		public static readonly Size One = new Size(1);
		public static bool operator ==(Size a, Size b) => a.Width == b.Width && a.Height == b.Height;
		public static bool operator !=(Size a, Size b) => !(a == b);
		public override bool Equals(object o) => o is Size s && s == this;
		public override int GetHashCode() => (Width, Height).GetHashCode();
	}

	public struct Rect
	{
		public double X, Y, Width, Height;
		public Rect(double x, double y, double width, double height) { X = x; Y = y; Width = width; Height = height; }
		public Rect(Point position, Size size) : this(position.X, position.Y, size.Width, size.Height) { }
		public Rect(Size size) : this(0, 0, size.Width, size.Height) { }
		public Size Size => new Size(Width, Height);
		public double Right => X + Width;
		public double Bottom => Y + Height;
		public void Inflate(Size by) { X -= by.Width; Y -= by.Height; Width += 2 * by.Width; Height += 2 * by.Height; }
	}

	public struct Color
	{
		public double Red, Green, Blue, Alpha;
		public Color(double red, double green, double blue, double alpha = 1) { Red = red; Green = green; Blue = blue; Alpha = alpha; }
		public Color WithAlpha(double alpha) => new Color(Red, Green, Blue, alpha);
	}

	public static class Colors
	{
		public static readonly Color White = new Color(1, 1, 1);
		public static readonly Color Black = new Color(0, 0, 0);
		public static readonly Color DarkGray = new Color(0.25, 0.25, 0.25);
	}

	public abstract class Brush
	{
		public abstract double Alpha { get; }
	}

	public class SolidBrush : Brush
	{
		public Color Color;
		public SolidBrush(Color color) { Color = color; }
		public override double Alpha => Color.Alpha;
	}

	public static class Brushes
	{
		public static readonly SolidBrush White = new SolidBrush(Colors.White);
		public static readonly SolidBrush Black = new SolidBrush(Colors.Black);
		public static readonly SolidBrush Red = new SolidBrush(new Color(1, 0, 0));
		public static readonly SolidBrush Green = new SolidBrush(new Color(0, 0.5, 0));
	}

	public class Pen
	{
		public Color Color;
		public double Width;
		public Pen(Color color, double width = 1) { Color = color; Width = width; }
		public Pen WithWidth(double width) => new Pen(Color, width);
	}

	public static class Pens
	{
		public static readonly Pen White = new Pen(Colors.White);
	}

	public class Font
	{
		public string Name;
		public double Size;
		public Font(string name, double size) { Name = name; Size = size; }
		public Font WithSize(double size) => new Font(Name, size);
	}

	public enum TextAlignment { Left, Center, Right }

	/// <summary>An affine transform: x' = A x + C y + E, y' = B x + D y + F.</summary>
	public struct Transform
	{
		public double A, B, C, D, E, F;
		public Transform(double a, double b, double c, double d, double e, double f) { A = a; B = b; C = c; D = d; E = e; F = f; }
		public static readonly Transform Identity = new Transform(1, 0, 0, 1, 0, 0);
		public static Transform Scale(double s) => new Transform(s, 0, 0, s, 0, 0);
		public static Transform Translate(double x, double y) => new Transform(1, 0, 0, 1, x, y);
		public static Transform Rotate(double degrees)
		{
			var r = degrees * Math.PI / 180;
			return new Transform(Math.Cos(r), Math.Sin(r), -Math.Sin(r), Math.Cos(r), 0, 0);
		}
		/// <summary>First <paramref name="b"/>, then <paramref name="a"/>.</summary>
		public static Transform operator *(Transform a, Transform b) => new Transform(
			a.A * b.A + a.C * b.B, a.B * b.A + a.D * b.B,
			a.A * b.C + a.C * b.D, a.B * b.C + a.D * b.D,
			a.A * b.E + a.C * b.F + a.E, a.B * b.E + a.D * b.F + a.F);
		public Point Apply(Point p) => new Point(A * p.X + C * p.Y + E, B * p.X + D * p.Y + F);
		public Rect Apply(Rect r)
		{
			var corners = new[] { Apply(new Point(r.X, r.Y)), Apply(new Point(r.Right, r.Y)), Apply(new Point(r.X, r.Bottom)), Apply(new Point(r.Right, r.Bottom)) };
			double x = corners.Min(c => c.X), y = corners.Min(c => c.Y);
			return new Rect(x, y, corners.Max(c => c.X) - x, corners.Max(c => c.Y) - y);
		}
	}

	public abstract class PathOp { }

	public class MoveTo : PathOp
	{
		public Point Point;
		public MoveTo(Point point) { Point = point; }
	}

	public class ArcTo : PathOp
	{
		public Size Radius;
		public bool LargeArc, SweepClockwise;
		public Point Point;
		public ArcTo(Size radius, bool largeArc, bool sweepClockwise, Point point) { Radius = radius; LargeArc = largeArc; SweepClockwise = sweepClockwise; Point = point; }
	}

	public interface IImage
	{
		Size Size { get; }
	}

	public interface ICanvas
	{
		void SaveState();
		void RestoreState();
		void Transform(Transform transform);
		void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null);
		Size MeasureText(string text, Font font);
		void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null);
		void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null);
		void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null);
		void DrawImage(IImage image, Rect frame, double alpha = 1.0);
	}

	public interface IImageCanvas : ICanvas
	{
		Size Size { get; }
		IImage GetImage();
	}

	public interface IPlatform
	{
		IImage LoadImage(string path);
		IImageCanvas CreateImageCanvas(Size size, double scale = 1.0, bool transparency = true);
	}

	public static class Platforms
	{
		public static IPlatform Current { get; } = new RecordingPlatform();
	}

	/// <summary>One thing drawn: a text, or an image with the file names and texts that made it.</summary>
	public class Drawn
	{
		public string Text;
		public List<string> Image;
		public Rect Frame;
		public override string ToString() => (Text != null ? "text \"" + Text + "\"" : "image " + string.Join(",", Image))
			+ $" @{Frame.X:0},{Frame.Y:0} {Frame.Width:0}x{Frame.Height:0}";
	}

	class FileImage : IImage
	{
		public string Name;
		public Size Size { get; set; }
	}

	class CanvasImage : IImage
	{
		public List<Drawn> Record;
		public Size Size { get; set; }
	}

	class RecordingPlatform : IPlatform
	{
		/// <summary>
		/// Only the PNG header is read here, so the size is right only for PNG files. The width and
		/// height are the big-endian integers at bytes 16 and 20. NGraphics instead decodes the
		/// whole image.
		/// </summary>
		public IImage LoadImage(string path)
		{
			var header = new byte[24];
			using (var file = File.OpenRead(path))
				file.ReadExactly(header, 0, 24);
			int BigEndian(int at) => header[at] << 24 | header[at + 1] << 16 | header[at + 2] << 8 | header[at + 3];
			return new FileImage { Name = Path.GetFileName(path), Size = new Size(BigEndian(16), BigEndian(20)) };
		}

		/// <summary>
		/// Scale and transparency are ignored here, while NGraphics uses the scale for the image's
		/// pixel size.
		/// </summary>
		public IImageCanvas CreateImageCanvas(Size size, double scale = 1, bool transparency = true) => new RecordingCanvas(size);
	}

	/// <summary>A canvas that records texts and images where they land; what falls wholly outside it is clipped.</summary>
	public class RecordingCanvas : IImageCanvas
	{
		readonly Stack<Transform> saved = new Stack<Transform>();
		Transform current = NGraphics.Transform.Identity;
		public List<Drawn> Record { get; } = new List<Drawn>();
		public Size Size { get; }

		public RecordingCanvas(Size size) { Size = size; }

		public IImage GetImage() => new CanvasImage { Record = Record.ToList(), Size = Size };
		public void SaveState() => saved.Push(current);
		public void RestoreState() => current = saved.Count > 0 ? saved.Pop() : NGraphics.Transform.Identity;
		public void Transform(Transform transform) => current = current * transform;
		/// <summary>
		/// This is an estimate: 0.55 of the font size per character, and one font size high.
		/// NGraphics measures with the real font. For example, 10 characters at size 20 give
		/// 110x20.
		/// </summary>
		public Size MeasureText(string text, Font font) => new Size(font.Size * 0.55 * text.Length, font.Size);

		public void DrawText(string text, Rect frame, Font font, TextAlignment alignment = TextAlignment.Left, Pen pen = null, Brush brush = null)
		{
			if (string.IsNullOrWhiteSpace(text) || (brush != null && brush.Alpha <= 0))
				return;
			var size = MeasureText(text, font);
			var x = alignment == TextAlignment.Left ? frame.X : alignment == TextAlignment.Center ? frame.X + (frame.Width - size.Width) / 2 : frame.Right - size.Width;
			Add(new Drawn { Text = text, Frame = current.Apply(new Rect(x, frame.Y, size.Width, size.Height)) });
		}

		public void DrawImage(IImage image, Rect frame, double alpha = 1)
		{
			if (alpha <= 0)
				return;
			var names = image is FileImage file ? new List<string> { file.Name }
				: ((CanvasImage)image).Record.SelectMany(d => d.Text != null ? new List<string> { "\"" + d.Text + "\"" } : d.Image).Distinct().ToList();
			Add(new Drawn { Image = names, Frame = current.Apply(frame) });
		}

		void Add(Drawn drawn)
		{
			var f = drawn.Frame;
			if (f.Right > 0 && f.Bottom > 0 && f.X < Size.Width && f.Y < Size.Height)
				Record.Add(drawn);
		}

		/// <summary>
		/// Paths, rectangles and ellipses draw and record nothing here, so they never show in the
		/// screen text.
		/// </summary>
		public void DrawPath(IEnumerable<PathOp> ops, Pen pen = null, Brush brush = null) { }
		public void DrawRectangle(Rect frame, Size corner, Pen pen = null, Brush brush = null) { }
		public void DrawEllipse(Rect frame, Pen pen = null, Brush brush = null) { }
	}
}
