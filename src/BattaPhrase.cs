/*
 * Plain phrase record: variant, level, word list and package name.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CalteRo
{
	public class BattaPhrase
	{
		public int RandomVariant;
		public int Level;
		public List<String> Words;
		public String PackageName;
	}
}
