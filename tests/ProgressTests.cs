/*
 * Checks levels, puzzle pieces, badges, family progress, the score and menu pages, reset,
 * migration of an older database and error reporting. Most tests edit the saved user.json through
 * Phone.StartWith, which restarts the app on the changed file. Others call Controller shortcuts on
 * the main thread. Challenge reaches the level challenge with Cheat and one right pick, then taps
 * the phrase words in a chosen order and checks the answer. Master marks words as learnt by
 * setting MaxConsecutive to 2, which the badge and family-progress tests build on.
 */
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CalteRo.Tests
{
	public class ProgressTests
	{
		/// <summary>
		/// Re-read from disk on every access, so it reflects what the app last saved.
		/// </summary>
		static JObject User => Phone.User;

		/// <summary>Opens the level challenge as the pieces reach the phrase and taps the words in this order.</summary>
		static void Challenge(Func<System.Collections.Generic.List<string>, System.Collections.Generic.IEnumerable<string>> order)
		{
			// After Cheat, the next right pick opens the level challenge.
			Phone.OnMain(Controller.Cheat);
			Phone.Touch(Phone.Picture());
			Phone.WaitFor("Level Challenge");
			// Gives the pieces time to reach the phrase before any word is tapped.
			Phone.Settle(1500);
			var words = Controller.GetPuzzleWords(false);
			foreach (var word in order(words))
				Phone.Tap(word);
			Phone.Tap("Kontroll");
		}

		static void Dismiss(string popup)
		{
			// Touches the popup's own text, then waits until that text is gone.
			Phone.Touch("text \"" + popup + "\"");
			Phone.WaitUntil(s => !s.Contains("text \"" + popup + "\""), popup + " closed");
		}

		[Fact]
		public void TheLevelChallengeRaisesTheLevelAndTheLastEndsTheGame()
		{
			Phone.Start();
			var phrase = string.Join(" ", Controller.GetPuzzleWords(false));
			// Reversing the phrase is a wrong answer: "Nee!" shows the right phrase, the level
			// stays 0 and a different phrase is chosen.
			Challenge(w => Enumerable.Reverse(w));
			Phone.WaitFor("text \"Nee!\"");
			Assert.Contains("text \"" + phrase + "\"", Phone.Screen);
			Assert.Equal(0, (int)User["Level"]);
			Assert.NotEqual(phrase, string.Join(" ", Controller.GetPuzzleWords(false)));
			// This pick closes the popup.
			Phone.Touch(Phone.Picture());

			Challenge(w => w);
			Phone.WaitFor("text \"Tadaa!\"");
			Assert.Contains("text \"Level 1\"", Phone.Screen);
			Assert.Contains("image L1.png", Phone.Screen);
			Assert.Equal(1, (int)User["Level"]);
			Dismiss("Tadaa!");

			// CheatTen jumps to level 10, and Refresh redraws the page so its level popup shows.
			Phone.OnMain(() => { Controller.CheatTen(); GamePage.Refresh(); });
			Dismiss("Level 10");
			Challenge(w => w);
			// Passing the challenge at level 10 ends the game and saves level 11.
			Phone.WaitFor("text \"D'Spill ass färdeg\"");
			Assert.Equal(11, (int)User["Level"]);
			Phone.Touch("text \"Erem Spillen\"");
			// Playing again sets level and score back to 0.
			Assert.Equal((0, 0), ((int)User["Level"], (int)User["Score"]));
		}
	
		/// <summary>
		/// Marks the first given number of the family's words, in saved order, as learnt. A smaller
		/// family gets all of its words marked.
		/// </summary>
		static void Master(JObject user, string family, int words) =>
			user["words"].Where(w => (string)w["Family"] == family).Take(words).ToList().ForEach(w => w["MaxConsecutive"] = 2);

		[Fact]
		public void TwentyWordsOfAFamilyMasteredBringItsBadge()
		{
			// With 20 animal words learnt, one right pick is expected to bring the badge popup and
			// save that single badge.
			Phone.StartWith(user => Master(user, "Déieren", 20));
			Phone.Touch(Phone.Picture());
			Phone.WaitFor("text \"Du kriss en nei Bild\"");
			Assert.Contains("image FDeieren.png", Phone.Screen);
			Assert.Equal(new[] { "Déieren" }, User["badges"].Select(b => (string)b));
		}

		[Fact]
		public void TheScorePageShowsPointsStreakLevelsAndFamilies()
		{
			Phone.StartWith(user => {
				user["Score"] = 123;
				user["Level"] = 3;
				user["BestKopplabunz"] = 10;
				user["badges"] = new JArray("Haus");
				Master(user, "Déieren", 10);
			});
			// Each of the three openers shows the same score page. "Meng Punkten" sits in the
			// menu, so it needs Menü first and two Ausgang taps to get back.
			foreach (var opener in new[] { "Punkten", "Niveau", "Meng Punkten" }) {
				if (opener == "Meng Punkten")
					Phone.Tap("Menü");
				Phone.Tap(opener);
				var screen = Phone.WaitFor("image L10off.png");
				Assert.Contains("Kopplabunz @", screen);
				Assert.Contains("image Kopplabunz.png", screen);
				// At level 3 the L3 image is lit and the higher levels show their "off" images.
				Assert.Contains("image L3.png", screen);
				Assert.Contains("image L4off.png", screen);
				Assert.Contains("image FHaus.png", screen);
				// The animal family, with 10 words learnt and no badge, is listed by name but not
				// with its badge image.
				Assert.DoesNotContain("image FDeieren.png", screen);
				Assert.Contains("Déieren @", screen);
				// Points are drawn as one image per digit. Index 9 of a line starting with two
				// spaces and `image "` is the image name's first character. Sorted left to right,
				// the digits must read 000123 for a score of 123.
				Phone.WaitUntil(s => string.Concat(s.Split('\n').Where(l => l.StartsWith("  image \""))
					.OrderBy(l => double.Parse(l.Split('@')[1].Split(',')[0])).Select(l => l[9])) == "000123", "the points");
				Phone.Tap("Ausgang");
				if (opener == "Meng Punkten")
					Phone.Tap("Ausgang");
			}
		}

		[Fact]
		public void EachMenuItemOpensItsPageAndAusgangClosesIt()
		{
			Phone.Start();
			Phone.Tap("Menü");
			// Each pair is a menu item and a text its page shows; the login page closes with
			// Cancel instead of Ausgang.
			foreach (var (item, shows) in new[] { ("InApp", "In App Purchase"), ("Meng Punkten", "Famill"), ("SynoTia", "Séki?"), ("Astellungen", "Punkten Zereck Setzen"), ("Login", "Create new account") }) {
				Phone.Tap(item);
				Phone.WaitFor(shows);
				Phone.Tap(item == "Login" ? "Cancel" : "Ausgang");
				Phone.WaitFor("Meng Punkten @");
			}
			Phone.Tap("Ausgang");
			Phone.WaitFor("Erem Spillen");
			Assert.DoesNotContain("Ausgang", Phone.Screen);
		}

		[Fact]
		public void ResettingThePointsClearsTheProgress()
		{
			Phone.StartWith(user => {
				user["Score"] = 300;
				user["Level"] = 4;
				user["PuzzelPieces"] = 1;
				user["Kopplabunz"] = 3;
				user["BestKopplabunz"] = 15;
				user["badges"] = new JArray("Haus");
				Master(user, "Iessen", 5);
			});
			Phone.Tap("Menü");
			Phone.Tap("Astellungen");
			Phone.Tap("Punkten Zereck Setzen");
			var user = User;
			// SinceLastPiece was never set in the file but must also read 0 after the reset.
			Assert.All(new[] { "Score", "Level", "PuzzelPieces", "SinceLastPiece", "Kopplabunz", "BestKopplabunz" }, key => Assert.Equal(0, (int)user[key]));
			Assert.Empty(user["badges"]);
			// Every word's three counters must be zero, including the five animal words marked as
			// learnt.
			Assert.All(user["words"], w => Assert.Equal(0, (int)w["MaxConsecutive"] + (int)w["Correct"] + (int)w["Consecutive"]));
			Phone.WaitFor("Meng Punkten @");
		}

		[Fact]
		public void SynoTiaOpensTheWebsiteTheStoreAndTheCredits()
		{
			Phone.Start();
			Phone.Tap("Menü");
			Phone.Tap("SynoTia");
			Phone.Tap("Méi informatiounen op SynoTia");
			Phone.Tap("Aaner app vun SynoTia");
			// Opening a link is expected to be logged to the console as "Device: opening".
			Assert.Contains("Device: opening http://www.synotia.example", Phone.Output);
			Assert.Contains("Device: opening https://play.google.com/store/apps/developer?id=SynoTia+SàRL", Phone.Output);
			Phone.Tap("Séki?");
			Phone.WaitFor("Konzept, Dréibuch a Graphik");
		}

		[Fact]
		public void AnEarlierVersionsDatabaseIsMigratedOnTheFirstStart()
		{
			// The action runs after the wipe and before the app starts, so the old database is
			// there on the first start.
			Phone.Start(before: () => Phone.MakeOldDatabase(250, 2, (3, 5), (24, 1)));
			var user = User;
			Assert.Equal((250, 2, true), ((int)user["Score"], (int)user["Level"], (bool)user["isMigrated"]));
			var words = user["words"].ToDictionary(w => (int)w["ID"]);
			// Word 3 had a count of 5 and is expected to have Correct 5 with both streak values 3;
			// word 24, with a count of 1, gets 1 in each.
			Assert.Equal((5, 3, 3), ((int)words[3]["Correct"], (int)words[3]["Consecutive"], (int)words[3]["MaxConsecutive"]));
			Assert.Equal((1, 1), ((int)words[24]["Correct"], (int)words[24]["MaxConsecutive"]));
			// A word missing from the old database starts at 0.
			Assert.Equal(0, (int)words[4]["Correct"]);
		}

		[Fact]
		public void AnErrorBuildingTheFirstPageIsSavedAndShown()
		{
			Phone.Start();
			var user = User;
			// An empty phrase list makes building the first page divide by zero.
			user["phrases"] = new JArray();
			File.WriteAllText(Phone.UserFile, user.ToString());
			// Every screen contains the empty string, so this start does not wait for the game
			// page.
			Phone.Start(wipe: false, until: "");
			Assert.Equal(new DivideByZeroException().Message, (string)User["LastExceptionName"]);
			Phone.OnMain(Controller.ShowLastException);
			// The shown error includes the message and the stack line of the method where it was
			// thrown.
			Phone.WaitFor(new DivideByZeroException().Message + "\n   at CalteRo.Controller.GetTotalPuzzleWords()");
		}

		[Fact]
		public void TheShortcutsPutTheGameInThePuzzleLevelTenEndAndBadgeStates()
		{
			Phone.Start();
			// CheatPuzzle makes the next right pick earn a puzzle piece.
			Phone.OnMain(Controller.CheatPuzzle);
			Phone.Touch(Phone.Picture());
			Phone.WaitFor("image Puzzle.png");
			Assert.Equal(1, (int)User["PuzzelPieces"]);
			Phone.OnMain(() => { Controller.Cheat(); Controller.CheatFamily(); });
			Assert.True(Controller.MustPlayPuzzle());
			// After Cheat and CheatFamily, a challenge is due and the animal family is expected at
			// 0.95.
			Assert.Equal(0.95, Controller.GetFamilyProgress().Single(f => f.Item1 == "Déieren").Item2);
			Phone.OnMain(Controller.CheatTen);
			Assert.Equal(10, Controller.GetLevel());
			Phone.OnMain(() => { Controller.CheatEnd(); GamePage.Refresh(); });
			Phone.WaitFor("text \"D'Spill ass färdeg\"");
		}

		[Fact]
		public void PuzzlePiecesProgressAndTheChallengeRule()
		{
			Phone.StartWith(user => user["PuzzelPieces"] = 1);
			// With one piece, progress is one piece per phrase word, so a 5-word phrase gives 0.2.
			Assert.Equal(1.0 / Controller.GetPuzzleWords(false).Count, Controller.GetProgress());
			Assert.False(Controller.MustPlayPuzzle());

			var phrase = Controller.GetPuzzleWords(false);
			Phone.OnMain(() => Controller.PlayPuzzle(Enumerable.Reverse(phrase).ToList()));
			// A wrong order keeps level 0, clears the pieces and moves on to phrase 1.
			Assert.Equal((0, 0, 1), ((int)User["Level"], (int)User["PuzzelPieces"], (int)User["CurrentPuzzlePhrase"]));
			Assert.NotEqual(phrase, Controller.GetPuzzleWords(false));
			Phone.OnMain(() => Controller.PlayPuzzle(Controller.GetPuzzleWords(false)));
			Assert.Equal(1, (int)User["Level"]);
			// A one-word answer is not accepted, so the level stays 1.
			Phone.OnMain(() => Controller.PlayPuzzle(Controller.GetPuzzleWords(false).Take(1).ToList()));
			Assert.Equal(1, (int)User["Level"]);

			// At level 10 with 10 pieces, the app opens on the challenge with full progress.
			Phone.StartWith(user => { user["Level"] = 10; user["PuzzelPieces"] = 10; }, until: "Level Challenge");
			Assert.Equal(1.0, Controller.GetProgress());
			Assert.True(Controller.MustPlayPuzzle());
			Phone.OnMain(Controller.CheatEnd);
			Assert.Equal(1.0, Controller.GetProgress());
			// After CheatEnd, progress stays at 1.0 but no challenge is due.
			Assert.False(Controller.MustPlayPuzzle());
		}

		[Fact]
		public void FamilyProgressCountsMasteredAndHalfLearntWords()
		{
			Phone.StartWith(user => {
				user["badges"] = new JArray("Haus");
				Master(user, "Déieren", 10);
				// These four animal words are only half learnt; the expected value shows that
				// together they add 0.5 to the 10 learnt words.
				user["words"].Where(w => (string)w["Family"] == "Déieren").Skip(10).Take(4).ToList().ForEach(w => w["MaxConsecutive"] = 1);
				Master(user, "Iessen", 22);
			});
			// A badge family counts as 1.0. Iessen, with 22 words learnt and no badge, is expected
			// at 0.95.
			Assert.Equal(new[] { ("Haus", 1.0), ("Déieren", 10.5 / 20), ("Iessen", 0.95) }, Controller.GetFamilyProgress().Select(f => (f.Item1, f.Item2)));
		}
	}
}
