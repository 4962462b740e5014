/*
 * Wraps the in-app billing plugin in one lazily created shared instance that builds store product
 * IDs from Controller's products, queries the store for them, and handles buying and restoring.
 * RefreshData drives loading: it updates Controller's product list, builds the ID array, then
 * queries the store. Each store connection is closed in a finally block, and IsServerReachable
 * holds the latest connection result for all methods. IDs ending in ".free" never reach the store
 * when bought.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.OS;

using Plugin.InAppBilling;

namespace CalteRo
{
    public class InAppController
    {
        /// <summary>
        /// IDs sent to the store query; null until GenerateProductList has run.
        /// </summary>
        string[] TestProducts;

        /// <summary>
        /// Null when the store connection failed, empty when the query threw.
        /// </summary>
        public List<Plugin.InAppBilling.Abstractions.InAppBillingProduct> SoldProducts;

        bool IsServerReachable = false;

        /// <summary>
        /// Singleton Instance
        /// </summary>
        static InAppController _instance;
        public static InAppController Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new InAppController();
                }
                return _instance;
            }
        }

        void GenerateProductList()
        {
            List<string> productIDs = new List<string>();

            try
            {
                // Keeps products with an ID that have no Code or are already purchased; a product
                // with a Code that is not purchased is left out entirely.
                productIDs = Controller.GetProducts().Where(t => !string.IsNullOrWhiteSpace(t.ProductID) &&
                 (string.IsNullOrWhiteSpace(t.Code)
                 || t.isPurchased
                 )).Select(t => t.ProductID).ToList();

                // Each product without a Code also gets a ".free" twin, so "Pack" yields both
                // "Pack" and "Pack.free".
                productIDs.AddRange(Controller.GetProducts().Where(t => string.IsNullOrWhiteSpace(t.Code)).Select(t => t.ProductID + ".free"));

                // Lowercased so the ".free" suffix checks in QueryInventory and Buy see a
                // consistent form.
                productIDs = productIDs.Select(t => t.ToLower()).ToList();
            }
            catch
            {

            }

            // If a step above throws, the IDs gathered before it are kept.
            TestProducts = productIDs.ToArray();
        }


        async Task QueryInventory()
        {

            try
            {
                IsServerReachable = await CrossInAppBilling.Current.ConnectAsync();

                if (!IsServerReachable)
                {
                    SoldProducts = null;
                    return;
                }

                var Localproducts = (await CrossInAppBilling.Current.GetProductInfoAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, TestProducts)).ToList();
                var freeProducts = Localproducts.Where(t => t.ProductId.EndsWith(".free")).Select(t => t.ProductId);
                // Drops a paid product whenever the store also returned its ".free" twin, so
                // "pack" plus "pack.free" leaves only "pack.free".
                var productsToRemove = Localproducts.Where(t => freeProducts.Contains(t.ProductId + ".free")).ToList();
                foreach (var item in productsToRemove)
                {
                    Localproducts.Remove(item);
                }
                this.SoldProducts = Localproducts;
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("InApp: " + ex.Message);
                IsServerReachable = false;
                SoldProducts = new List<Plugin.InAppBilling.Abstractions.InAppBillingProduct>();
            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

        }

        /// <summary>
        /// Stays true until a query returns products, so RefreshData repeats the full load on each
        /// call until then.
        /// </summary>
        bool IsFirstLoad = true;

        public async Task RefreshData()
        {
            if (IsFirstLoad)
            {
                System.Console.WriteLine("Updating List");
                await Controller.UpdateProductList();
                System.Console.WriteLine("Done");
                GenerateProductList();
                await QueryInventory();

                if (this.SoldProducts != null && this.SoldProducts.Count > 0)
                {
                    IsFirstLoad = false;
                }
            }
        }

        /// <summary>
        /// Returns true straight away once a connection has succeeded, without reconnecting.
        /// </summary>
        public async Task<bool> CanMakePayements()
        {
            if (!IsServerReachable)
            {
                try
                {
                    IsServerReachable = await CrossInAppBilling.Current.ConnectAsync();

                }
                catch (Exception)
                {
                    IsServerReachable = false;
                }
                finally
                {
                    await CrossInAppBilling.Current.DisconnectAsync();
                }
            }
            return IsServerReachable;
        }

        /// <summary>
        /// Being async void, callers cannot await it. The finally block calls RestoreFinished even
        /// when connecting fails, while isRestoring is set only after a successful connection.
        /// </summary>
        public async void Restore()
        {
            try
            {
                IsServerReachable = await CrossInAppBilling.Current.ConnectAsync();

                if (!IsServerReachable)
                {
                    return;
                }

                Controller.isRestoring = true;

                var purchases = await CrossInAppBilling.Current.GetPurchasesAsync(Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase);
                if (purchases != null)
                {
                    foreach (var item in purchases)
                    {
                        // Only purchases in the Purchased state are restored; other states are
                        // skipped.
                        if (item.State == Plugin.InAppBilling.Abstractions.PurchaseState.Purchased)
                        {
                            await Controller.RestorePurchase(item.ProductId);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
                Controller.RestoreFinished();
            }
        }

        public async Task<bool> Buy(string productId)
        {

            bool isPurchased = false;
            // Free IDs are confirmed locally with the suffix stripped, so "pack.free" confirms
            // "pack" without any store connection.
            if (productId.EndsWith(".free"))
            {

                var realproductId = productId.Replace(".free", "");
                await Controller.ConfirmPurchase(realproductId);
                return true;
            }

            try
            {

                var connected = await CrossInAppBilling.Current.ConnectAsync();
                if (!connected)
                {
                    IsServerReachable = false;
                    return false;
                }

                var purchase = await CrossInAppBilling.Current.PurchaseAsync(productId, Plugin.InAppBilling.Abstractions.ItemType.InAppPurchase, "apppayload");

                // A null purchase or any exception leaves the result false.
                if (purchase != null)
                {

                    await Controller.ConfirmPurchase(productId);
                    isPurchased = true;


                }
            }
            catch (Exception)
            {

            }
            finally
            {
                await CrossInAppBilling.Current.DisconnectAsync();
            }

            return isPurchased;
        }
    }
}
