/*
 * Builds the game screen as a score header stacked above the game zone, and calls Controller.Init
 * only after both exist. The page last built is kept in a static field, so the static helpers
 * (Refresh, popups, help, replay, hint, solve) forward to that instance and need a page to exist
 * first. Refresh updates the header, then does one of two things: if Controller says a puzzle is
 * due, it hides the zone and opens the puzzle modal; otherwise it shows the zone and, if a word
 * change is pending, loads the new grid, word and sound.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CalteRo {
  public class GamePage : ContentPage {
    static GamePage _instance;
    private BattaHeaderScore score;
    private GameZone zone;
    public GamePage() {
      _instance = this;
      BackgroundColor = Constants.BattaGray;
      score = new BattaHeaderScore();
      zone = new GameZone();
      StackLayout holder = new StackLayout();
      holder.Children.Add(score);
      holder.Children.Add(zone);
      holder.HorizontalOptions = LayoutOptions.FillAndExpand;
      holder.VerticalOptions = LayoutOptions.FillAndExpand;
      holder.Spacing = 3;
      Content = holder;
      Controller.Init();
		}
		protected override void OnAppearing() {
      // The continuation runs on the UI synchronization context because it updates header views
      // half a second after the page appears.
      Task.Delay(500).ContinueWith(t => _instance.score.Refresh(), TaskScheduler.FromCurrentSynchronizationContext());

      // Ask (and buy) long term user rights
      Task.Delay(1000).ContinueWith(async t => {
        if (await Controller.ShouldBuyLongterm()) {
          Device.BeginInvokeOnMainThread(async () => {
            if (await DisplayAlert("Long term user", "You were a previous user of GarviRen Vocal, and you can restore your previous benefits (Voices) for free. Would you like to get the free Vocal package?", "Get for 0€", "Cancel")) {
              await Controller.BuyLongterm();
              Refresh();
            }
          });
        }
      });
    }
    /// <summary>
    /// The flag is OR-ed in by Refresh and cleared only when a word is actually loaded. If a
    /// Refresh ends in the puzzle, a later Refresh(false) still loads the new word.
    /// </summary>
    private static bool mustStillChangeWord = false;
		public static void PopModal() {
      _instance.Navigation.PopModalAsync();
    }
    public static void Refresh(Boolean withNewWord = true) {
      _instance.score.Refresh();
      mustStillChangeWord |= withNewWord;
      if (_instance.CheckSubGameState()) {
        _instance.zone.Hide();
        _instance.zone.CleanUp();
        return;
      }
      _instance.zone.Show();
      if (mustStillChangeWord) {
        mustStillChangeWord = false;
        GC.Collect(1);
        _instance.AsyncPlaySound();
        _instance.zone.SetGrid(Controller.GetImgList());
        _instance.zone.SetWord(Controller.GetFirstLine(), Controller.GetSecondLine());
      } else {
        _instance.zone.CleanUp();
      }
    }

    /// <summary>
    /// Fire-and-forget: it waits in 50 ms steps until the zone is ready, then plays the sound on
    /// the main thread, so the sound is not started before the new grid is in place.
    /// </summary>
    async void AsyncPlaySound() {
      while (!zone.isReady()) {
        await Task.Delay(50);
      }
      Device.BeginInvokeOnMainThread(() => {
        Controller.PlaySound(false);
      });
    }
    /// <summary>
    /// Same wait as the sound, in 200 ms steps, before pushing the puzzle page modally.
    /// </summary>
    async void AsyncPuzzlePage() {
      while (!zone.isReady()) {
        await Task.Delay(200);
      }
      Device.BeginInvokeOnMainThread(() => {
        Navigation.PushModalAsync(new PuzzlePage());
      });
    }
    private bool CheckSubGameState() {
      if (Controller.MustPlayPuzzle()) {
        AsyncPuzzlePage();
        return true;
      }
      return false;
    }

    public static void ShowPopup(GamePopup inPopup) {
      _instance.zone.ShowPopup(inPopup);
    }
    public static void ShowBlingBling(GameBling inBling) {
      _instance.zone.ShowBlingBling(inBling);
    }
    public static void ShowHelp() {
      _instance.zone.ShowHelp();
    }
    public static void Replay() {
      _instance.zone.Replay();
    }
    public static void SetSolve(int index) {
      _instance.zone.SetSolve(index);
    }
    public static void SetHint(String hint) {
      _instance.zone.SetHint(hint);
    }
	}
}
