/*
 * Holds one player's game state as public fields: sound flag, score, level, puzzle and streak
 * counters, current word, phrase and grid positions, the product, word, phrase and badge lists,
 * stored login values and the last exception's name and stack.
 */
using System;
using System.Collections.Generic;
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;

namespace CalteRo
{
	public class BattaData
	{
		public bool isSoundActive;
		public int Kopplabunz;
		public int BestKopplabunz;
		public int Score;
		public int Level;
		public int PuzzelPieces;
		public int SinceLastPiece;

		public int CurrentWordId;

		public int CurrentPuzzlePhrase;

		public List<AvailableProduct> products = new List<AvailableProduct> ();
		public List<BattaWord> words = new List<BattaWord> ();
		public List<BattaPhrase> phrases = new List<BattaPhrase> ();
		public List<String> badges = new List<string> ();

		public bool isInitialized = false;
		public bool isMigrated = false;

		public string LastExceptionName = null;
		public string LastExceptionStack = null;

		public string StoredEmail = null;
		public string StoredPassword = null;

		public int MaxScoreDelta = 5;

		public int[] CurrentGridID = new int[12];

		public string CurrentHelpLanguage = null;

		/// <summary>
		/// Zeroes every counter, restores MaxScoreDelta to 5, empties the badges and resets each
		/// word in place; products, phrases, stored login values and the flags stay as they are.
		/// </summary>
		public void ResetScores(){
			Score = 0;
			Level = 0;
			PuzzelPieces = 0;
			SinceLastPiece = 0;
			Kopplabunz = 0;
			BestKopplabunz = 0;
			MaxScoreDelta = 5;

			badges.Clear();

			words.ForEach (t => t.Reset ());
		}
	}
}
