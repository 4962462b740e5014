/*
 * Drives the in-app page and the Controller to check listing, free downloads, deletion, a
 * cancelled purchase, help language choice, migration of an old database and updates. Each test
 * starts the app through Phone.Start or Phone.StartWith. Downloads are awaited with
 * Phone.WaitForDownload before the user data or the files under Phone.Documents are inspected.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CalteRo.Tests
{
	public class StoreTests
	{
		/// <summary>
		/// Builds full product IDs from the short names the tests use, such as base or lang.DE.
		/// </summary>
		static string Id(string name) => "lu.synotia.batta.garvirenpro." + name;

		/// <summary>
		/// Image files are named by word ID padded to four digits, so word 101 maps to
		/// Img/0101.png.
		/// </summary>
		static string Img(int id) => Path.Combine(Phone.Documents, "Img", id.ToString("0000") + ".png");

		[Fact]
		public void InAppPageListsDownloadsDeletesAndLeavesPaidProductsToTheStore()
		{
			Phone.Start();
			Phone.Tap("Menü");
			Phone.Tap("InApp");
			var screen = Phone.WaitFor("Kleeder @");
			// Keeps only the text before " @" on each screen line, so items can be compared by
			// label and by position.
			var list = screen.Split('\n').Select(l => l.Split(" @")[0]).ToList();
			// The German help entry must sit two entries after the base package label.
			Assert.Equal("Hëllef op Däitsch", list[list.IndexOf("GarviRen Basis") + 2]);
			Assert.Contains("2,99 €", list);

			Phone.TapAfter("Kleeder", "Free");
			Phone.WaitForDownload();
			Phone.WaitUntil(s => s.Contains("Kleeder @") && s.Contains("Delete @"), "Delete");
			// The 65 base words plus 14 from Kleeder give 79.
			Assert.Equal(79, Phone.User["words"].Count());
			Assert.True(File.Exists(Img(101)));

			Phone.TapAfter("Kleeder", "Delete");
			Phone.WaitUntil(s => s.Contains("Kleeder @") && !s.Contains("Delete @"), "no Delete");
			Assert.Equal(65, Phone.User["words"].Count());
			Assert.False(File.Exists(Img(101)));
			// Deleting must remove the package folder and its images as well as its words.
			Assert.False(Directory.Exists(Path.Combine(Phone.Documents, "kleeder")));

			Phone.Tap("Restore");
			Phone.WaitFor("In App Purchase");
			Phone.Tap("2,99 €");
			Phone.WaitFor("InApp purchase was cancelled");
			Phone.Tap("OK");
			Phone.WaitFor("Meng Punkten");
			// After the cancelled purchase, the voices product must still be marked as not
			// purchased.
			Assert.False((bool)Phone.User["products"].First(p => (string)p["ProductID"] == Id("voices"))["isPurchased"]);
		}

		[Fact]
		public void ADownloadedHelpLanguageCanBeChosenInTheSettings()
		{
			Phone.Start();
			Phone.Tap("Menü");
			Phone.Tap("Astellungen");
			// The help choice must not show until a second help language has been downloaded.
			Assert.DoesNotContain("Hëllef", Phone.Screen);
			Phone.Tap("Ausgang");
			Phone.Tap("InApp");
			Phone.TapAfter("Hëllef op Däitsch", "Free");
			Phone.WaitForDownload();
			Phone.Tap("Ausgang");
			foreach (var language in new[] { "FR", "DE" }) {
				Phone.Tap("Astellungen");
				Phone.WaitFor("Hëllef @");
				Phone.Tap(language);
				Phone.Tap("Ausgang");
				Phone.Tap("Ausgang");
				var word = Phone.User["words"].First(w => (int)w["ID"] == Phone.CurrentWordId());
				Phone.Touch("text \"" + word["articleLU"] + "\"");
				// Touching the article must show the translation in the language just chosen,
				// checked first for FR and then for DE.
				Phone.WaitFor("text \"" + word["Translations"][language] + "\"");
				Phone.Tap("Menü");
			}
		}

		[Fact]
		public void AMigratedPlayerWithoutVoicesIsOfferedThemForNothing()
		{
			// The before hook builds an old database ahead of startup, which must raise the
			// long-term user alert.
			Phone.Start(before: () => Phone.MakeOldDatabase(120, 1));
			Phone.WaitFor("ALERT Long term user");
			Phone.Tap("Get for 0€");
			Assert.True((bool)Phone.User["isSoundActive"]);
			Phone.Tap("Erem Spillen");
			Assert.Contains("Sound: playing " + Path.Combine(Phone.Documents, "Snd", Phone.CurrentWordId().ToString("0000") + ".mp3"), Phone.Output);
		}

		[Fact]
		public void TheProductListTellsPackagesCodesVoicesAndLanguages()
		{
			Phone.Start();
			Controller.UpdateProductList().Wait();
			var products = Controller.GetProducts();
			var schoul = products.Single(p => p.ProductID == Id("schoul"));
			Assert.Equal(("SCHOUL2016", "schoul", "1"), (schoul.Code, schoul.PackageName, schoul.AvailableVersion));
			Assert.True(products.Single(p => p.ProductID == Id("base")).isAlwaysThere);
			Assert.True(products.Single(p => p.ProductID == Id("voices")).isVoices);
			Assert.Equal("DE", products.Single(p => p.ProductID == Id("lang.DE")).LanguageName);
			Assert.Null(products.Single(p => p.ProductID == Id("kleeder")).LanguageName);
			// The longterm product must be left out of the product list.
			Assert.DoesNotContain(products, p => p.ProductID == Id("longterm"));
		}

		[Fact]
		public void DeletingAPackageKeepsTheWordsOfTheOthers()
		{
			Phone.Start();
			Controller.UpdateProductList().Wait();
			Controller.LaunchDownload(Id("schoul"));
			Phone.WaitForDownload();
			Controller.LaunchDownload(Id("kleeder"));
			Phone.WaitForDownload();
			// The 65 base words, 14 from kleeder and 12 from schoul make 91.
			Assert.Equal(65 + 14 + 12, Phone.User["words"].Count());

			// Deletion runs through Phone.OnMain. Words of other families must survive, as must
			// schoul's image 201, while kleeder's image 101 is removed.
			Phone.OnMain(() => Controller.DeleteProduct(Id("kleeder")));
			var families = Phone.User["words"].GroupBy(w => (string)w["Family"]).ToDictionary(g => g.Key, g => g.Count());
			Assert.False(families.ContainsKey("Kleeder"));
			Assert.Equal(12, families["Schoul"]);
			Assert.Equal(22, families["Déieren"]);
			Assert.True(File.Exists(Img(201)));
			Assert.False(File.Exists(Img(101)));

			// Removing the last two packages, base included, must leave no words at all.
			Phone.OnMain(() => { Controller.DeleteProduct(Id("schoul")); Controller.DeleteProduct(Id("base")); });
			Assert.Empty(Phone.User["words"]);
		}

		[Fact]
		public void AnUpdateReplacesTheFilesOfTheOlderVersion()
		{
			var words = Path.Combine(Phone.Documents, "base", "words.csv");
			// Before start, the stored base version is set to 2 and an extra row is appended to
			// words.csv. Tapping Update must rewrite the file so that the row is gone.
			Phone.StartWith(user => {
				user["products"].First(p => (string)p["ProductID"] == Id("base"))["CurrentVersion"] = "2";
				File.AppendAllText(words, "\n999;de;Extra;Haus;x;x;x");
			});
			Phone.Tap("Menü");
			Phone.Tap("InApp");
			Phone.WaitFor("GarviRen Basis @");
			Phone.TapAfter("GarviRen Basis", "Update");
			Phone.WaitForDownload();
			Assert.DoesNotContain("Extra", File.ReadAllText(words));
		}
	}
}
