// Stand-in for the Facebook SDK binding, a sign-in and share service: a session opens at once as a
// signed-in user and calls back; a dialog prints the feed post that it would show.
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Xamarin.Facebook
{
	public enum SessionState { Opened }

	public class Response { }

	public class Request
	{
		public interface ICallback
		{
			void OnCompleted(Response response);
		}
	}

	public class Session
	{
		public interface IStatusCallback
		{
			void Call(Session session, SessionState state, Java.Lang.Exception exception);
		}

		public static Session ActiveSession { get; private set; }
		public bool IsOpened { get; private set; }

		public static Session OpenActiveSession(Activity activity, bool allowLoginUI, IStatusCallback callback)
		{
			ActiveSession = new Session { IsOpened = true };
			callback.Call(ActiveSession, SessionState.Opened, null);
			return ActiveSession;
		}

		public bool OnActivityResult(Activity activity, int requestCode, int resultCode, Intent data) => true;
	}
}

namespace Xamarin.Facebook.XAndroid
{
	public class Facebook
	{
		readonly string appId;

		public Facebook(string appId) { this.appId = appId; }

		public void Dialog(Context context, string action, Bundle parameters, object listener)
		{
			Console.WriteLine("Facebook " + action + ": message=" + parameters.GetString("message") + "; caption=" + parameters.GetString("caption") + "; picture=" + parameters.GetString("picture"));
		}
	}
}
