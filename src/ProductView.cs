/*
 * Builds one row of the product list: a bordered frame with the product's name and description on
 * the left and a single action button on the right. The button is chosen from the product id with
 * ".free" removed. Content that is downloaded and up to date gets a Delete button unless it is
 * always present. Otherwise the button reads Update, Download, Free or the localized price. Each
 * click is handed to the owning InAppView along with this row's product.
 */
using System;
using Xamarin.Forms;
using Plugin.InAppBilling.Abstractions;

namespace CalteRo
{
	// **********************************************
	public class ProductView : ContentView
	{
		/// <summary>
		/// The store product this row shows; it is passed unchanged to the InAppView on every
		/// click.
		/// </summary>
		InAppBillingProduct product;
		InAppView refView;

		// **********************************************
		public ProductView(InAppBillingProduct prod, InAppView view) {
			HorizontalOptions = LayoutOptions.FillAndExpand;
			product = prod;
			refView = view;

			XFrame xFrame = new XFrame ();
			xFrame.OutlineColor= Constants.BattaGray;
			xFrame.BorderThickness = 1;
			xFrame.Rounded=0;
			xFrame.HorizontalOptions = LayoutOptions.FillAndExpand;
			Content = xFrame;

			StackLayout container = new StackLayout {
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Spacing=20,
				Padding=0
			};
			xFrame.Content = container;

			StackLayout descrs = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
			descrs.Children.Add(new CoolLabel { Text=product.Name, HorizontalOptions=LayoutOptions.FillAndExpand });

			descrs.Children.Add(new Label { 
				Text = product.Description, 
				FontSize = Constants.NormalTextSize*1.3,
				TextColor = Color.Gray, 
				HorizontalOptions = LayoutOptions.FillAndExpand });

			container.Children.Add(descrs);

			// Purchase and download state are looked up under the id without ".free", so "x.free"
			// is checked as "x".
			var productId = product.ProductId.Replace (".free", "");

			if (Controller.IsDownloadedAndUpToDate(productId)) {
				// if this is updatable show a DELETE button
				if (!Controller.IsAlwaysThere (productId)) {
					var label = "Delete";
					// Roughly 17 units per character, so "Delete" requests a width of at least
					// 102.
					var width = label.Length * 17;
					BuyButton delBtn = new BuyButton (Color.Red) { MinimumWidthRequest = width, Text = label, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
					delBtn.Clicked += ClickedDelete;
					container.Children.Add (delBtn);
				}
			} else {
				var bought = Controller.IsPurchased (productId);
				var dled = Controller.IsDownloaded (productId);
				var fwd = product.ProductId.EndsWith (".free") ? "Free" : product.LocalizedPrice;
				

				// Purchased and downloaded gives Update, and purchased but not downloaded gives
				// Download. Not purchased shows Free for ".free" ids and the localized price
				// otherwise.
				var label = bought ? dled ? "Update" : "Download" : fwd;
				var width = label.Length * 17;
				BuyButton btn = new BuyButton (null) { MinimumWidthRequest = width, Text = label, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.End };
				// Both the Update and Download labels route to Update; only products that are not
				// purchased go through Buy.
				if(bought)
					btn.Clicked += Update;
				else
					btn.Clicked += Buy;
				container.Children.Add(btn);
			}
		}

		// **********************************************
		void Update(object sender, EventArgs e) {
			refView.Update (product);
		}

		// **********************************************
		void Buy(object sender, EventArgs e) {
			refView.Buy (product);
		}

		// **********************************************
		void ClickedDelete(object sender, EventArgs e) {
			refView.Delete(product);
		}

	}
}
