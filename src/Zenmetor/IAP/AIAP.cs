using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Plugins.AInAppPurchase;

namespace Zenmetor.IAP
{
    /// <summary>
    /// Maps store plug-in events onto IAPBase transaction notifications.
    /// </summary>
    public class AIAP : IAPBase
    {
        private bool m_iapValidated;
        private bool m_iapRestored;

        /// <summary>
        /// Handlers are added to static events, so every constructed instance receives every event.
        /// </summary>
        public AIAP() 
        {
            m_iapValidated = false;
            m_iapRestored = false;
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.Init();
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.ReceiptReceived += this.OnReceiptReceived;
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseFailed += this.OnPurchaseFailed;
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchaseCancelled += this.OnPurchaseCancelled;
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.PurchasePending += this.OnPurchasePending;
            Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.StoreItemsReceived += this.OnStoreItemsReceived;
        }

        /// <summary>
        /// Notification sent when the receipt validation started in OnReceiptReceived completes
        /// </summary>
        private void OnIapValidated(Zenmetor.Plugins.AInAppPurchase.Receipt receipt, bool success, string error)
        {
            if (success)
            {
                // The receipt is confirmed only after validation succeeds. A failed validation
                // leaves it unconfirmed.
                IAPBase.transactionCompleted(receipt.Sku, 1, receipt.Token, receipt.DeveloperPayload);
                receipt.Confirm();
            }
            else
            {
                IAPBase.transactionFailed(receipt.Sku, error, 0);
            }
        }

        /// <summary>
        /// Notification sent when the device receives a purchase receipt
        /// </summary>
        private void OnReceiptReceived(object sender, ReceiptReceivedEventArgs e)
        {
            Zenmetor.Plugins.AInAppPurchase.Receipt receipt = e.Receipt;
            string productId = receipt.Sku;
            ItemType type = receipt.Type;
            // A flags test, so any type with the Product bit takes this branch.
            if ((type & ItemType.Product) != 0)
            {
                // GPP requires the receipt to be validated
                if (AJavaTools.Properties.IsBuildGoogle())
                {
                    // The validation result arrives later in OnIapValidated.
                    Main.Instance.StartCoroutine(AIAPValidator.Validate(receipt, OnIapValidated));
                }
                else
                {
                    IAPBase.transactionCompleted(productId, 1, receipt.Token, receipt.DeveloperPayload);
                    receipt.Confirm();
                }
            }
            else if (type == ItemType.Subscription) // On Android, Subscription types look like Products on iOS
            {
                // Wraps the raw receipt JSON as the single order, e.g. {"nonce":-100,
                // "orders":[<data>]}. The doubled braces are Format escapes.
                string inputJson = String.Format("{{\"nonce\":-100, \"orders\":[{0}]}}", receipt.Data);

                GWallet.Subscribe(inputJson, Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.User.UserId);
                // Don't double notify calls of transactionCompleted 
                if (e.ResponseOrigin != ResponseOrigin.OWNED)
                {
                    IAPBase.transactionCompleted(productId, 1, receipt.Token, receipt.DeveloperPayload);
                }
                // Confirmed even for owned responses, which skip the completion notification.
                receipt.Confirm();
            }
            else
            {
                string values = String.Format("Unexpected item type (sku={0}, type={1})", productId, receipt.Type);
                Debug.LogError(values);
            }
        }

        /// <summary>
        /// Notification sent when the purchase process fails with an error
        /// </summary>
        private void OnPurchaseFailed(object sender, ReceiptReceivedEventArgs e)
        {
            // The GPP plugin sends 2 notifies for Classic products (one with the user requested to buy the item, and then one when processing the items owned).
            // Therefore, do not notify twice since IAP Transaction Log is going to double count.
            if (e.ResponseOrigin == ResponseOrigin.OWNED)
            {
                return;
            }

            IAPBase.transactionFailed(e.Sku, e.Message, 0);
        }

        /// <summary>
        /// Notification sent when the purchase process is cancelled by the user
        /// </summary>
        private void OnPurchaseCancelled(object sender, ReceiptReceivedEventArgs e)
        {
            // Do not notify twice since IAP Transaction Log is going to double count.
            if (e.ResponseOrigin == ResponseOrigin.OWNED)
            {
                return;
            }

            IAPBase.transactionCancelled(e.Sku);
        }

