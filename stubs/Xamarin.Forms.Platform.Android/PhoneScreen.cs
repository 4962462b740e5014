// Stand-in for the device's screen, the part of Xamarin.Forms.Platform.Android that shows the
// application: it lays pages out on a phone-sized screen, sends them OnAppearing and OnDisappearing,
// answers modal navigation, shows alerts, draws NControl views once a frame, and takes the device
// actions of the example and the tests: the screen as text, tap by text, touch at x,y, type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using NControl.Abstractions;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
	public static class PhoneScreen
	{
		/// <summary>
		/// The screen has a fixed size here, while a device's screen size comes from its hardware.
		/// </summary>
		public const double Width = 360, Height = 640;

		static Application application;
		static Page visible;
		static readonly List<Page> modals = new List<Page>();
		static readonly List<AlertArguments> alerts = new List<AlertArguments>();
		static readonly HashSet<NControlView> dirty = new HashSet<NControlView>();
		static readonly HashSet<Page> prepared = new HashSet<Page>();
		static readonly object subscriber = new object();
		static Timer frames;
		static int framePending;

		static Page Current => modals.Count > 0 ? modals[modals.Count - 1] : application?.MainPage;

		internal static void Show(Application app)
		{
			if (application == null) {
				MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, alert) => alerts.Add(alert));
				// Frames come every 20 ms from a timer here, while Android paces them to the
				// display's refresh.
				frames = new Timer(_ => {
					if (Interlocked.Exchange(ref framePending, 1) == 0)
						MainThread.Post(Frame);
				}, null, 0, 20);
			}
			application = app;
			visible = null;
			modals.Clear();
			alerts.Clear();
			app.NavigationProxy.Inner = new Navigator(app);
			app.PropertyChanged += (sender, e) => {
				if (sender == application && e.PropertyName == nameof(Application.MainPage)) {
					modals.Clear();
					ShowPage(Current);
				}
			};
			ShowPage(Current);
		}

		static void ShowPage(Page page)
		{
			if (page == visible)
				return;
			var old = visible;
			visible = page;
			old?.SendDisappearing();
			if (page == null)
				return;
			if (prepared.Add(page)) {
				Enable(page);
				page.DescendantAdded += (sender, e) => Enable(e.Element);
			}
			page.Layout(new Rectangle(0, 0, Width, Height));
			page.SendAppearing();
		}

		static void Enable(Element element)
		{
			if (element is VisualElement visual)
				visual.IsPlatformEnabled = true;
			foreach (var child in ((IElementController)element).LogicalChildren)
				Enable(child);
		}

		/// <summary>The modal navigation of one application; a closed application's pages no longer navigate.</summary>
		class Navigator : INavigation
		{
			readonly Application app;
			public Navigator(Application app) { this.app = app; }

			public IReadOnlyList<Page> ModalStack => modals.ToList();
			public IReadOnlyList<Page> NavigationStack => new List<Page>();

			public Task PushModalAsync(Page page) => PushModalAsync(page, true);
			/// <summary>
			/// The animated flag is ignored: the page shows at once, and the returned task is
			/// already complete.
			/// </summary>
			public Task PushModalAsync(Page page, bool animated)
			{
				if (app != application)
					return Task.CompletedTask;
				modals.Add(page);
				ShowPage(page);
				return Task.CompletedTask;
			}

			public Task<Page> PopModalAsync() => PopModalAsync(true);
			public Task<Page> PopModalAsync(bool animated)
			{
				if (app != application)
					return Task.FromResult<Page>(null);
				var page = modals[modals.Count - 1];
				modals.RemoveAt(modals.Count - 1);
				ShowPage(Current);
				return Task.FromResult(page);
			}

			public void InsertPageBefore(Page page, Page before) => throw new NotSupportedException();
			public Task<Page> PopAsync() => throw new NotSupportedException();
			public Task<Page> PopAsync(bool animated) => throw new NotSupportedException();
			public Task PopToRootAsync() => throw new NotSupportedException();
			public Task PopToRootAsync(bool animated) => throw new NotSupportedException();
			public Task PushAsync(Page page) => throw new NotSupportedException();
			public Task PushAsync(Page page, bool animated) => throw new NotSupportedException();
			public void RemovePage(Page page) => throw new NotSupportedException();
		}

		internal static void Invalidate(NControlView view)
		{
			lock (dirty)
				dirty.Add(view);
		}

		/// <summary>One frame on the main thread: the animation ticker, then each invalidated NControl view that shows.</summary>
		static void Frame()
		{
			framePending = 0;
			try {
				if (FrameTicker.Instance?.Running == true)
					FrameTicker.Instance.Signal();
			} catch (Exception e) {
				Console.WriteLine("Animation: " + e);
			}
			List<NControlView> views;
			lock (dirty)
				views = dirty.Where(v => v.Width > 0 && v.Height > 0 && PageOf(v) == visible).ToList();
			foreach (var view in views) {
				lock (dirty)
					dirty.Remove(view);
				var canvas = new NGraphics.RecordingCanvas(new NGraphics.Size(view.Width, view.Height));
				try {
					view.Draw(canvas, new NGraphics.Rect(0, 0, view.Width, view.Height));
				} catch (Exception e) {
					Console.WriteLine("Draw " + view.GetType().Name + ": " + e);
				}
				view.Drawn = canvas.Record;
			}
		}

		static Page PageOf(Element element)
		{
			while (element != null && !(element is Page))
				element = element.Parent;
			return (Page)element;
		}

		/// <summary>The elements that show, in tree order, with where they are on the screen.</summary>
		static IEnumerable<(VisualElement view, double x, double y)> Shown(Element element, double x = 0, double y = 0)
		{
			if (element is VisualElement view) {
				if (!view.IsVisible || view.Opacity <= 0)
					yield break;
				x += view.X + view.TranslationX;
				y += view.Y + view.TranslationY;
				yield return (view, x, y);
			}
			foreach (var child in ((IElementController)element).LogicalChildren)
				foreach (var shown in Shown(child, x, y))
					yield return shown;
		}

		static string TextOf(VisualElement view) => view switch {
			Button button => button.Text,
			Label label => label.Text?.Trim(),
			_ => null
		};

		static bool TakesNoTap(Element element)
		{
			for (; element != null; element = element.Parent)
				if (element is VisualElement v && (v.InputTransparent || !v.IsEnabled))
					return true;
			return false;
		}

		/// <summary>The screen as text: labels, [buttons], [entry N: text], each @ where it is, what drawn views show, then an alert.</summary>
		public static string Text() => MainThread.Invoke(() => {
			var text = new StringBuilder();
			int entries = 0;
			if (visible != null) {
				visible.Layout(new Rectangle(0, 0, Width, Height));
				foreach (var (view, x, y) in Shown(visible)) {
					var at = $" @{x:0},{y:0}";
					switch (view) {
					case Button button: text.AppendLine("[" + button.Text + "]" + at); break;
					case Entry entry: text.AppendLine("[entry " + ++entries + ": " + (entry.IsPassword ? new string('*', entry.Text?.Length ?? 0) : entry.Text) + "]" + at); break;
					case Label label when !string.IsNullOrWhiteSpace(label.Text): text.AppendLine(label.Text.Trim() + at); break;
					case NControlView drawn:
						foreach (var item in drawn.Drawn) {
							var f = item.Frame;
							item.Frame = new NGraphics.Rect(f.X + x, f.Y + y, f.Width, f.Height);
							text.AppendLine("  " + item);
							item.Frame = f;
						}
						break;
					}
				}
			}
			foreach (var alert in alerts.Take(1))
				text.AppendLine("ALERT " + alert.Title + ": " + alert.Message + (alert.Accept != null ? " [" + alert.Accept + "]" : "") + " [" + alert.Cancel + "]");
			return text.ToString();
		});

		/// <summary>Taps what shows this text: an alert's button, else a label or button; the nearest Button or tap recognizer up the tree gets it.</summary>
		public static void Tap(string text) => MainThread.Invoke(() => {
			if (alerts.Count > 0) {
				var alert = alerts[0];
				if (text != alert.Accept && text != alert.Cancel)
					throw new InvalidOperationException("An alert shows: " + alert.Title);
				alerts.RemoveAt(0);
				alert.SetResult(text == alert.Accept);
				return;
			}
			var matches = visible == null ? new List<VisualElement>() : Shown(visible).Select(s => s.view).Where(v => TextOf(v) == text).ToList();
			if (matches.Count == 0)
				throw new InvalidOperationException("Nothing on the screen shows \"" + text + "\"");
			var target = matches.FirstOrDefault(v => !TakesNoTap(v)) ?? throw new InvalidOperationException("\"" + text + "\" takes no tap");
			if (!TapUp(target))
				throw new InvalidOperationException("Nothing takes a tap on \"" + text + "\"");
		});

		static bool TapUp(Element element)
		{
			for (; element != null && !(element is Page); element = element.Parent) {
				if (element is Button button) {
					button.SendClicked();
					return true;
				}
				if (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is TapGestureRecognizer tap) {
					tap.SendTapped(view);
					return true;
				}
			}
			return false;
		}

		/// <summary>Touches the screen at x,y: the view there takes it as a tap, or the drawn view under it as TouchesBegan then TouchesEnded.</summary>
		public static void Touch(double x, double y) => MainThread.Invoke(() => {
			if (alerts.Count > 0)
				throw new InvalidOperationException("An alert shows: " + alerts[0].Title);
			var hit = Shown(visible).LastOrDefault(s => x >= s.x && y >= s.y && x < s.x + s.view.Width && y < s.y + s.view.Height && !TakesNoTap(s.view));
			for (Element element = hit.view; element != null && !(element is Page); element = element.Parent) {
				if (element is NControlView drawn) {
					var origin = Shown(visible).First(s => s.view == drawn);
					var points = new[] { new NGraphics.Point(x - origin.x, y - origin.y) };
					if (drawn.TouchesBegan(points))
						drawn.TouchesEnded(points);
					return;
				}
				if (element is Button || (element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())) {
					TapUp(element);
					return;
				}
			}
		});

		/// <summary>Types into the n-th Entry that shows, counted from 1.</summary>
		public static void Type(int n, string text) => MainThread.Invoke(() => {
			var entry = Shown(visible).Select(s => s.view).OfType<Entry>().ElementAtOrDefault(n - 1)
				?? throw new InvalidOperationException("No entry " + n + " shows");
			entry.Text = text;
		});
	}
}
