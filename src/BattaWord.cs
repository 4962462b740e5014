/*
 * Holds one vocabulary word's package, its translations keyed by string, its text fields and its
 * answer counters. Reset zeroes the four answer counters but keeps RandomVariant and the word
 * data.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

namespace CalteRo
{
	public class BattaWord
	{
		public string PackageName;
		public Dictionary<string,string> Translations;

		public string LU;
		public string articleLU;
		public string Family;
		public int ID;
		public int Correct = 0;
		public int Consecutive = 0;
		public int MaxConsecutive = 0;
		public int Incorrect = 0;
		public int RandomVariant = 0;

		public void Reset ()
		{
			Correct = 0;
			Consecutive = 0;
			Incorrect = 0;
			MaxConsecutive = 0;

		}

	}

}
