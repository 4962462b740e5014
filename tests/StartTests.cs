/*
 * Uses the Phone test harness to check two starts in a row. A wiped first start must import the
 * base package and the French help product, and must open on a word with its picture screen. A
 * second start without wiping must reuse the saved user data and show the same word instead of
 * importing again.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CalteRo.Tests
{
	public class StartTests
	{
		[Fact]
		public void FirstStartImportsTheBasePackageAndALaterStartReopensTheSavedGame()
		{
			Phone.Start();
			Assert.Contains("Base package loaded", Phone.Output);
			var user = Phone.User;
			Assert.Equal(65, user["words"].Count());
			Assert.Equal("FR", (string)user["CurrentHelpLanguage"]);
			Assert.Equal(new[] { "lu.synotia.batta.garvirenpro.base", "lu.synotia.batta.garvirenpro.lang.FR" }, user["products"].Select(p => (string)p["ProductID"]));
			var word = user["words"].First(w => (int)w["ID"] == Phone.CurrentWordId());
			var screen = Phone.WaitFor(Phone.Picture());
			Assert.Contains("text \"" + word["articleLU"] + "\"", screen);
			Assert.Contains("text \"" + word["LU"] + "\"", screen);
			// Counts the screen lines that start with an indented image 0 and name a png file;
			// twelve are expected.
			Assert.Equal(12, screen.Split('\n').Count(l => l.StartsWith("  image 0") && l.Contains(".png @")));

			Phone.Touch(Phone.Picture(right: false));
			// wipe: false keeps the stored data, so the load banner must be absent and the word
			// count must stay at 65.
			Phone.Start(wipe: false);
			Assert.DoesNotContain("Base package loaded", Phone.Output);
			Phone.WaitFor("text \"" + word["LU"] + "\"");
			Assert.Equal(65, Phone.User["words"].Count());
		}
	}
}
