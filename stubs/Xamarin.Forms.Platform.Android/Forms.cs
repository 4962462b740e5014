// Stand-in for Xamarin.Forms.Platform.Android: Forms.Init, the activity that loads the application,
// and what a device gives Forms (main-thread dispatch, timers, the animation ticker, a text size
// estimate, opening an address, the system resources).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
	public static class Forms
	{
		public static Context Context { get; private set; }

		public static void Init(Activity activity, Bundle bundle)
		{
			Context = activity;
			Device.PlatformServices = new AndroidPlatformServices();
			Device.SetIdiom(TargetIdiom.Phone);
			DependencyService.Register<ISystemResourcesProvider, SystemResources>();
		}
	}
}

namespace Xamarin.Forms.Platform.Android
{
	public class FormsAppCompatActivity : Activity
	{
		public static int TabLayoutResource { get; set; }
		public static int ToolbarResource { get; set; }

		protected void LoadApplication(Application application) => PhoneScreen.Show(application);
	}

	public class SystemResources : ISystemResourcesProvider
	{
		public IResourceDictionary GetSystemResources() => new ResourceDictionary();
	}

	/// <summary>Drives Forms animations; the screen sends its signals once a frame on the main thread.</summary>
	public class FrameTicker : Ticker
	{
		public static FrameTicker Instance { get; private set; }
		public bool Running { get; private set; }
		public FrameTicker() { Instance = this; }
		protected override void EnableTimer() => Running = true;
		protected override void DisableTimer() => Running = false;
		public void Signal() => SendSignals();
	}

	public class AndroidPlatformServices : IPlatformServices
	{
		public bool IsInvokeRequired => !MainThread.IsCurrent;
		/// <summary>
		/// The theme is always light here, while Forms on Android reads the system's theme.
		/// </summary>
		public OSAppTheme RequestedTheme => OSAppTheme.Light;
		public string RuntimePlatform => Device.Android;

		public void BeginInvokeOnMainThread(Action action) => MainThread.Post(action);
		public Ticker CreateTicker() => new FrameTicker();
		public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
		public string GetHash(string input) => GetMD5Hash(input);
		public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLower();
		/// <summary>
		/// Every name gives Color.Default here, while Forms on Android looks up the platform's
		/// named colors.
		/// </summary>
		public Color GetNamedColor(string name) => Color.Default;
		/// <summary>
		/// This throws here, while Forms on Android returns the app's isolated storage.
		/// </summary>
		public IIsolatedStorageFile GetUserStoreForApplication() => throw new NotSupportedException();
		public void QuitApplication() { }

		public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => size switch {
			NamedSize.Micro => 10, NamedSize.Small => 12, NamedSize.Large => 22, NamedSize.Title => 24, NamedSize.Header => 96, _ => 14
		};

		public async Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) =>
			await new HttpClient().GetStreamAsync(uri, cancellationToken);

		public void OpenUriAction(Uri uri) => Console.WriteLine("Device: opening " + uri);

		public void StartTimer(TimeSpan interval, Func<bool> callback)
		{
			Timer timer = null;
			timer = new Timer(_ => MainThread.Post(() => {
				if (!callback())
					timer.Dispose();
			}), null, interval, interval);
		}

		/// <summary>An estimate of the text's size: 0.55 of the font size a character, 1.2 a line, wrapped to the width.</summary>
		public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint)
		{
			string text = null;
			double fontSize = 14, padding = 0, minHeight = 0;
			switch (view) {
			case Label label: text = label.Text; fontSize = label.FontSize; break;
			case Button button: text = button.Text; fontSize = button.FontSize; padding = 16; minHeight = 48; break;
			case Entry entry: text = entry.Text ?? ""; fontSize = entry.FontSize; padding = 8; minHeight = 48; break;
			}
			if (text == null)
				return new SizeRequest(new Size(40, 40));
			var lines = text.Split('\n');
			var width = lines.Max(l => l.Length) * fontSize * 0.55 + padding;
			var rows = lines.Length;
			if (width > widthConstraint && widthConstraint > 0) {
				rows = lines.Sum(l => (int)Math.Ceiling(Math.Max(1, l.Length * fontSize * 0.55) / widthConstraint));
				width = widthConstraint;
			}
			var size = new Size(Math.Max(width, 1), Math.Max(rows * fontSize * 1.2 + padding, minHeight));
			return new SizeRequest(size, size);
		}
	}
}
