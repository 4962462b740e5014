using Xamarin.Forms;
namespace CalteRo
{
	public class ScorePage:ContentPage
	{
		public ScorePage ()
		{
			var badges = new XMagic.XMagicView { Spacing = 15 };
			var badges2 = new XMagic.XMagicView { Spacing = 15 };

			var currLevel = Controller.GetLevel ();
			for (int i = 1; i <= 10; i++) {
				badges.Children.Add (new BattaLevelBadge (i, currLevel >= i));
			}

			var prog = Controller.GetFamilyProgress ();
			foreach (var p in prog) {
				badges2.Children.Add (new BattaFamilyBadge(p.Item1, p.Item2));
			}

			var s2 = new StackLayout {
				Padding=new Thickness(10,0),
			};

			s2.Children.Add (new BattaPageTitle ("Meng Punkten"));
			var titleSize = Device.Idiom == TargetIdiom.Tablet ? 36 : 48;
			var label = new BattaScore (titleSize){
				HorizontalOptions=LayoutOptions.Center
			};
			label.IncrementToScore (Controller.GetScore ());

			s2.Children.Add (new CoolLabel{ Text="Punkten" });
			s2.Children.Add (new ContentView{ HorizontalOptions=LayoutOptions.FillAndExpand,Content=label });
			var ks = Controller.GetKopplaScore ();
			if (ks > 0) {
				s2.Children.Add (new CoolLabel{ Text="Kopplabunz" });
				s2.Children.Add (new CoolLabel{ Text="Noëneen Réussiten ouni Hëllef", TextColor=Color.Gray });
				s2.Children.Add (new KopplaBadge (ks));
			}
			s2.Children.Add (new CoolLabel{ Text="Niveau" });
			s2.Children.Add (badges);
			s2.Children.Add (new CoolLabel{ Text="Famill" });
			s2.Children.Add (badges2);
			var sv = new ScrollView { Content = s2 };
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
