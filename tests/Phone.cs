// The device for the tests: one documents folder, one content server and one running app a process,
// as on a phone; a start on a wiped folder is a first start.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Android.App;
using CalteRo;
using CalteRo.Droid;
using Newtonsoft.Json.Linq;
using Xamarin.Forms.Platform.Android;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CalteRo.Tests
{
	public static class Phone
	{
		static readonly StringBuilder output = new StringBuilder();
		public static ContentServer.StaticServer Server;

		static Phone()
		{
			var home = Path.Combine(Path.GetTempPath(), "calte-ro-tests-" + Environment.ProcessId);
			Directory.CreateDirectory(Path.Combine(home, "Documents"));
			Environment.SetEnvironmentVariable("HOME", home);
			Console.SetOut(new Tee(Console.Out));
			Server = new ContentServer.StaticServer();
		}

		public static string Documents => Constants.BasePath;
		public static string UserFile => Path.Combine(Documents, "user.json");
		public static JObject User => JObject.Parse(File.ReadAllText(UserFile));

		/// <summary>Starts the app as the phone does, in a fresh process's state; with wipe, on an empty home.</summary>
		public static void Start(bool wipe = true, Action before = null, string until = "Erem Spillen")
		{
			Settle();
			FreshProcess();
			Constants.WebServer = Server.Url;
			if (wipe) {
				Directory.Delete(Documents, true);
				Directory.CreateDirectory(Documents);
			}
			before?.Invoke();
			lock (output)
				output.Clear();
			new MainActivity().PerformCreate(null);
			WaitFor(until);
			Settle();
		}

		/// <summary>A first start, then a start on the saved game as changed here.</summary>
		public static void StartWith(Action<JObject> change, string until = "Erem Spillen")
		{
			Start();
			var user = User;
			change(user);
			File.WriteAllText(UserFile, user.ToString());
			Start(wipe: false, until: until);
		}

		static Dictionary<FieldInfo, object> initial;

		/// <summary>Puts the app's static fields back as a new process has them: values as they were, lists emptied.</summary>
		static void FreshProcess()
		{
			var types = typeof(Controller).Assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition).ToList();
			var fields = types.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				.Where(f => !f.IsLiteral && !f.IsInitOnly);
			if (initial == null) {
				types.ForEach(t => RuntimeHelpers.RunClassConstructor(t.TypeHandle));
				initial = fields.ToDictionary(f => f, f => f.GetValue(null));
			}
			foreach (var (field, value) in initial) {
				if (value is IList list)
					list.Clear();
				else
					field.SetValue(null, value);
			}
		}

		/// <summary>Lets posted work, animations and popups finish.</summary>
		public static void Settle(int ms = 300) => Thread.Sleep(ms);

		public static string Screen => PhoneScreen.Text();

		public static string WaitFor(string text, int ms = 15000) => WaitUntil(s => s.Contains(text), "\"" + text + "\"", ms);

		public static string WaitUntil(Func<string, bool> condition, string what, int ms = 15000)
		{
			var end = DateTime.Now.AddMilliseconds(ms);
			string screen;
			while (!condition(screen = Screen)) {
				if (DateTime.Now > end)
					throw new Xunit.Sdk.XunitException("The screen never showed " + what + ":\n" + screen + "\nOutput:\n" + string.Join("\n", Output.Split('\n').Where(l => !l.StartsWith("Memory") && !l.StartsWith("Progress")).TakeLast(40)));
				Thread.Sleep(50);
			}
			return screen;
		}

		public static void Tap(string text)
		{
			WaitFor(text);
			PhoneScreen.Tap(text);
			Settle();
		}

		/// <summary>Touches the first TEXT that shows below LABEL, as a finger finds a product's button.</summary>
		public static void TapAfter(string label, string text)
		{
			var lines = WaitFor(label).Split('\n').SkipWhile(l => !l.StartsWith(label + " @"));
			var line = lines.FirstOrDefault(l => l.StartsWith(text + " @")) ?? throw new Xunit.Sdk.XunitException(text + " shows nowhere below " + label + ":\n" + Screen);
			var xy = line.Substring(line.LastIndexOf('@') + 1).Split(',').Select(double.Parse).ToArray();
			PhoneScreen.Touch(xy[0] + 5, xy[1] + 5);
			Settle();
		}

		public static void WaitForDownload() => WaitUntil(_ => !Controller.isDownloading, "the download's end");

		/// <summary>An earlier version's database in the documents folder: score, level and each word's count.</summary>
		public static void MakeOldDatabase(int score, int level, params (int word, int countOK)[] counts)
		{
			using var db = new SQLite.SQLiteConnection(Path.Combine(Documents, "batta.sqlitedb"));
			db.Execute("create table BattaParameterInt (Id integer primary key, Value integer)");
			db.Execute("create table BattaTranslate (Id integer primary key, WordId integer, TranslationId integer, FamilyId integer, Img text, CountOK integer)");
			db.Execute("insert into BattaParameterInt values (?, ?)", (int)ParameterEnum.Score, score);
			db.Execute("insert into BattaParameterInt values (?, ?)", (int)ParameterEnum.Level, level);
			foreach (var (word, countOK) in counts)
				db.Execute("insert into BattaTranslate (Id, CountOK) values (?, ?)", word, countOK);
		}

		public static void Type(int entry, string text) => PhoneScreen.Type(entry, text);

		/// <summary>Touches the middle of a drawn text or image whose screen line starts with this.</summary>
		public static void Touch(string drawn, double dx = 0.5, double dy = 0.5)
		{
			var line = WaitFor("  " + drawn).Split('\n').First(l => l.StartsWith("  " + drawn));
			var numbers = line.Substring(line.LastIndexOf('@') + 1).Split(',', 'x', ' ').Select(double.Parse).ToArray();
			PhoneScreen.Touch(numbers[0] + numbers[2] * dx, numbers[1] + numbers[3] * dy);
			Settle();
		}

		/// <summary>The current word's ID, from the words saved and the word that shows.</summary>
		public static int CurrentWordId() => MainThread.Invoke(() => (int)User["words"]
			.First(w => (string)w["LU"] == Controller.GetSecondLine() && (string)w["articleLU"] == Controller.GetFirstLine())["ID"]);

		/// <summary>The screen line start of the current word's picture, or of another picture of the grid.</summary>
		public static string Picture(bool right = true)
		{
			var picture = "image " + CurrentWordId().ToString("0000") + ".png";
			return right ? picture : WaitFor(picture).Split('\n').Select(l => l.Trim()).First(l => l.StartsWith("image 0") && !l.StartsWith(picture)).Split(' ', 3)[0..2].Aggregate((a, b) => a + " " + b);
		}

		public static void OnMain(Action action) => MainThread.Invoke(action);

		public static string Output { get { lock (output) return output.ToString(); } }

		class Tee : TextWriter
		{
			readonly TextWriter inner;
			public Tee(TextWriter inner) { this.inner = inner; }
			public override Encoding Encoding => inner.Encoding;
			public override void Write(char value) { lock (output) output.Append(value); }
			public override void Write(string value) { lock (output) output.Append(value); }
			public override void WriteLine(string value) { lock (output) output.AppendLine(value); }
		}
	}
}
