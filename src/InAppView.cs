/*
 * Lists purchasable products and drives buying, restoring, updating and deleting them. After a
 * delay, InitData checks whether payments are possible and refreshes the product data.
 * GenerateDisplay then shows a wait message, polls until SoldProducts is set, and rebuilds the
 * list with a restore button and one ProductView per product. Buy, Update and Delete disable the
 * view and end with GenerateDisplay, whose rebuild re-enables it.
 */
using Xamarin.Forms;
using System;
using System.Linq;
using Plugin.InAppBilling;
using System.Threading.Tasks;
using Plugin.InAppBilling.Abstractions;
using XShape;
using Newtonsoft.Json;

namespace CalteRo
{
	public class InAppView:ContentView
	{
		Page referencePage;
		StackLayout PurchaseHolder;

		public InAppView ()
		{
			
		
			BackgroundColor = Color.White;
			HorizontalOptions = LayoutOptions.FillAndExpand;
			VerticalOptions = LayoutOptions.FillAndExpand;

			Content = new ScrollView () {
				Content = PurchaseHolder = new StackLayout () {
					Padding = new Thickness (0, 0, 0, 30),
					Spacing = 0 
				}
			};
			// InitData reads Navigation.ModalStack, so it runs after a 200 ms delay on the UI
			// context rather than in the constructor.
			Task.Delay (200).ContinueWith ((t) => InitData (), TaskScheduler.FromCurrentSynchronizationContext ());


	

		}






		async Task InitData ()
		{
			
			// The topmost modal page is kept and used for alerts and for popping the flow.
			referencePage = Navigation.ModalStack.Last ();
			var canpay = await InAppController.Instance.CanMakePayements ();
			if (!canpay) {
				await referencePage.DisplayAlert ("InApp", "InApp purchases are disabled", "OK");
				referencePage.Navigation.PopModalAsync ();
			} else {
				await InAppController.Instance.RefreshData ();
				GenerateDisplay ();
			}
		}



		async void GenerateDisplay ()
		{
			PleaseWait ();
			// Polls once a second with no timeout; the wait message stays up while SoldProducts is
			// null.
			while (InAppController.Instance.SoldProducts == null) {
				await Task.Delay (1000);
			}
			Device.BeginInvokeOnMainThread (() => {
				PurchaseHolder.Children.Clear ();
				PurchaseHolder.Children.Add (new BattaPageTitle ("In App Purchase"));
				var restore = new StackLayout () {
					Padding = 5
				};
				var restorebutton = new BuyButton () {
					Text = "Restore",
					HorizontalOptions = LayoutOptions.End
				};
				restore.Children.Add (restorebutton);
				PurchaseHolder.Children.Add (restore);
				restorebutton.Clicked += (sender, e) => {
					InAppController.Instance.Restore ();
					// Restore pushes a loading page and passes GenerateDisplay to it.
					Navigation.PushModalAsync (new LoadingPage (true, GenerateDisplay));
				};

				foreach (var product in InAppController.Instance.SoldProducts) {
					PurchaseHolder.Children.Add (new ProductView (product, this));
				}
				// Re-enables the view that Buy, Update or Delete disabled.
				IsEnabled = true;
			});

		}



		public void Delete (InAppBillingProduct p)
		{
			IsEnabled = false;
			// Removing ".free" maps a product id to the code Controller uses; "a.b.free" becomes
			// "a.b".
			string code = p.ProductId.Replace (".free", "");
			Controller.DeleteProduct (code);
			GenerateDisplay ();
		}



		public async void Update (InAppBillingProduct p)
		{
			IsEnabled = false;
			PleaseWait ();
			LaunchDownload (p);
			GenerateDisplay ();
		}

		void LaunchDownload (InAppBillingProduct p)
		{
			string code = p.ProductId.Replace (".free", "");


			Controller.LaunchDownload (code);
			Navigation.PushModalAsync (new LoadingPage (true, GenerateDisplay));
		}

		public async void Buy (InAppBillingProduct p)
		{
			IsEnabled = false;
			PleaseWait ();
			var bought =  	await InAppController.Instance.Buy (p.ProductId);
			// A refused purchase shows an alert, pops the modal page and returns without
			// downloading.
			if (!bought) {
				await referencePage.DisplayAlert ("InApp", "InApp purchase was cancelled", "OK");
				referencePage.Navigation.PopModalAsync ();
				return;
			}
			LaunchDownload (p);







			GenerateDisplay ();
		}

		void PleaseWait ()
		{
			Device.BeginInvokeOnMainThread (() => {
				PurchaseHolder.Children.Clear ();
				PurchaseHolder.Children.Add (new Label () {
					Text = "Please wait...",
					HorizontalOptions = LayoutOptions.Fill,
					VerticalOptions = LayoutOptions.FillAndExpand,
					HeightRequest = Math.Max (100, Height / 2),
					HorizontalTextAlignment = TextAlignment.Center,
					VerticalTextAlignment = TextAlignment.Center
				});
			});
		}


	}
}
