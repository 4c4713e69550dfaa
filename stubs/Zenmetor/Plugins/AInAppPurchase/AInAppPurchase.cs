// Stand-in for the maker's Android billing plug-in, as a device whose store account can pay for
// nothing: with the network reachable the store lists the app's products (its catalog below),
// without it the item list is not available; nothing is owned, and a purchase request ends failed
// on the next frame. Only a test may set TestCompletesPurchases to have a request answered with a
// receipt instead; the store keeps the receipts it issued, which the receipt validation service
// asks it about (IsIssued).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public static class AInAppPurchase
	{
		public static event EventHandler<ReceiptReceivedEventArgs> ReceiptReceived;
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseFailed;
		public static event EventHandler<ReceiptReceivedEventArgs> PurchaseCancelled;
		public static event EventHandler<PurchasePendingEventArgs> PurchasePending;
		public static event EventHandler<StoreItemsReceivedEventArgs> StoreItemsReceived;

		/// <summary>
		/// For tests only: when set, a purchase request is answered with a receipt for the item.
		/// </summary>
		public static bool TestCompletesPurchases { get; set; }

		private static readonly StoreUser user = new StoreUser();

		// The products the app has in the store: id and listed price.
		private static readonly Dictionary<string, string> catalog = new Dictionary<string, string>
		{
			{ "hc_pack_01", "$0.99" },
			{ "hc_pack_02", "$4.99" },
			{ "pack_special_01", "$4.99" },
			{ "pack_suit_01", "$2.99" },
			{ "pack_arnold_01", "$2.99" },
		};

		// The purchase tokens the store issued, with the product of each.
		private static readonly Dictionary<string, string> issued = new Dictionary<string, string>();

		/// <summary>
		/// The store account: nobody is signed in to a store here, so it has no id.
		/// </summary>
		public static StoreUser User
		{
			get { return user; }
		}

		public static void Init()
		{
			Debug.Log("AInAppPurchase: the store account here pays for nothing.");
		}

		public static void RequestPurchase(string sku, ItemType type, string developerPayload)
		{
			Debug.Log("AInAppPurchase: purchase requested: " + sku);
			NextFrame.Run(delegate
			{
				if (TestCompletesPurchases)
				{
					Receipt receipt = new Receipt(sku, type, Guid.NewGuid().ToString(), developerPayload);
					lock (issued)
					{
						issued[receipt.Token] = sku;
					}
					Raise(ReceiptReceived, new ReceiptReceivedEventArgs(receipt, sku, ResponseOrigin.PURCHASE, string.Empty));
				}
				else
				{
					Raise(PurchaseFailed, new ReceiptReceivedEventArgs(null, sku, ResponseOrigin.PURCHASE, "The store is not available."));
				}
			});
		}

		/// <summary>
		/// Nothing is owned here, so no receipt follows.
		/// </summary>
		public static void QueryOwnedItems()
		{
			Debug.Log("AInAppPurchase: no owned items.");
		}

		public static void QueryStoreItems(string[] skus)
		{
			NextFrame.Run(delegate
			{
				List<ItemDescription> items = new List<ItemDescription>();
				bool online = Application.internetReachability != NetworkReachability.NotReachable;
				foreach (string sku in skus)
				{
					if (online && catalog.ContainsKey(sku))
					{
						items.Add(new ItemDescription { Sku = sku, Title = sku, Description = sku, Price = catalog[sku] });
					}
				}
				EventHandler<StoreItemsReceivedEventArgs> handler = StoreItemsReceived;
				if (handler != null)
				{
					handler(null, new StoreItemsReceivedEventArgs(online ? ResponseStatus.SUCCESSFUL : ResponseStatus.FAILED, items));
				}
			});
		}

		/// <summary>
		/// The store's answer to a validation service: whether it issued this purchase token for
		/// the product.
		/// </summary>
		public static bool IsIssued(string sku, string token)
		{
			lock (issued)
			{
				string issuedSku;
				return token != null && issued.TryGetValue(token, out issuedSku) && issuedSku == sku;
			}
		}

		private static void Raise(EventHandler<ReceiptReceivedEventArgs> handler, ReceiptReceivedEventArgs args)
		{
			if (handler != null)
			{
				handler(null, args);
			}
		}
	}

	public class StoreUser
	{
		public string UserId
		{
			get { return null; }
		}
	}

	[Flags]
	public enum ItemType
	{
		Product = 1,
		Subscription = 2,
	}

	public enum ResponseOrigin
	{
		PURCHASE,
		OWNED,
	}

	public enum ResponseStatus
	{
		SUCCESSFUL,
		FAILED,
	}

	public enum StoreCapability
	{
		CUSTOM_MARKETPLACE,
		Subscription,
	}

	public class Receipt
	{
		public Receipt(string sku, ItemType type, string token, string developerPayload)
		{
			Sku = sku;
			Type = type;
			Token = token;
			DeveloperPayload = developerPayload;
			Data = string.Format("{{\"productId\":\"{0}\",\"purchaseToken\":\"{1}\"}}", sku, token);
		}

		public string Sku { get; private set; }
		public ItemType Type { get; private set; }
		public string Token { get; private set; }
		public string DeveloperPayload { get; private set; }
		public string Data { get; private set; }

		/// <summary>
		/// No store holds the purchase open here, so there is nothing to acknowledge.
		/// </summary>
		public void Confirm()
		{
		}
	}

	public class ItemDescription
	{
		public string Sku { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public string Price { get; set; }
	}

	public class ReceiptReceivedEventArgs : EventArgs
	{
		public ReceiptReceivedEventArgs(Receipt receipt, string sku, ResponseOrigin responseOrigin, string message)
		{
			Receipt = receipt;
			Sku = sku;
			ResponseOrigin = responseOrigin;
			Message = message;
		}

		public Receipt Receipt { get; private set; }
		public string Sku { get; private set; }
		public ResponseOrigin ResponseOrigin { get; private set; }
		public string Message { get; private set; }
	}

	public class PurchasePendingEventArgs : EventArgs
	{
		public string Sku { get; set; }
	}

	public class StoreItemsReceivedEventArgs : EventArgs
	{
		public StoreItemsReceivedEventArgs(ResponseStatus status, IList<ItemDescription> items)
		{
			Status = status;
			Items = items;
		}

		public ResponseStatus Status { get; private set; }
		public IList<ItemDescription> Items { get; private set; }
	}

	/// <summary>
	/// The store's own screens: none can be opened here.
	/// </summary>
	public static class Marketplace
	{
		public static bool IsSupported(StoreCapability capability)
		{
			return false;
		}

		public static void LaunchGetMoreGames()
		{
			Debug.Log("Marketplace: no store to open.");
		}

		public static void LaunchRateTheGame()
		{
			Debug.Log("Marketplace: no store to open.");
		}
	}
}
