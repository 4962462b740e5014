/*
 * Keeps the running app in a static field so static callers can swap its main page, either for a
 * new page or for a page showing an error message and stack trace.
 */
using System;

using Xamarin.Forms;

using Newtonsoft.Json;

namespace CalteRo
{
	public partial class App : Application
	{
		/// <summary>
		/// Set by the constructor and used by the static methods, which throw a
		/// NullReferenceException if called before any App exists.
		/// </summary>
		static App _instance = null;

		public static void SetMainPage(Page newMain)
		{
			_instance.MainPage = newMain;
		}

		public App ()
		{
			_instance = this;

			InitializeComponent ();

			// If building the first page throws, the error is saved and MainPage stays unset.
			try {
				MainPage = Controller.GetFirstPage ();
			} catch (Exception e) {
				Controller.SaveException (e);
			}
		}

		public static void ShowException(string msg, string stack)
		{
			_instance.MainPage = new ContentPage {
				Content = new Label {
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand,
					Text = msg + "\n" + stack,
					VerticalTextAlignment = TextAlignment.Center,
					LineBreakMode = LineBreakMode.WordWrap
				}
			};
		}

		protected override void OnStart ()
		{
			// Handle when your app starts
		}

		protected override void OnSleep ()
		{
			// Handle when your app sleeps
		}

		protected override void OnResume ()
		{
			// Handle when your app resumes
		}
	}
}
