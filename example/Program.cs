// Plays the phone's part: starts the content server, makes DATA the app's home, starts MainActivity
// on the main thread, then reads device actions from standard input and prints the screen after each:
//   tap TEXT | touch X Y | type N TEXT | wait MS
// The app's log (its Console output) goes to standard error, as a phone's goes to its system log.
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using CalteRo;
using CalteRo.Droid;
using Xamarin.Forms.Platform.Android;

if (args.Length != 1) {
	Console.Error.WriteLine("usage: dotnet run --project example -- DATA");
	return 2;
}
var screen = Console.Out;
Console.SetOut(Console.Error);
var home = Path.GetFullPath(args[0]);
Directory.CreateDirectory(Path.Combine(home, "Documents"));
Environment.SetEnvironmentVariable("HOME", home);

using var server = new ContentServer.StaticServer();
Constants.WebServer = server.Url;

new MainActivity().PerformCreate(null);
Thread.Sleep(300);
Print();

string line;
while ((line = Console.ReadLine()) != null) {
	var words = line.Trim().Split(' ', 2);
	try {
		switch (words[0]) {
		case "tap": PhoneScreen.Tap(words[1]); break;
		case "touch":
			var xy = words[1].Split(' ');
			PhoneScreen.Touch(double.Parse(xy[0], CultureInfo.InvariantCulture), double.Parse(xy[1], CultureInfo.InvariantCulture));
			break;
		case "type":
			var text = words[1].Split(' ', 2);
			PhoneScreen.Type(int.Parse(text[0]), text.Length > 1 ? text[1] : "");
			break;
		case "wait": Thread.Sleep(int.Parse(words[1])); break;
		case "": continue;
		default: screen.WriteLine("Device actions: tap TEXT, touch X Y, type N TEXT, wait MS"); continue;
		}
	} catch (Exception e) when (e is InvalidOperationException || e is FormatException || e is IndexOutOfRangeException) {
		screen.WriteLine("Device: " + e.Message);
	}
	Thread.Sleep(400);
	Print();
}
return 0;

void Print() => screen.WriteLine("----- screen -----\n" + PhoneScreen.Text() + "------------------");
