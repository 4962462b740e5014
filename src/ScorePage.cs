/*
 * Builds the scrollable score screen under a close header. It shows the score counting up to the
 * controller's value, a Kopplabunz badge only when that score is positive, ten level badges, and
 * one badge per family with its progress.
 */
using Xamarin.Forms;
namespace CalteRo
{
	public class ScorePage:ContentPage
	{
		public ScorePage ()
		{
			var levelBadges = new XMagic.XMagicView { Spacing = 15 };
			var familyBadges = new XMagic.XMagicView { Spacing = 15 };

			var currLevel = Controller.GetLevel ();
			// Levels 1 to 10 are always listed; at level 3, badges 1 to 3 are active and 4 to 10
			// inactive.
			for (int i = 1; i <= 10; i++) {
				levelBadges.Children.Add (new BattaLevelBadge (i, currLevel >= i));
			}

			var familyProgress = Controller.GetFamilyProgress ();
			// Item1 is the family name and Item2 its progress; values below 1 show as a locked
			// ring with a question mark.
			foreach (var p in familyProgress) {
				familyBadges.Children.Add (new BattaFamilyBadge(p.Item1, p.Item2));
			}

			var stack = new StackLayout {
				Padding=new Thickness(10,0),
			};

			stack.Children.Add (new BattaPageTitle ("Meng Punkten"));
			// Tablets get the smaller 36 for the score display, other devices 48.
			var titleSize = Device.Idiom == TargetIdiom.Tablet ? 36 : 48;
			var scoreboard = new BattaScore (titleSize){
				HorizontalOptions=LayoutOptions.Center
			};
			scoreboard.IncrementToScore (Controller.GetScore ());

			stack.Children.Add (new CoolLabel{ Text="Punkten" });
			stack.Children.Add (new ContentView{ HorizontalOptions=LayoutOptions.FillAndExpand,Content=scoreboard });
			var kopplaScore = Controller.GetKopplaScore ();
			// A Kopplabunz score of zero or less hides the whole section.
			if (kopplaScore > 0) {
				stack.Children.Add (new CoolLabel{ Text="Kopplabunz" });
				stack.Children.Add (new CoolLabel{ Text="Noëneen Réussiten ouni Hëllef", TextColor=Color.Gray });
				stack.Children.Add (new KopplaBadge (kopplaScore));
			}
			stack.Children.Add (new CoolLabel{ Text="Niveau" });
			stack.Children.Add (levelBadges);
			stack.Children.Add (new CoolLabel{ Text="Famill" });
			stack.Children.Add (familyBadges);
			var sv = new ScrollView { Content = stack };
			var main = new StackLayout ();
			main.Children.Add (new BattaHeaderClose());
			main.Children.Add (sv);
			main.HorizontalOptions = LayoutOptions.FillAndExpand;
			main.VerticalOptions = LayoutOptions.FillAndExpand;
			main.Spacing = 3;
			Content = main;
		}
	}
}
