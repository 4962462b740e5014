// Stand-in for the Android host (Mono.Android): the activity, its assets and resources, bundles and
// intents, the attributes, and the main thread. No Android runs here; this lets the app's code run.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.App
{
	public enum Result { Canceled = 0, Ok = -1 }

	[AttributeUsage(AttributeTargets.Class)]
	public class ActivityAttribute : Attribute
	{
		public string Label { get; set; }
		public string Icon { get; set; }
		public string Theme { get; set; }
		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Activity : Context
	{
		public AssetManager Assets { get; } = new AssetManager();
		public Resources Resources { get; } = new Resources();
		public ScreenOrientation RequestedOrientation { get; set; }

		/// <summary>What the system does to start the activity: OnCreate on the main thread.</summary>
		public void PerformCreate(Bundle bundle) => MainThread.Invoke(() => OnCreate(bundle));

		protected virtual void OnCreate(Bundle bundle) { }
		protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
		public virtual void OnBackPressed() { }
	}

	/// <summary>The app's main thread: one thread whose SynchronizationContext runs posted work in order.</summary>
	public static class MainThread
	{
		static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
		static readonly Thread thread;
		public static readonly SynchronizationContext Context = new LoopContext();

		static MainThread()
		{
			thread = new Thread(Loop) { IsBackground = true, Name = "main" };
			thread.Start();
		}

		static void Loop()
		{
			SynchronizationContext.SetSynchronizationContext(Context);
			foreach (var action in queue.GetConsumingEnumerable()) {
				try { action(); }
				catch (Exception e) { Console.WriteLine("Unhandled exception on the main thread: " + e); }
			}
		}

		public static bool IsCurrent => Thread.CurrentThread == thread;

		public static void Post(Action action) => queue.Add(action);

		public static T Invoke<T>(Func<T> func)
		{
			if (IsCurrent)
				return func();
			var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
			Post(() => {
				try { done.SetResult(func()); }
				catch (Exception e) { done.SetException(e); }
			});
			return done.Task.GetAwaiter().GetResult();
		}

		public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

		class LoopContext : SynchronizationContext
		{
			public override void Post(SendOrPostCallback d, object state) => queue.Add(() => d(state));
			public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
			public override SynchronizationContext CreateCopy() => this;
		}
	}
}

namespace Android.Content
{
	public class Context { }
	public class Intent { }
}

namespace Android.Content.PM
{
	[Flags]
	public enum ConfigChanges { Orientation = 0x80, ScreenSize = 0x400 }
	public enum ScreenOrientation { SensorPortrait = 7 }
}

namespace Android.Content.Res
{
	/// <summary>The assets folder copied beside the program.</summary>
	public class AssetManager
	{
		/// <summary>
		/// Reads from the Assets folder beside the program, while Android reads the assets packed
		/// into the app.
		/// </summary>
		public Stream Open(string fileName) => File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Assets", fileName));
	}

	public class Resources
	{
		public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics();
	}
}

namespace Android.Util
{
	public class DisplayMetrics
	{
		/// <summary>
		/// Density is fixed at 2 here, while on Android it comes from the device's screen.
		/// </summary>
		public float Density { get; } = 2;
	}
}

namespace Android.OS
{
	public class Bundle
	{
		/// <summary>
		/// Only strings are kept here, while an Android Bundle holds values of many types.
		/// </summary>
		readonly Dictionary<string, string> strings = new Dictionary<string, string>();
		public void PutString(string key, string value) => strings[key] = value;
		public string GetString(string key) => strings.TryGetValue(key, out var value) ? value : null;
	}
}

namespace Java.Lang
{
	public class Object { }
	public class Exception : System.Exception { }
}
