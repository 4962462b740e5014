/*
 * Plays the word-picture grid through the simulated phone. Helpers read the score and word records
 * from the saved user.json and read the grid from the controller's picture list. They pick the
 * grid index of the word shown, or of another word. Some tests touch pictures on screen and wait
 * for the result; others call Controller on the main thread through Phone.OnMain and then read the
 * saved file again.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalteRo.Tests
{
	public class GameTests
	{
		/// <summary>
		/// Parsed from user.json on every read, so it shows the last saved score.
		/// </summary>
		static int Score => (int)Phone.User["Score"];

		/// <summary>
		/// First throws if no saved word has this ID.
		/// </summary>
		static JToken Word(int id) => Phone.User["words"].First(w => (int)w["ID"] == id);

		/// <summary>The grid's word IDs, from the pictures' file names.</summary>
		static int[] Grid() => Controller.GetImgList().Select(p => int.Parse(Path.GetFileNameWithoutExtension(p))).ToArray();

		/// <summary>
		/// With right true, this is the grid index of the word shown; with false, it is the first
		/// index of any other word. It is -1 when nothing matches.
		/// </summary>
		static int Index(bool right) => Array.FindIndex(Grid(), id => (id == Phone.CurrentWordId()) == right);

		static void Play(bool right) => Phone.OnMain(() => Controller.Play(Index(right)));

		[Fact]
		public void ARightPictureScoresAndBringsTheNextWordAWrongOneSaysNee()
		{
			Phone.Start();
			var first = Phone.CurrentWordId();
			Phone.Touch(Phone.Picture());
			// A first right pick with no mistake or help is worth 5 points and counts once as
			// correct.
			Assert.Equal(5, Score);
			Assert.Equal(1, (int)Word(first)["Correct"]);
			Assert.NotEqual(first, Phone.CurrentWordId());
			// The grid shows 12 word pictures, whose file names start with "0".
			Assert.Equal(12, Phone.WaitFor(Phone.Picture()).Split('\n').Count(l => l.StartsWith("  image 0")));

			var word = Word(Phone.CurrentWordId());
			// A wrong pick opens the "Nee!" popup, which shows the word in Luxembourgish.
			Phone.Touch(Phone.Picture(right: false));
			Phone.WaitFor("text \"Nee!\"");
			Assert.Contains("text \"" + word["LU"] + "\"", Phone.Screen);
			// This touch only closes the popup; the next one scores. A right pick after one
			// mistake gains 4, so the score goes from 5 to 9.
			Phone.Touch(Phone.Picture());
			Phone.WaitUntil(s => !s.Contains("Nee!"), "the popup closed");
			Phone.Touch(Phone.Picture());
			Assert.Equal(9, Score);

			// After the mistake, five right picks in a row show the streak image and save 5 as the
			// best streak.
			for (int i = 0; i < 5; i++)
				Phone.Touch(Phone.Picture());
			Phone.WaitFor("image Kopplabunz.png");
			Assert.Equal(5, (int)Phone.User["BestKopplabunz"]);
			for (int i = 0; i < 6; i++)
				Phone.Touch(Phone.Picture());
			// Further right picks are expected to make one of Controller.Blings appear as text.
			Phone.WaitUntil(s => Controller.Blings.Any(b => s.Contains("text \"" + b + "\"")), "a word bling");
		}

		[Fact]
		public void TheWordShowsItsTranslationAndASecondTouchLeavesOnlyTheRightPicture()
		{
			Phone.Start();
			var word = Word(Phone.CurrentWordId());
			// Touching the article shows the French translation. Using that help lowers the gain
			// from 5 to 3.
			Phone.Touch("text \"" + word["articleLU"] + "\"");
			Phone.WaitFor("text \"" + word["Translations"]["FR"] + "\"");
			Phone.Touch(Phone.Picture());
			Assert.Equal(3, Score);

			word = Word(Phone.CurrentWordId());
			Phone.Touch("text \"" + word["articleLU"] + "\"");
			// A touch at 10% of the word's height is a second help. It leaves only the right
			// picture, and the pick then gains nothing, so the score stays 3.
			Phone.Touch("text \"" + word["LU"] + "\"", dy: 0.1);
			var pictures = Phone.WaitUntil(s => s.Split('\n').Count(l => l.StartsWith("  image 0")) == 1, "one picture");
			Assert.Contains(Phone.Picture(), pictures);
			Phone.Touch(Phone.Picture());
			Assert.Equal(3, Score);
		}

		[Fact]
		public void ReplayPlaysTheWordWhenVoicesAreOn()
		{
			Phone.Start();
			Phone.Tap("Erem Spillen");
			// Voices are off on a first start, so replay plays nothing.
			Assert.DoesNotContain("Sound: playing", Phone.Output);

			var user = Phone.User;
			user["isSoundActive"] = true;
			// Voices are turned on in the saved file, which only takes effect after a restart
			// without wipe.
			File.WriteAllText(Phone.UserFile, user.ToString());
			Phone.Start(wipe: false);
			Phone.Tap("Erem Spillen");
			// The sound file is the word ID padded to four digits, so ID 24 plays Snd/0024.mp3.
			Assert.Contains("Sound: playing " + Path.Combine(Phone.Documents, "Snd", Phone.CurrentWordId().ToString("0000") + ".mp3"), Phone.Output);
		}

		[Fact]
		public void HelpTurnsItsFivePagesAndCloses()
		{
			Phone.Start();
			Phone.Tap("Hëllef");
			// Waits 2 seconds so the help pages are shown before they are touched.
			Phone.Settle(2000);
			for (int page = 1; page <= 5; page++)
				Phone.Touch("image help" + page + ".FR.png", 0.75, 0.9);
			Phone.WaitUntil(s => !s.Contains("image help"), "the help closed");

			Phone.Tap("Hëllef");
			Phone.Settle(2000);
			// A touch near the lower left of the first page closes the help at once.
			Phone.Touch("image help1.FR.png", 0.25, 0.9);
			Phone.WaitUntil(s => !s.Contains("image help"), "the help closed");
		}

		[Fact]
		public void ABadgePopupIsSharedOnFacebook()
		{
			Phone.Start();
			// CheatFamily sets up the game so the next right pick brings the animals badge popup.
			Phone.OnMain(Controller.CheatFamily);
			Phone.Touch(Phone.Picture());
			Phone.WaitFor("Du kriss en nei Bild");
			Phone.Tap("[f082]");
			// The shared picture is the badge image on the content server.
			Assert.Contains("Facebook feed: message=Bild Déieren; caption=Tadaa! Du kriss en nei Bild Déieren; picture=" + Constants.WebServer + "FDeieren.png", Phone.Output);
		}

		[Fact]
		public void TheGridHoldsTwelveWordsWithTheCurrentOnceAndFewOfAnotherFamily()
		{
			// The grid rules are checked at level 0 and at level 10, with the level set through
			// the saved file and a restart.
			foreach (var level in new[] { 0, 10 }) {
				Phone.Start();
				var user = Phone.User;
				user["Level"] = level;
				File.WriteAllText(Phone.UserFile, user.ToString());
				Phone.Start(wipe: false);
				var families = Phone.User["words"].ToDictionary(w => (int)w["ID"], w => (string)w["Family"]);
				for (int i = 0; i < 30; i++) {
					Play(true);
					var grid = Grid();
					var current = Phone.CurrentWordId();
					Assert.Equal(12, grid.Distinct().Count());
					Assert.Single(grid, current);
					// Among the other words, no single family may have more than 5 in the grid.
					Assert.True(grid.Where(id => families[id] != families[current]).GroupBy(id => families[id]).All(g => g.Count() <= 5));
				}
			}
		}

		[Fact]
		public void MistakesAndHelpLowerTheNextScore()
		{
			Phone.Start();
			// Saves the score, runs the action on the main thread, plays the right picture and
			// returns the points gained.
			int Gain(Action before)
			{
				var score = Score;
				Phone.OnMain(before);
				Play(true);
				return Score - score;
			}
			// Expected gains: 5 with nothing before, 4 after one mistake, 2 after two, 1 after two
			// hints, 0 after three hints or a solve.
			Assert.Equal(5, Gain(() => { }));
			Assert.Equal(4, Gain(() => Controller.Play(Index(false))));
			Assert.Equal(2, Gain(() => { Controller.Play(Index(false)); Controller.Play(Index(false)); }));
			Assert.Equal(1, Gain(() => { Controller.Hint(); Controller.Hint(); }));
			Assert.Equal(0, Gain(() => { Controller.Hint(); Controller.Hint(); Controller.Hint(); }));
			Assert.Equal(0, Gain(Controller.Solve));
		}
	}
}
