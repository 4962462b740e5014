/*
 * Copies progress from an older SQLite database file in the personal folder into the current user
 * data, if that file exists. The constructor opens the file, raises score and level to the higher
 * of the old and new values, and carries each old word's correct count over to the user word with
 * the same id. It then flags the user data as migrated. An exception skips the remaining steps
 * without surfacing, and the connection is disposed in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using SQLite.Net;

namespace CalteRo
{
	/// <summary>
	/// Row shape for one integer parameter in the old database, where Id holds a ParameterEnum
	/// value cast to int.
	/// </summary>
	public class MigratedBattaParameterInt {
		[PrimaryKey]
		public int Id { get; set; }
		public int Value { get; set; }
	}

	// **********************************************
	public class MigratedBattaTranslate {
		[PrimaryKey, AutoIncrement]
		public int Id { get; set; }
		public int WordId { get; set; }
		public int TranslationId { get; set; }
		public int FamilyId { get; set; }
		public string Img { get; set; }
		public int CountOK { get; set; }

	}

	public class Migrate {
		private SQLiteConnection DB;

		public Migrate(BattaData userData) {
			string battaDBPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "batta.sqlitedb");
			if (File.Exists (battaDBPath)) {
				try {
					var platform = new SQLite.Net.Platform.XamarinAndroid.SQLitePlatformAndroid ();
					DB = new SQLiteConnection (platform, battaDBPath);

					// Math.Max keeps the higher value, so migration never lowers current progress;
					// a parameter that is missing reads as 0.
					userData.Score = Math.Max (GetParameter (ParameterEnum.Score), userData.Score );
					userData.Level = Math.Max (GetParameter (ParameterEnum.Level), userData.Level );
						
					var countedWords = GetWords().Where(t => t.CountOK > 0);
					foreach (var w in countedWords) {
						// Old words are matched to user words by numeric id; old words with no
						// match are skipped.
						var userWord = userData.words.Where (t=>t.ID == w.Id).FirstOrDefault ();
						if (userWord != null) {
							Console.WriteLine ("Migrating " + userWord.LU);
							userWord.Correct = w.CountOK;
							// Consecutive is half the old count rounded up; for example, CountOK 5
							// gives Correct 5 and Consecutive ceil(2.5) = 3.
							userWord.Consecutive = (int)Math.Ceiling (userWord.Correct / 2.0);
							userWord.MaxConsecutive = userWord.Consecutive;
						}
					}

					Controller.CheckMissingBadge (true);

					// Set only when every step above finishes without an exception.
					userData.isMigrated = true;
				} catch {
				} finally {
					if (DB != null)
						DB.Dispose ();
				}
			}
		}

		private List<MigratedBattaTranslate> GetWords() {
			return DB.Query<MigratedBattaTranslate> ("select * from BattaTranslate", "");
		}

		private int GetParameter(ParameterEnum inType) {
			try {
				return DB.Query<MigratedBattaParameterInt>("select * from BattaParameterInt where Id = ?", (int)inType).First().Value;
			} catch {
				return 0;
			}
		}
	}
}
