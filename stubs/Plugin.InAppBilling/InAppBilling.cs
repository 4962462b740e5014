// Stand-in for Xam.Plugin.InAppBilling, the store: a billing service. It connects, answers product
// questions from its catalogue (catalogue.csv beside it: id;name;description;price, an id ending
// .free is a free product), holds no purchase for this player and lets no purchase through.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Plugin.InAppBilling.Abstractions;

namespace Plugin.InAppBilling.Abstractions
{
	public enum ItemType { InAppPurchase }

	public enum PurchaseState { Purchased }

	public class InAppBillingProduct
	{
		public string ProductId { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }
		public string LocalizedPrice { get; set; }
	}

	public class InAppBillingPurchase
	{
		public string ProductId { get; set; }
		public PurchaseState State { get; set; }
	}

	public interface IInAppBilling
	{
		Task<bool> ConnectAsync();
		Task DisconnectAsync();
		Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);
		Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);
		Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string verifyPurchase);
	}
}

namespace Plugin.InAppBilling
{
	public static class CrossInAppBilling
	{
		public static IInAppBilling Current { get; } = new InAppBillingImplementation();
	}

	public class InAppBillingImplementation : IInAppBilling
	{
		public static void HandleActivityResult(int requestCode, Result resultCode, Intent data) { }

		public Task<bool> ConnectAsync() => Task.FromResult(true);

		public Task DisconnectAsync() => Task.CompletedTask;

		public Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
		{
			var catalogue = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "catalogue.csv")).Skip(1)
				.Select(line => line.Split(';'))
				.Where(row => productIds.Contains(row[0].ToLower()))
				.Select(row => new InAppBillingProduct { ProductId = row[0], Name = row[1], Description = row[2], LocalizedPrice = row[3] });
			return Task.FromResult(catalogue.ToList().AsEnumerable());
		}

		public Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType) =>
			Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());

		/// <summary>This player pays nothing here: the store cancels every purchase.</summary>
		public Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType, string verifyPurchase) =>
			Task.FromResult<InAppBillingPurchase>(null);
	}
}
