/*
 * Holds app-wide static settings used by the UI and game code. These are the name, a palette whose
 * button and gray shades are derived from the two base colours, text sizes, the popup and bling
 * limits, and the documents folder path, which the static constructor resolves once.
 */
using CalteRo;
using System;
using System.Net.Http;
using Xamarin.Forms;


namespace CalteRo
{
	public static class Constants
	{
    // Present yourself
    public static string AppName = "GarviRen Vocal";
    public static string AppKey = "YOUR_APP_ID";

    // Some colors
    public static Color DarkColor = new Color(5/255.0, 182/255.0, 182/255.0, 1);
    public static Color LightColor = new Color(10/255.0, 254/255.0, 252/255.0, 1);
    /// <summary>
    /// Static field initializers run in textual order, so LightColor must stay declared above this
    /// line or it would still be the default colour here.
    /// </summary>
    public static Color BuyButtonColor = Constants.LightColor.AddLuminosity(-0.3);
    public static Color BattaGray = Color.Gray.AddLuminosity(0.3);


    // Styling
    public static double HeaderLabelSize = 14;
    public static double NormalTextSize = 10;

    // DB version
    public const int IntegratedDBBaseVersion = 3;
    public static double ScreenDensity = 1;
    public const int MaxPopup = 5000;
    public const int BlingTime = 2000;

    // System
    public static readonly String BasePath;
    static Constants() {
      BasePath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

    }
    public static String WebServer = "http://app-server.example/ftpapp/webroot/ROOT/BattaServe/";
  }
}