        /// <summary>
        /// Notification sent when the GPP plugin doesn't know if the transaction is completed or cancelled.
        /// * In Google, if the user presses back button before getting a success or failure from Google.
        /// * In Amazon, when network is not available, we get this successful response from the Amazon's underline layer.
        /// </summary>
        private void OnPurchasePending(object sender, PurchasePendingEventArgs e)
        {
            // Unless requirements change, we are only expecting this feature to be used by Amazon,
            // and Amazon is not using this ability because GPP sends Failed for this case.
            Debug.LogWarning("OnPurchasePending");
        }

        /// <summary>
        /// Notification sent when the server has items ready
        /// </summary>
        private void OnStoreItemsReceived(object sender, StoreItemsReceivedEventArgs e)
        {
            if (e.Status == ResponseStatus.SUCCESSFUL)
            {
                IList<Zenmetor.Plugins.AInAppPurchase.ItemDescription> storeItems = e.Items;
                foreach (Zenmetor.Plugins.AInAppPurchase.ItemDescription item in storeItems)
                {
                    // price can be locale formatted, try to extract currency code or symbal and value
                    string StringValue = item.Price;
                    Decimal DecimalValue = new Decimal(0);
                    int marker;
                    char[] digits = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };

                    try
                    {
                        // Decimal.TryParse uses the current culture. If no digit is found, the
                        // price stays 0, as it does when parsing fails.
                        marker = StringValue.IndexOfAny(digits);
                        if (marker == 0)
                        {
                            // if first digit is the first char just try to grab the value
                            // occurs for USD/EUR block which takes number first
                            marker = StringValue.LastIndexOfAny(digits);
                            // Digits first: the text is cut after the last digit, e.g. "0.99 €"
                            // parses "0.99".
                            Decimal.TryParse(StringValue.Substring(0, marker + 1), out DecimalValue);
                        }
                        else if (marker > 0)
                        {
                            // if the first digit isn't the first char
                            // occurs for block which takes currency symbol first (i.e. $ or Kr)
                            Decimal.TryParse(StringValue.Substring(marker), out DecimalValue);
                        }
                    }
                    catch (System.Exception err)
                    {
                        Debug.LogError("OnStoreItemsReceived Error: " + err.ToString());
                        // * discard error since this doesn't really matter because GConsole dashboard overrides these values
                        DecimalValue = new Decimal(0);
                    }

                    Product iaProduct = new Product();
                    iaProduct.title = item.Title;
                    iaProduct.description = item.Description;
                    iaProduct.priceAsString = StringValue;
                    iaProduct.price = DecimalValue;
                    // Currency fields are fixed; only priceAsString keeps the store's own
                    // formatting.
                    iaProduct.currencySymbol = "$";
                    iaProduct.currencyCode = "USD";
                    iaProduct.localeIdentifier = AJavaTools.DeviceInfo.GetDeviceLocale() + "_" + AJavaTools.DeviceInfo.GetDeviceCountry();
                    iaProduct.countryCode = AJavaTools.DeviceInfo.GetDeviceCountry();
                    iaProduct.productIdentifier = item.Sku;
                    _updatedProducts.Add(item.Sku, iaProduct);
                }
                IAPBase.finishProductsValidation();
            }
            else
            // error, force the job queue to finish
            {
                Debug.LogError("OnStoreItemsReceived Error");
                // Clearing the flag lets the next ValidateIAPProducts call query the store again.
                m_iapValidated = false;
            }
        }

        protected override bool IsIAPEnabled()
        {
            // Not much to do here. We have a plugin-level kill-switch
            return true;
        }

        protected override void BuyIAPWithProductID(string productId, int quantity)
        {
            IAPBase.transactionStarted(productId);

            // ".sub." at index 0 does not count. "com.game.sub.month" is a subscription, and
            // anything else is a product.
            if (productId.IndexOf(".sub.") > 0) // subscription must have package prefixed with ".sub."
            {
                Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.RequestPurchase(productId, ItemType.Subscription, null);
            }
            else // consumable or non-consumable
            {
                Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.RequestPurchase(productId, ItemType.Product, null);
            }
        }

        protected override void RestoreCompletedIAPTransactions()
        {
            // Owned items are queried once per instance; the flag is set whether or not the query
            // ran.
            if (m_iapRestored == false)
            {
                Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.QueryOwnedItems();
            }
            m_iapRestored = true;
        }

        protected override void ValidateIAPProducts(string[] products)
        {
            // Queried once until a failed response clears the flag.
            if (m_iapValidated == false)
            {
                Zenmetor.Plugins.AInAppPurchase.AInAppPurchase.QueryStoreItems(products);
            }
            m_iapValidated = true;
        }
    }
}
