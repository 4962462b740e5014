/*
 * Android entry activity that unpacks two bundled assets, starts Xamarin.Forms, records screen
 * density and loads the shared App. Activity results go to in-app billing and then to the active
 * Facebook session. Sharing is two-step: ShareOnFacebook stores the post text in static fields,
 * then either posts through an open session or opens one, and MyStatusCallback calls Post once the
 * session is open.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Content.Res;
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Plugin.InAppBilling;
using Xamarin.Facebook;
using Xamarin.Facebook.XAndroid;
using System.IO;

namespace CalteRo.Droid
{
	[Activity(Label = "GarviRen Vocal", Icon = "@drawable/icon", Theme="@style/MyTheme", ConfigurationChanges=Android.Content.PM.ConfigChanges.Orientation | Android.Content.PM.ConfigChanges.ScreenSize)]
	public class MainActivity : FormsAppCompatActivity
	{
		protected override void OnCreate (Bundle bundle)
		{
			TabLayoutResource = Resource.Layout.Tabbar;
			ToolbarResource = Resource.Layout.Toolbar;

			// Each asset is copied into a Files folder under Constants.BasePath only when the file
			// is missing there, so a file already on disk is never replaced by a newer asset.
			UnAssetize ("progress.png");
			UnAssetize ("base.tgz");

			base.OnCreate (bundle);

			Xamarin.Forms.Forms.Init (this, bundle);
			Constants.ScreenDensity = Resources.DisplayMetrics.Density;
			LoadApplication (new App ());

			// Only tablets are locked, to either portrait direction via the sensor; other idioms
			// are left unchanged.
			if (Xamarin.Forms.Device.Idiom == Xamarin.Forms.TargetIdiom.Tablet)
				RequestedOrientation = Android.Content.PM.ScreenOrientation.SensorPortrait;
		}

		protected override void OnActivityResult (int requestCode, Result resultCode, Intent data)
		{
			base.OnActivityResult (requestCode, resultCode, data);
			InAppBillingImplementation.HandleActivityResult (requestCode, resultCode, data);

			try
			{
				// Any exception from the session call is discarded.
				Session.ActiveSession.OnActivityResult (this, requestCode, (int)resultCode, data);
			}
			catch { }
		}

		/// <summary>
		/// Overriding without calling the base gives the hardware back button no effect on this
		/// activity.
		/// </summary>
		public override void OnBackPressed()
		{
			//do nothing
		}

		void UnAssetize (string item)
		{
			string path = Path.Combine (Constants.BasePath, "Files");
			Directory.CreateDirectory (path);

			string filePath = Path.Combine (path, item);
			if (!File.Exists (filePath)) {
				using (var stream = this.Assets.Open (item)) {
					using (var filestream = File.OpenWrite (filePath)) {
						stream.CopyTo (filestream);
						stream.Close ();
						filestream.Close ();
					}
				}
			}
		}

		public static String FBCaption;
		public static String FBImg;
		public static String FBText;
		public static String FBAppName;
		public static String FBAppKey;

		/// <summary>
		/// Post reads only these static fields, because it is also reached from the session
		/// callback, which receives nothing but the session.
		/// </summary>
		public static void ShareOnFacebook (String inCaption, String inText, String inImg, String inAppName, String inAppKey)
		{
			FBCaption = inCaption;
			FBImg = inImg;
			FBText = inText;
			FBAppName = inAppName;
			FBAppKey = inAppKey;

			if (Session.ActiveSession == null || !Session.ActiveSession.IsOpened) {
				Session.OpenActiveSession(Xamarin.Forms.Forms.Context as Activity, true, new MyStatusCallback());
			} else {
				Post (Session.ActiveSession);
			}
		}

		public static void Post(Session session)
		{
			var activity = Xamarin.Forms.Forms.Context as Activity;
			Bundle bundle = new Bundle ();
			bundle.PutString ("caption", FBText);
			bundle.PutString ("message", FBCaption);
            if (FBImg != null)
    			bundle.PutString ("picture", Constants.WebServer + FBImg.Replace ("ë", "e").Replace ("é", "e"));

			var facebook = new Facebook ("YOUR_FACEBOOK_APP_ID");

			facebook.Dialog (activity, "feed", bundle, null);
		}
	}

	class MyStatusCallback : Java.Lang.Object, Session.IStatusCallback
	{
		public void Call(Session session, SessionState state, Java.Lang.Exception exception)
		{
			// Other session states, including failures, are ignored, so nothing is posted until
			// the session opens.
			if (session.IsOpened) {
				MainActivity.Post (session);
			}
		}
	}

	class RequestCallback : Java.Lang.Object, Request.ICallback
	{
		Action<Response> action;

		public RequestCallback (Action<Response> action)
		{
			this.action = action;
		}

		public void OnCompleted(Xamarin.Facebook.Response response)
		{
			action(response);
		}
	}
}
