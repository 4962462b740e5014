/*
 * Builds the header row of menu, level, score, help and replay controls, and keeps the level and
 * progress displays in step with Controller. The controls sit in the odd columns of an
 * eleven-column grid. The even columns are 5-unit margins at the edges and star spacers between,
 * weighted 1, 2, 2, 1. Because of these weights, the gaps around the middle score control are
 * twice as wide as the outer ones. Refresh pulls score, level and progress from Controller, and
 * level and progress are only re-set when the value changed.
 */
using XQuickIcon;
using Xamarin.Forms;

namespace CalteRo {
	public class BattaHeaderScore : BattaHeader {
    private BattaScore myScoreboard;
    private Label myLevelIndicator;
    private BattaProgress myProgress;
    /// <summary>
    /// Starting at -1 means the first call with any other value updates the display.
    /// </summary>
    int displayedLevel = -1;
    double displayedProgress = -1;
    double baseSize;
    public BattaHeaderScore() {
      // Phones get the larger size: 48 on a phone, 36 on a tablet.
      baseSize = (Device.Idiom == TargetIdiom.Tablet ? 36 : 48);
      myScoreboard = new BattaScore(baseSize);
      Grid holder = new Grid() {
        HorizontalOptions = LayoutOptions.FillAndExpand,
        VerticalOptions = LayoutOptions.Start,
      };

      Content = holder;
      // Grid.Children.Add(view, column, row)

      holder.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5)});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto}); // 1
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto}); // 3
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star)});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto}); // 5
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star)});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto}); // 7
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star});
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto}); // 9
      holder.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(5)});

      // The icon is 90% of the button, truncated to an int: 48 gives 43.
      BattaRoundButton btnShowMenu = new BattaRoundButton(new XQIcon((int)(baseSize-(0.1*baseSize)), "FontAwesome", 61641, Constants.DarkColor), baseSize, Constants.LightColor, Constants.LightColor, Constants.BattaGray);
      BattaOptionalLabel holderShowMenu = new BattaOptionalLabel(btnShowMenu, "Menü");
      holderShowMenu.Clicked += (sender, e) => {Navigation.PushModalAsync(new MenuPage());};
      holder.Children.Add(holderShowMenu, 1, 0);

      myLevelIndicator = new Label {
        Text = "",
        FontSize = baseSize/2,
        TextColor = Constants.DarkColor,
        HorizontalOptions = LayoutOptions.Fill,
        HorizontalTextAlignment = TextAlignment.Center,
        VerticalOptions = LayoutOptions.Fill,
        VerticalTextAlignment = TextAlignment.Center
      };
      myProgress = new BattaProgress(myLevelIndicator, baseSize, 0, Constants.LightColor, Constants.LightColor, Constants.BattaGray);
      BattaOptionalLabel holderProgress = new BattaOptionalLabel(myProgress, "Niveau");
      holder.Children.Add(holderProgress, 3, 0);
      // The level and score controls both open the same score page.
      holderProgress.Clicked += (sender, e) => {Navigation.PushModalAsync(new ScorePage());};

      BattaOptionalLabel holderScoreboard = new BattaOptionalLabel(myScoreboard, "Punkten");
      holderScoreboard.Clicked += (sender, e) => {Navigation.PushModalAsync(new ScorePage());};
      holder.Children.Add(holderScoreboard, 5, 0);

      BattaRoundButton btnHelp = new BattaRoundButton(new XQIcon((int)(baseSize-(0.1*baseSize)), "FontAwesome", 61737, Constants.DarkColor), baseSize, Constants.LightColor, Constants.LightColor, Constants.BattaGray);
      BattaOptionalLabel holderHelp = new BattaOptionalLabel(btnHelp, "Hëllef");
      holderHelp.Clicked += (sender, e) => {GamePage.ShowHelp();};
      holder.Children.Add(holderHelp, 7, 0);

      // The replay icon is drawn at 80% of the button instead: 48 gives 38.
      BattaRoundButton btnReplay = new BattaRoundButton(new XQIcon((int)(baseSize-(0.2*baseSize)), "FontAwesome", 61515, Constants.DarkColor), baseSize, Constants.LightColor, Constants.LightColor, Constants.BattaGray);
      BattaOptionalLabel holderReplay = new BattaOptionalLabel(btnReplay, "Erem Spillen");
      holderReplay.Clicked += (sender, e) => {Controller.Replay();};
      holder.Children.Add(holderReplay, 9, 0);
    }

    public void SetLevel(int newLevel) {
      if (newLevel != displayedLevel) {
        Device.BeginInvokeOnMainThread(() => {
          // The stored value is written inside the main-thread action together with the label, so
          // the two change at the same moment.
          displayedLevel = newLevel;
          myLevelIndicator.Text = displayedLevel.ToString();
        }
        );
      }
    }
    public void SetProgress(double newProgress) {
      if (newProgress != displayedProgress) {
        Device.BeginInvokeOnMainThread(() => {
          displayedProgress = newProgress;
          myProgress.SetProgress(displayedProgress);
        }
        );
      }
    }

    public void Refresh() {
      // The score is handed to IncrementToScore instead of being set directly, and it has no
      // change check like level and progress have.
      myScoreboard.IncrementToScore(Controller.GetScore());
      SetLevel(Controller.GetLevel());
      SetProgress(Controller.GetProgress());
    }
  }
}
