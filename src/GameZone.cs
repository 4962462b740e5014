/*
 * Draws the game screen on one NGraphics canvas: header text, a 3-by-4 grid of items, and overlays
 * for a fading flash, queued popups, queued "bling" animations and paged help. Public setters only
 * change state and call Animate. Each Draw reads that state, paints the layers in a fixed order
 * and requests more frames while anything is still moving. Timings are end timestamps compared
 * with DateTime.Now. The popup and bling queues are static, so every GameZone instance shares
 * them. Draw records the layout bounds that TouchesEnded uses for hit testing.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Xamarin.Forms;
using NGraphics;
using System.IO;
using Font = NGraphics.Font;
using Point = NGraphics.Point;
using Size = NGraphics.Size;
using TextAlignment = NGraphics.TextAlignment;
using Color = Xamarin.Forms.Color;

namespace CalteRo
{
	public class GameZone: XAnimatedNControlView
	{
		/// <summary>
		/// Draw and Replay index entries 0 to 11, so the grid is expected to hold twelve items in
		/// row-major order.
		/// </summary>
		GameItem[] grid;

		const double cellPadding = 5;
		Font font;
		SolidBrush fontBrush;

		bool isHelpShown = false;
		int helpPage = 0;
		DateTime helpStart;

		XQuickIcon.XQButton fbButton;

		/// <summary>
		/// Height of the header band in layout units. It also sets the font size (top / 3), the
		/// popup line spacing and the button rows.
		/// </summary>
		double top = 120;

		string firstLine = "";
		string secondLine = "";

		string hintLine = "";
		DateTime hintEnd = DateTime.MinValue;
		/// <summary>
		/// -1 draws every cell; otherwise only the cell at this index is drawn.
		/// </summary>
		int solve = -1;

		DateTime blinkEnd = DateTime.MinValue;

		static DateTime popupEnd = DateTime.MinValue;
		static DateTime blingEnd = DateTime.MinValue;
		static List<GamePopup> popups = new List<GamePopup>();
		static List<GameBling> blings = new List<GameBling>();

		/// <summary>
		/// Returns false when more than one popup or bling is queued in total. Otherwise it returns
		/// true when the remaining popup and bling time is under 200 ms; for example, a popup
		/// ending in 150 ms with no bling gives true.
		/// </summary>
		public bool isReady() {
			if (popups.Count + blings.Count > 1) {
				return false;
			}
			double leftPopupTime = Math.Max(0, popupEnd.Subtract(DateTime.Now).TotalMilliseconds);		
			double leftBlingTime = Math.Max(0, blingEnd.Subtract(DateTime.Now).TotalMilliseconds);
			return leftPopupTime + leftBlingTime < 200;
		}

		public GameZone ()
		{
			this.HorizontalOptions = LayoutOptions.FillAndExpand;
			this.VerticalOptions = LayoutOptions.FillAndExpand;

			top = Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet ? 100 : 120;
			font = new Font("MarkerFelt-Thin", top / 3);
			fontBrush = new SolidBrush(Constants.DarkColor.ToNGraphics());

			// Layout is computed inside Draw, so a size change only needs a redraw.
			this.SizeChanged += (sender, e) => {
				Animate(0);
			};

			var containerView = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			var mainView = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal
			};

			Content = containerView;

			// The expanding filler pushes mainView to the bottom, and the filler inside mainView
			// pushes the share button to the right. This is the 64-unit bottom-right corner that
			// TouchesBegan leaves alone.
			containerView.Children.Add(
				new ContentView() { VerticalOptions = LayoutOptions.FillAndExpand }
			);
			containerView.Children.Add(mainView);

			mainView.Children.Add(
				new ContentView() { HorizontalOptions = LayoutOptions.FillAndExpand }
			);

			fbButton = new XQuickIcon.XQButton(64,
				"FontAwesome",
				(int)FontAwesomeIcon.FacebookSquare,
				Color.White
			);

			fbButton.Clicked += (sender, e) => {
				FacebookShare();
			};

			HideFacebook();

			mainView.Children.Add(fbButton);
		}

		/// <summary>
		/// Shares the popup at the head of the queue, passing only the file name of its badge path.
		/// </summary>
		void FacebookShare(){
			
			HideFacebook();

			GamePopup popup = popups.FirstOrDefault();

			if (popup != null && popup.isSharable){
				string FBImage = System.IO.Path.GetFileName(popup.badge);
				Device.BeginInvokeOnMainThread(()=>{
					CalteRo.Droid.MainActivity.ShareOnFacebook(popup.FBCaption, popup.FBText, 
						FBImage,
						Constants.AppName, Constants.AppKey);		
				});
			}
		}

		void ShowFacebook(){
			fbButton.Opacity = 1;
			fbButton.InputTransparent = false;
		}

		void HideFacebook(){
			fbButton.Opacity = 0;
			fbButton.InputTransparent = true;
		}

		bool isVisible = true;

		public void Hide() {
			isVisible = false;
		}

		public void Show() {
			isVisible = true;
		}

		public void ShowHelp() {
			isHelpShown = true;
			helpStart = DateTime.Now;
			helpPage = 1;
			Animate(0);
		}

		/// <summary>
		/// Only the head popup drives popupEnd. If it is still running, the new popup waits in the
		/// queue until Draw dequeues the head.
		/// </summary>
		public void ShowPopup(GamePopup inPopup) {
			popups.Add (inPopup);
			UpdatePopupEnd (popups.First ());
		}

		void UpdatePopupEnd(GamePopup inPopup) {
			// The end time is set only after the previous one has passed. A popup with a first
			// button gets a one-year end, so it stays until a tap shortens it; otherwise it lasts
			// Constants.MaxPopup ms.
			if (popupEnd < DateTime.Now) {
				if (!String.IsNullOrEmpty (inPopup.button1)) {
					popupEnd = DateTime.Now.AddYears (1);
				} else {
					popupEnd = DateTime.Now.AddMilliseconds (Constants.MaxPopup);
				}
			}
		}

		public void ShowBlingBling(GameBling inBling) {
			blings.Add (inBling);
			if(blingEnd < DateTime.Now){
				blingEnd = DateTime.Now.AddMilliseconds (Constants.BlingTime);
			}
		}

		public override bool TouchesBegan (IEnumerable<Point> points)
		{
			// While a popup is active, a touch in the bottom-right 64-by-64 area where the share
			// button sits is declined.
			if (popupEnd > DateTime.Now && points.Last ().X > Width - 64 && points.Last ().Y > Height - 64)
				return false;

			return true;
		}

		/// <summary>
		/// These bounds are written by DrawHelp, DrawPopup and DrawGameItem, so the hit tests below
		/// reflect the last drawn frame.
		/// </summary>
		double minXHelp;
		double maxXHelp;

		double minYHelp;
		double maxYHelp;

		double button1BorderT;
		double button1BorderB;
		double button2BorderB;

		double zoneHeight;
		double zoneWidth;
		double leftMargin;

		public override bool TouchesEnded (IEnumerable<Point> points)
		{
			Point point = points.Last ();
			if (isHelpShown) {
				// Only taps in the help screen's bottom strip count. The left half closes help;
				// the right half advances the page, and page 5 closes. Moving helpStart back 1.5 s
				// starts the wobble at about 2.7 degrees instead of 90.
				if (point.X > minXHelp && point.X < maxXHelp && point.Y > minYHelp && point.Y < maxYHelp){
		
					if(point.X < (minXHelp + maxXHelp) / 2){
						isHelpShown = false;
					}else{
						if(helpPage == 5){
							isHelpShown = false;
						}else{
							helpPage++;
							helpStart = DateTime.Now.AddSeconds(-1.5);
						}
					}
				}
				Animate (0);
				return true;
			}

			// An active popup takes every tap. A hit on a button row runs its action and cuts the
			// end to 200 ms so the popup fades out, and a popup without a first button closes on
			// any tap.
			if (popupEnd > DateTime.Now) {
				GamePopup popup = popups.FirstOrDefault();
				if (popup != null && popup.button1 != null) {
					if (point.Y > button1BorderT && point.Y < button1BorderB && popup.action1 != null) {
						popupEnd = DateTime.Now.AddMilliseconds (200);
						popup.action1 ();
					}
					if (popup.button2 != null && point.Y > button1BorderB && point.Y < button2BorderB && popup.action2 != null) {
						popupEnd = DateTime.Now.AddMilliseconds (200);
						popup.action2 ();
					}					
				} else {
					popupEnd = DateTime.Now.AddMilliseconds (200);
				}
				Animate (0);
				return true;
			}

			if (point.X > leftMargin && point.Y > top) {
				double x = point.X - leftMargin;
				double y = point.Y - top;

				// For example, with zoneWidth 300 and x = 250, ix = floor(2.5) = 2. A tap right of
				// the zone gives ix ≥ 3, which Play ignores.
				int ix = (int)(Math.Floor (x / zoneWidth * 3));
				int iy = (int)(Math.Floor (y / zoneHeight * 4));

				Play (ix, iy);
			}

			// A header tap asks for the solution while a hint is shown, and for a hint otherwise.
			if (point.Y < top) {
				if (DateTime.Now < hintEnd) {
					Controller.Solve ();
				} else {
					Controller.Hint ();
				}
			}
			return true;
		}

		public override void Draw(ICanvas canvas, Rect rect){
			base.Draw (canvas, rect);

			// Writes the managed heap size in MB to the console on every frame.
			System.Console.WriteLine ("Memory = " + GC.GetTotalMemory (false) / 1024 / 1024 + "MB");

			double scale = rect.Width / Width;

			rect = new Rect (0, 0, rect.Width / scale, rect.Height / scale);

			canvas.SaveState ();
			canvas.Transform (Transform.Scale (scale));

			canvas.DrawRectangle (rect, Size.Zero, null, Brushes.White);
			if (isVisible) {
				DrawText (canvas, rect);

				if (grid != null) {

					bool isAnimate = false;

					// Any cell with a running animation keeps frames coming about every 90 ms.
					for (int i = 0; i < 12; i++) {
						if (solve < 0 || i == solve) {
							isAnimate |= DrawGameItem (canvas, rect, i, grid [i]);
						}
					}

					if (isAnimate) {
						Animate (100);
					}
				}
			}

			DateTime currentTime = DateTime.Now;

			// The flash starts at alpha 0.5 (500 ms left / 1000) and fades to 0.
			if (blinkEnd > currentTime) {
				double leftBlinkTime = blinkEnd.Subtract (currentTime).TotalMilliseconds;

				canvas.DrawRectangle (rect, Size.Zero, null, new SolidBrush (Colors.White.WithAlpha (leftBlinkTime / 1000)));
				Animate (0);
			}

			// An expired head popup is removed, and the next one gets its own end time.
			if (popupEnd < currentTime && popups.Count > 0) {
				popups.RemoveAt (0);
				if (popups.Count > 0) {
					UpdatePopupEnd (popups.First ());
				}
			}

			if (blingEnd < currentTime && blings.Count > 0) {
				blings.RemoveAt (0);
				if (blings.Count > 0) {
					blingEnd = currentTime.AddMilliseconds (Constants.BlingTime);
				}
			}

			if (popupEnd > currentTime) {
				// While a popup shows, the bling end is pushed past the popup end so the bling
				// waits.
				if (blingEnd > currentTime) {
					blingEnd = popupEnd.AddMilliseconds (Constants.BlingTime);
				}
				double dt = Math.Min (500, popupEnd.Subtract (currentTime).TotalMilliseconds);
				// Alpha is (dt / 500)², so it is 1 with 500 ms or more left; with 250 ms left it
				// is 0.25.
				double alpha = dt * 2 / 1000;
				alpha *= alpha;
				canvas.DrawRectangle (rect, Size.Zero, null, new SolidBrush (Constants.DarkColor.ToNGraphics().WithAlpha (alpha)));
				DrawPopup (canvas, rect, alpha, popups.FirstOrDefault ());
				Animate (0);
			} else {
				HideFacebook();

				if(blingEnd > currentTime){
					GameBling bling = blings.FirstOrDefault ();
					double dt = Math.Min (Constants.BlingTime, blingEnd.Subtract (currentTime).TotalMilliseconds);
					DrawBling (canvas, rect, dt, bling);
					Animate (0);
				}
			}

			if (isHelpShown) {
				DrawHelp (canvas, rect);
			}

			canvas.RestoreState ();
		}

		static NGraphics.IImage helpFrameImg;
		static NGraphics.IImage[] helpScreens;
		static string helpLanguage;

		void DrawHelp(ICanvas canvas, Rect rect){
			// Images are loaded on first use and reloaded when the active language changes. The
			// five pages are help1 to help5 with the language suffix.
			if (helpFrameImg == null || !Controller.IsLanguageActive (helpLanguage)) {
				helpLanguage = Controller.GetActiveLanguage ();
				helpFrameImg = Platforms.Current.LoadImage (Controller.GetUIImg ("helpframe"));

				helpScreens = new NGraphics.IImage[5];

				for (int i = 1; i < 6; i++) {
					helpScreens [i - 1] = Platforms.Current.LoadImage (Controller.GetUIImg ("help" + i + "." + helpLanguage));
				}
			}

			canvas.SaveState ();
			canvas.DrawRectangle (rect, Size.Zero, null, new SolidBrush (Colors.Black.WithAlpha(0.3)));

			canvas.Transform (Transform.Translate(rect.Width / 2, -5));

			double t = DateTime.Now.Subtract (helpStart).TotalMilliseconds ;
			// r grows with the cube of elapsed ms, and the swing is 90·sin(t/100)/r. At t = 1000,
			// r = 10 gives a 9-degree swing. The wobble stops once r reaches 300, near 3.1 s.
			double r = Math.Max(1, t * t * t / 100000000);

			if (r < 300) {
				double angle = 90 * Math.Sin (t / 100) / r;
				canvas.Transform (Transform.Rotate(angle));
				Animate (0);
			}

			// The frame is fitted inside four fifths of the screen and is never scaled above its
			// image size.
			double width = Math.Min(helpFrameImg.Size.Width, rect.Width * 4 / 5);
			double height = Math.Min(helpFrameImg.Size.Height, rect.Height * 4 / 5);

			double scale = Math.Min(width / helpFrameImg.Size.Width, height / helpFrameImg.Size.Height);

			width = scale * helpFrameImg.Size.Width;
			height = scale * helpFrameImg.Size.Height;

			int helpScreenSize = 520;

			double scaledHelpWidth = helpScreenSize * scale;
			double scaledHelpHeight = (helpFrameImg.Size.Height - helpScreenSize) * 0.85 * scale;

			canvas.DrawImage (helpFrameImg, new Rect (-width / 2, 0, width, height), 1);
			canvas.DrawImage (helpScreens [helpPage - 1], new Rect (-scaledHelpWidth / 2, scaledHelpHeight, scaledHelpWidth, scaledHelpWidth), 1);

			// The tap zone is converted back from the translated frame to screen coordinates: the
			// help screen's width, and the bottom fifth of its height. The rotation is not
			// applied.
			minXHelp = rect.Width / 2 - (scaledHelpWidth / 2);
			maxXHelp = minXHelp + scaledHelpWidth;

			minYHelp = -5+scaledHelpHeight + scaledHelpWidth * 4 / 5;
			maxYHelp = -5+scaledHelpHeight + scaledHelpWidth;

			canvas.RestoreState ();
		}

		/// <summary>
		/// For delta below 100 this returns 0.1. Otherwise t = 1 - (2000 - delta) / 1900 and the
		/// result is -(10t + 1) · 0.1; delta 1050 gives t = 0.5 and returns -0.6.
		/// </summary>
		double Easing(double delta){
			if (delta < 100) {
				return 0.1;
			}

			double t = 1.0 - (2000 - delta) / (1900);
			return -(t * 10 + 1) * 0.1;
		}

		void DrawBling(ICanvas canvas, Rect rect, double delta, GameBling bling){
			canvas.SaveState ();

			// delta is the remaining time. The white cover stays opaque for the first two thirds
			// and fades in the last third; with BlingTime / 6 left, alpha is 0.5.
			double alpha = Math.Min (1, (delta / Constants.BlingTime)*3);

			canvas.DrawRectangle (rect, Size.Zero, null, new SolidBrush (Colors.White.WithAlpha (alpha)));

			// The content is opaque until the last 200 ms and then fades out.
			double t = Math.Min (delta, 200) / 200;

			canvas.Transform (Transform.Translate(rect.Width / 2, rect.Height / 2));

			if (bling.isRotating) {
				canvas.Transform (Transform.Rotate(Easing (delta - 200) * Math.Max (0, delta - 200) ));
			}

			if(bling.isScaling){
				// The scale grows from 0.5 at the start to 3.5 at the end.
				canvas.Transform (Transform.Scale((Constants.BlingTime - delta) / Constants.BlingTime * 3 + 0.5));
			}

			if (bling.isShaking) {
				canvas.Transform (Transform.Translate(rect.Width * 0.01 * Math.Sin(delta/200), 0));
			}

			canvas.Transform (Transform.Translate (-rect.Width / 2, -rect.Height / 2));

			if (bling.isImg) {
				// The image is loaded once and cached on the bling object.
				if (bling.cache == null) {
					bling.cache = Platforms.Current.LoadImage (bling.data);
				}
				double size = Math.Min (rect.Height, rect.Width) * 2/3;
				canvas.DrawImage (bling.cache, new Rect ((rect.Width - size) / 2, (rect.Height - size) / 2,
					size, size), t);
			} else {
				var brush = new SolidBrush (Constants.DarkColor.ToNGraphics().WithAlpha (t));
				var textSize = canvas.MeasureText (bling.data, font);
				canvas.DrawText (bling.data, new Rect (0, (rect.Height - textSize.Height) / 2, rect.Width, textSize.Height)
					, font, TextAlignment.Center, null, brush);
			}
			canvas.RestoreState ();
		}

		void DrawPopup(ICanvas canvas, Rect rect, double alpha, GamePopup popup){
			if (popup != null) {

				if (popup.isSharable) {
					ShowFacebook ();
				}

				var brush = new SolidBrush (Colors.White.WithAlpha (alpha));

				// Each message line moves the cursor down top / 2.5, even when the line is blank,
				// so blank lines act as spacers.
				double lineTop = Xamarin.Forms.Device.Idiom == TargetIdiom.Tablet ? rect.Height / 8 : rect.Height * 1 / 4;

				if (!String.IsNullOrWhiteSpace (popup.messageTop)) {
					var lines = popup.messageTop.Split (new Char[]{ '\n' }).ToList ();
					foreach (var line in lines) {
						if(!String.IsNullOrWhiteSpace(line)){
							DrawPopupLine (line, canvas, rect, brush, lineTop);
						}
						lineTop += top / 2.5;
					}
				}

				if (popup.badge != null) {
					// The badge is loaded on every frame and drawn at a fixed 200-by-200 size.
					var img = Platforms.Current.LoadImage (popup.badge); 
					canvas.DrawImage (img, new Rect ((rect.Width - 200) / 2, lineTop, 200, 200), alpha);
					lineTop += 200 + top / 2.5;
				}

				if (!String.IsNullOrWhiteSpace (popup.messageBottom)) {
					var lines = popup.messageBottom.Split (new Char[]{ '\n' }).ToList ();
					foreach (var line in lines) {
						if (!String.IsNullOrWhiteSpace (line)) {
							DrawPopupLine (line, canvas, rect, brush, lineTop);
						}
						lineTop += top / 2.5;
					}
				}

				if (!String.IsNullOrWhiteSpace (popup.button1)) {
					var twoButtons = !String.IsNullOrWhiteSpace (popup.button2);
					// Each button row is top / 2 high. With top 120, height 800 and two buttons,
					// yButton = 710, button 1 spans 680–740 and button 2 spans 740–800.
					var yButton = (twoButtons ? rect.Bottom - top : rect.Bottom - top / 2) + top / 4;

					button1BorderT = yButton - top / 4;
					button1BorderB = button1BorderT + top / 2;
					button2BorderB = rect.Bottom;

					DrawPopupLine (popup.button1, 
						canvas, rect, Brushes.Red, yButton);
					if (twoButtons) {
						DrawPopupLine (popup.button2, 
							canvas, rect, Brushes.Green, yButton + top / 2);
					}
				}
			}
		}

		/// <summary>
		/// The font shrinks one unit at a time until the text fits the canvas width.
		/// </summary>
		void DrawPopupLine(string text, ICanvas canvas, Rect rect, Brush brush, double pos){
			var p = new Rect (0, pos, rect.Width, top);
			var fs = font.Size;
			bool tooBig;
			do{
				tooBig = false;
				if(canvas.MeasureText(text, font.WithSize(fs)).Width > rect.Width){
					fs -= 1;
					tooBig = true;
				}
			}while(tooBig);
			canvas.DrawText (text, p, font.WithSize(fs), TextAlignment.Center, null, brush);
		}

		void DrawText(ICanvas canvas, Rect rect){
			var p = new Rect (0, top/2 - top/8, rect.Width, top / 2);
			var q = new Rect (0, top - top / 8, rect.Width, top / 2);

			// While a hint is active, the second line moves up and the hint is shown in red.
			// Animate(300) keeps redrawing so the header changes back after the hint expires.
			if (hintEnd < DateTime.Now) {
				canvas.DrawText (firstLine, p, font, TextAlignment.Center, null, fontBrush);
				canvas.DrawText (secondLine, q, font, TextAlignment.Center, null, fontBrush);
			} else {
				canvas.DrawText (secondLine, p, font, TextAlignment.Center, null, fontBrush);
				canvas.DrawText (hintLine, q, font, TextAlignment.Center, null, Brushes.Red);
				Animate (300);
			}
		}

		bool DrawGameItem(ICanvas canvas, Rect rect, int index, GameItem item){

			// These zone metrics are also used by TouchesEnded. With a 400×800 canvas and top 120:
			// zoneHeight 680, zoneWidth 400, cells 133.3×170, sSize 123.3 rounded to a multiple of
			// 4 gives 124.
			zoneHeight = rect.Height - top;
			zoneWidth = Math.Min (zoneHeight, rect.Width);
			leftMargin = (rect.Width - zoneWidth) / 2;
			
			double itemWidth = zoneWidth / 3;
			double itemHeight = zoneHeight / 4;

			double sSize = Math.Min(itemWidth, itemHeight) - cellPadding * 2;
			sSize = (int)Math.Round (sSize / 4) * 4;

			double skipWidth = (itemWidth - sSize) / 2;
			double skipHeight = (itemHeight - sSize) / 2;

			double x = leftMargin + itemWidth * (index % 3) + skipWidth;
			double y = top + itemHeight * Math.Floor ((double)index / 3) + skipHeight;

			canvas.DrawImage (item.GetImage((int)sSize), new Rect ((int)x, (int)y, (int)sSize, (int)sSize), 1);
			return item.animRunning;
		}

		void Blink(){
			blinkEnd = DateTime.Now.AddMilliseconds (500);
			Animate (0);
		}

		/// <summary>
		/// The cell index is x + 3y, matching the row-major grid.
		/// </summary>
		void Play(int x, int y){
			if (x < 3 && y < 4) {
				Blink ();
				Invalidate ();
				Controller.Play(x + y * 3);
			}
		}

		public void CleanUp () 
		{
			Animate (0);
		}

		/// <summary>
		/// A new word clears any solve highlight and hint.
		/// </summary>
		public void SetWord (string inFirstLine, string inSecondLine)
		{
			firstLine = inFirstLine;
			secondLine = inSecondLine;
			solve = -1;
			hintEnd = DateTime.MinValue;
			Animate (0);
		}

		public void SetGrid (string[] images)
		{
			grid = images.Select (t => new GameItem(t)).ToArray();
			Animate (0);
		}

		public void Replay ()
		{
			Controller.PlaySound (true);
			Blink ();

			if (grid != null) {
				for (int i = 0; i < 12; i++) {
					grid [i].Replay ();
				}
				Animate (0);
			}
		}

		public void SetSolve(int index) {
			solve = index;
			Animate (0);
		}
			
		public void SetHint (string inHint)
		{
			hintLine = inHint;
			// A hint stays for 2 seconds. During that time a header tap calls Solve instead of
			// Hint.
			hintEnd = DateTime.Now.AddSeconds (2);
			Animate (0);
		}
	}
}
