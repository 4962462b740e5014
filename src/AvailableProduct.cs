/*
 * Holds one product's state as public fields: identifiers, the current and available version
 * strings, and four flags that start false. The empty constructor sets nothing more.
 */
using Plugin.InAppBilling;
using Plugin.InAppBilling.Abstractions;
using Xamarin.Forms;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace CalteRo
{
	public class AvailableProduct
	{
		public string ProductID;
		public string PackageName;
		public string Code;
		public string CurrentVersion;
		public string AvailableVersion;
		public bool isPurchased = false;
		public bool isDownloaded = false;
		public bool isAlwaysThere = false;
		public bool isVoices = false;
		public string LanguageName;

		public AvailableProduct ()
		{
		}
	}
}
