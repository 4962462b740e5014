/*
 * Phrase puzzle: word pieces from the controller are scattered, tilted, in the lower half of an
 * arena. Tapping a scattered piece appends it to the solution, and CleanSolution lines the
 * solution up in wrapped rows at the top. Tapping a piece in the upper half takes it out and
 * scatters it again. The check button only becomes active while every piece is in the solution.
 * Closing the page sends the trimmed solution words, in tap order, to PlayPuzzle.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace CalteRo
{
	public class PuzzlePage:ContentPage
	{
		Random random;

		List<CoolLabel> solution;
		CoolLabel buttonDone;

		AbsoluteLayout animationArena;

		public PuzzlePage ()
		{
			// The seed is the tick count modulo 1007, so it always falls between 0 and 1006.
			random = new Random ((int)(DateTime.Now.Ticks % 1007));
			solution = new List<CoolLabel> ();

			BackgroundColor = Constants.DarkColor;

			var page = new StackLayout {
				Padding = new Thickness (0, 20, 0, 0),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand
			};

			Content = page;
			page.Children.Add (new CoolLabel {
				Text = "Level Challenge",
				TextColor = Color.White,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				FontSize = 30,
			});

			animationArena = new AbsoluteLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand ,
			};

			page.Children.Add (animationArena);

			buttonDone = new CoolLabel {
				Text = "Kontroll",
				TextColor = Color.White,
				BackgroundColor = Color.Green,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				InputTransparent = true,
				Opacity = 0.1,
				FontSize = 30,
			};
			// The check button only closes the modal; the answer is submitted from OnDisappearing.
			TapGestureRecognizer done = new TapGestureRecognizer ();
			done.Tapped+=(sender, e) => {
				Navigation.PopModalAsync();
			};
			buttonDone.GestureRecognizers.Add (done);
			page.Children.Add (buttonDone);
		}

		protected override void OnAppearing ()
		{
			base.OnAppearing ();
			var words = Controller.GetPuzzleWords (true);
			int count = 1;
			foreach(var word in words){
				var piece = new CoolLabel {
					Text = " "+word+" ",
					TextColor = Color.White,
					BackgroundColor = Color.FromRgba(255,255,255,100),
					HorizontalOptions = LayoutOptions.Center,
					VerticalOptions = LayoutOptions.Center,
					FontSize = 28,
				};
				var tap = new TapGestureRecognizer ();
				// Copies the counter so that each handler keeps its own piece number, rather than
				// the value the shared counter has after the loop ends.
				var currCount = count;
				tap.Tapped+=(sender, e) => {
					Tapped (currCount, words.Count, piece);
				};
				piece.GestureRecognizers.Add (tap);
				piece.InputTransparent = false;
				// Pieces start at the origin; StorePiece with isInit moves them into the scatter
				// area after a short delay.
				animationArena.Children.Add (piece, new Point (0, 0));
				StorePiece (piece, count++, words.Count, true);
			}
		}

		protected override void OnDisappearing ()
		{
			// Trim removes the padding spaces added around each word, giving for example "word"
			// instead of " word ".
			Controller.PlayPuzzle (solution.Select (t => t.Text.Trim ()).ToList ());
		}

		void Tapped(int pieceNum, int totalPieces, CoolLabel inPiece){
			// The piece's vertical position decides the action: the upper half is the solution
			// area, the lower half is the scatter area.
			if (inPiece.TranslationY < animationArena.Height / 2) { // remove from solution
				if (solution.Contains (inPiece)) {
					solution.Remove (inPiece);
					buttonDone.Opacity = 0.1;
					buttonDone.InputTransparent = true;
				}
				StorePiece (inPiece, pieceNum, totalPieces);
				CleanSolution ();
				return;
			}
			if (!solution.Contains (inPiece)) {
				solution.Add (inPiece);
				// Contains prevents duplicates, so the count reaches totalPieces only when every
				// piece has been placed.
				if (solution.Count == totalPieces) {
					buttonDone.FadeTo (1, 1000);
					buttonDone.InputTransparent = false;
				}
			}
			CleanSolution ();
		}

		/// <summary>
		/// Lays pieces out left to right from (10, 10), wrapping when a piece would pass the
		/// arena's width. With a 300-wide arena and 120-wide pieces, x goes 10, 130, then wraps to
		/// a new row at y + max(20, height).
		/// </summary>
		void CleanSolution(){
			lock (solution) {
				double x = 10;
				double y = 10;
				foreach (var piece in solution) {
					if (x + piece.Width > animationArena.Width) {
						x = 10;
						y += Math.Max (20, piece.Height);
					}
					piece.RotateTo (0, 500);
					piece.TranslateTo (x, y, 1000,Easing.CubicOut);
					x += piece.Width;
				}
			}
		}

		void StorePiece(CoolLabel inPiece, int pieceNum, int totalPieces, bool isInit = false){
			// x is pieceNum·4/(totalPieces·5) of the width, minus up to width/40. For 3 pieces in
			// a 400-wide arena, piece 3 lands at 320 minus up to 10. y falls between 50% and 90%
			// of the height.
			var x = ((double)pieceNum*4) / (totalPieces*5) * animationArena.Width - animationArena.Width/40 * random.NextDouble();
			var y = animationArena.Height / 2 + animationArena.Height / 10 * random.NextDouble()*4;
			// On the first call, the computed position is discarded and the method reruns on the
			// UI context 200 ms later, using the arena size at that time.
			if (isInit) {
				Task.Delay (200).ContinueWith (t=>StorePiece(inPiece, pieceNum, totalPieces),TaskScheduler.FromCurrentSynchronizationContext());
				return;
			}
			inPiece.TranslateTo (x,y , 1000,Easing.CubicOut);
			// Random tilt between -50 and +50 degrees.
			inPiece.RotateTo (100*(random.NextDouble()-0.5), 700);
		}

		void DoneClicked(object sender, EventArgs e){
			Navigation.PopModalAsync ();
		}
	}
}
