/*
 * Wraps the platform store object held in the static _iap. Product definitions come from XML into
 * mIapItems, and Initialize hooks the store callbacks and asks the store to validate those ids. A
 * purchase or restore is started by Purchase or RestoreItems, and its outcome returns through
 * store callbacks that feed VerifyAndGiveProduct. That method records each pending transaction in
 * mValidateDict, then either finalizes it at once or, with useGVS, posts the receipt to a
 * validation server and reports the verdict through onTransactionCompleted or onTransactionFailed,
 * after which FinalizeTransaction must be called. mProductId allows one purchase at a time, and
 * counters hold the restore delegate until restored items are finalized.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Globalization;
using System.Text;
using System.Xml;
using Zenmetor.IAP;

public class PluginIap : PluginBase
{
	public delegate void ProductsValidatedDelegate();
	public enum Result
	{
		Success,
		Fail,
		Cancel,
	}
	/// <summary>
	/// On Success, transactionId and receipt come from the pending entry in mValidateDict; on Fail
	/// and Cancel both are null.
	/// </summary>
	public delegate void PurchaseDelegate(Result result, string productId, string transactionId, string receipt);
	/// <summary>
	/// bRestoredAny is true when at least one restored transaction arrived during the restore
	/// (mRestoredItemCount &gt; 0).
	/// </summary>
	public delegate void RestoreDelegate(Result result, bool bRestoredAny);

	//  iphone/appstore
	private const string ValidateUrl = "/service/v1/iap/validate/appstore";
	/// <summary>
	/// Both paths are appended to mGVSUrl, then followed by the gameId and uniqueRequestId query
	/// parameters.
	/// </summary>
	private const string ConsumeUrl = "/service/v1/iap/consume/appstore";

	public static IIAP _iap = null;

	/// <summary>
	/// Starts as an empty list and is replaced with a copy of the store's validated products in
	/// OnProductsValidated.
	/// </summary>
	private List<IIAPProduct> mProducts = new List<IIAPProduct>();
	/// <summary>
	/// Keyed by the item's iap attribute, which is the store product id; Initialize sends these
	/// keys to the store for validation.
	/// </summary>
	private Dictionary<string, IapItem> mIapItems = null;

	private PurchaseDelegate mPurchaseDelegate = null;
	private RestoreDelegate mRestoreDelegate = null;
	/// <summary>
	/// True from RestoreItems until OnFinishedRestoring or OnFinishedRestoringWithError; Purchase
	/// is refused while it is set.
	/// </summary>
	private bool mRestoring = false;
	private int mRestoredItemCount = 0;
	/// <summary>
	/// Set when the store reports the restore finished, so FinalizeTransaction can finish the
	/// restore later if GVS validations were still pending.
	/// </summary>
	private bool mRestoreFinishedCalled = false;
	private int mRestoredItemFinalizedCount = 0;
	public enum TransactionType { eINVALID,ePURCHASE, eRESTORE}
	private TransactionType mLastTransactionType = TransactionType.eINVALID;
	
	// Transaction specific variables, used to keep track of 1 transaction at a time.
	private string mProductId = null;
	/// <summary>
	/// Guards _iap.StartProcessing so it is called only on the first product validation.
	/// </summary>
	private bool mIsProcessing = false;
	private int mRestoreTimeout = 3;
	// Server validation variables
	private bool mUseGVS = false;
	private string mGVSUrl = null;
	private string mGameId = null;
	
	// Variables for GVS transaction requests
	private bool mValidating = false;
	private bool mConsuming = false;
	/// <summary>
	/// Holds at most one pending transaction per product id, from VerifyAndGiveProduct until
	/// FinalizeTransaction removes it. It is created in Initialize, so the transaction paths need
	/// Initialize to have run.
	/// </summary>
	private Dictionary<string, PluginIapRequestData> mValidateDict;

	private class PluginIapRequestData
	{
		public string transactionId;
		public string receipt;
		public string uniqueRequestId;
		public bool restoredProduct;
	}

	public PluginIap() : base(DebugLog.Type.Store, "Iap")
	{
		mIapItems = new Dictionary<string, IapItem>();
		mIsProcessing = false;
	}
	
	~PluginIap()
	{
	}
	
	public override void Parse(XmlNode node)
	{
		base.Parse(node);
		
		// Only direct children named item under iap_products become products; other children are
		// ignored.
		XmlNode iapNode = node["iap_products"];
		if (iapNode != null)
		{
			for (XmlNode n = iapNode.FirstChild; n != null; n = n.NextSibling)
			{
				if (n.Name == "item")
				{
					AddItem(n);
				}
			}
		}
		
		mUseGVS = HdXmlUtils.GetBool(node, "useGVS", false);

		// The server base URL is read from stage_GVSUrl; without it, Validate and Consume build
		// URLs that start with the endpoint path alone.
		mGVSUrl = HdXmlUtils.GetString(node, "stage_GVSUrl", null);
		mGameId = HdXmlUtils.GetString(node, "gameId", null);
		// Defaults to 3 when absent; it is only exposed through RestoreTimeout.
		mRestoreTimeout = HdXmlUtils.GetInt(node, "restore_timeout", 3);
	}

	public override void Initialize()
	{
		if (!Enabled)
		{
			return;
		}
		_iap = new AIAP();

		// Handlers are attached before ValidateProducts so the validation result is not missed.
		_iap.onProductsValidated += OnProductsValidated;
		_iap.onTransactionStarted += OnTransactionStarted;
		_iap.onTransactionCompleted += OnTransactionCompleted;
		_iap.onTransactionRestored += OnTransactionRestored;
		_iap.onFinishedRestoring += OnFinishedRestoring;
		_iap.onFinishedRestoringWithError += OnFinishedRestoringWithError;
		_iap.onTransactionCancelled += OnTransactionCancelled;
		_iap.onTransactionFailed += OnTransactionFailed;
	    
	    // The array holds every configured product id, in the dictionary's enumeration order.
	    string[] iapList = new string[mIapItems.Count];
	    int i = 0;

		foreach (KeyValuePair<string, IapItem> item in mIapItems)
		{
            iapList[i++] = item.Key;
		}

		_iap.ValidateProducts(iapList);

		mValidateDict = new Dictionary<string, PluginIapRequestData>();

		AddMessage(String.Format("Initialized."));
	}

	public override void Update(float deltaTime)
	{
		if (!Enabled)
		{
			return;
		}
	}

	public bool WaitingOnServerRequest()
	{
		// Each flag is set when a request is sent and cleared by its response handler.
		return mValidating || mConsuming;
	}
	
	/// <summary>
	/// Checks run in order: enabled, IsValid, no purchase in flight, no restore running. Each
	/// refusal calls the delegate with Fail synchronously and returns false. True only means the
	/// store transaction was started; the result arrives later through the store callbacks.
	/// </summary>
	public bool Purchase(string productId, PurchaseDelegate purchaseDelegate)
	{
		if (!Enabled)
		{
			if (purchaseDelegate != null)
			{
				purchaseDelegate(Result.Fail, productId, null, null);
			}
			return false;
		}
		
		if (!IsValid())
		{
			if (purchaseDelegate != null)
			{
				purchaseDelegate(Result.Fail, productId, null, null);
			}
			return false;
		}

		if (mProductId != null)
		{
			AddMessage(String.Format("Puchasing {0} failed. Purchase {1} already in operation.", productId, mProductId));
			if (purchaseDelegate != null)
			{
				purchaseDelegate(Result.Fail, productId, null, null);
			}
			return false;
		}
		 
		if (mRestoring)
		{
			AddMessage(String.Format("Puchasing {0} failed. Restoring in progress.", productId));
			if (purchaseDelegate != null)
			{
				purchaseDelegate(Result.Fail, productId, null, null);
			}
			return false;
		}
                
        AddMessage(string.Format("Purchasing {0}...", productId));
		
		HdDebug.Assert(!String.IsNullOrEmpty(productId));

		// mProductId is the one-purchase lock; FinalizeTransaction, OnTransactionCancelled and
		// OnTransactionFailed clear it.
		mProductId = productId;
		mPurchaseDelegate = purchaseDelegate;
		mLastTransactionType = TransactionType.ePURCHASE;
		_iap.StartTransaction(mProductId);

		return true;
	}

	/// <summary>
	/// Refusals call restoreDelegate with Fail and return false. A successful start resets the
	/// restore counters before asking the store to replay completed transactions.
	/// </summary>
	public bool RestoreItems(RestoreDelegate restoreDelegate)
	{
		if (!Enabled)
		{
			if (restoreDelegate != null)
			{
				restoreDelegate(Result.Fail, false);
			}
			return false;
		}
		
		if (!IsValid())
		{
			if (restoreDelegate != null)
			{
				restoreDelegate(Result.Fail, false);
			}
			return false;
		}

		if (mProductId != null)
		{
			AddMessage(String.Format("Restoring failed. Purchase {0} already in operation.", mProductId));
			if (restoreDelegate != null)
			{
				restoreDelegate(Result.Fail, false);
			}
			return false;
		}

		// When a restore is already running the call still returns true, but restoreDelegate is
		// not stored, so only the first caller's delegate is called.
		if (!mRestoring)
		{
			AddMessage(String.Format("Restoring non-consumable items."));
			mRestoreDelegate = restoreDelegate;
			mRestoring = true;
			mRestoredItemCount = 0;
			mRestoredItemFinalizedCount = 0;
			mRestoreFinishedCalled = false;
			mLastTransactionType = TransactionType.eRESTORE;

			_iap.RestoreCompletedTransactions();
		}
		return true;
	}

	public override void DebugPrint()
	{
		if (!Enabled)
		{
			return;
		}
		
		if (!IsValid())
		{
			AddMessage(String.Format("Not ready."));
			return;
		}

        foreach (Product product in mProducts)
        {
			AddMessage(String.Format("ID:{0} Price:{1} Title:{2}", product.productIdentifier, 
				product.price, product.title));
        }
	}

	public bool IsValid()
	{
		// Only checks that mProducts is non-null; an empty list still counts as valid.
		return mProducts != null ? true : false;
	}
	
	public bool IsUsingGVS
	{
		get { return mUseGVS; }
	}

	public string GVSUrl
	{
		get { return mGVSUrl; }
	}

	public int RestoreTimeout
	{
		get { return mRestoreTimeout; }
	}

	public TransactionType LastTransactionType
	{
		get { return mLastTransactionType; }
	}

	public IapItem GetItem(string iapId)
	{
		if (!Enabled)
		{
			return null;
		}

		IapItem item;
		// Returns null for ids not declared in the XML, and for any id while the plugin is
		// disabled.
		if (!mIapItems.TryGetValue(iapId, out item))
		{
			return null;
		}
		return item;
	}

	public void AddProductsValidatedDelegate(ProductsValidatedDelegate OnProductsValidatedDelegate)
	{
		if (!Enabled)
		{
			return;
		}

		// When IsValid holds, the delegate runs immediately and is also subscribed, so it runs
		// again on each later validation.
		if (IsValid())
		{
			OnProductsValidatedDelegate();
		}
		mProductsValidatedEvent += OnProductsValidatedDelegate;
	}

	public void RemoveProductsValidatedDelegate(ProductsValidatedDelegate OnProductsValidatedDelegate)
	{
		if (!Enabled)
		{
			return;
		}

		mProductsValidatedEvent -= OnProductsValidatedDelegate;
	}

	public List<IIAPProduct> validatedProducts
	{
		get { return mProducts; }
	}

	private event ProductsValidatedDelegate mProductsValidatedEvent;
	/// <summary>
	/// Does nothing unless a pending entry exists for productId. Otherwise it pays out through the
	/// purchase delegate, closes the store transaction, sends a consume request when GVS is on,
	/// drops the entry and clears the purchase lock.
	/// </summary>
	public void FinalizeTransaction(string productId)
	{
		if (mValidateDict.ContainsKey(productId))
		{
			PluginIapRequestData pluginRequestData = mValidateDict[productId];
			if (pluginRequestData != null)
			{
				RunPurchaseDelegate(Result.Success, productId, pluginRequestData.transactionId, pluginRequestData.receipt);

				_iap.FinalizeTransaction(pluginRequestData.transactionId);

				if (mUseGVS)
				{
					string uniqueRequestId = Guid.NewGuid().ToString();
					Consume(productId, pluginRequestData.receipt, uniqueRequestId);
				}
				mValidateDict.Remove(productId);
				mProductId = null;

				// Restore example with GVS: two items restored, store finishes first (finalized 0
				// < 2, so OnFinishedRestoring returns early), then the second FinalizeTransaction
				// makes 2 == 2 and calls OnFinishedRestoring again to run the delegate.
				if (mRestoring)
				{
					mRestoredItemFinalizedCount++;

					if (mUseGVS && mRestoreFinishedCalled && mRestoredItemFinalizedCount == mRestoredItemCount)
					{
						AddMessage(String.Format("Using GVS and finished validating all transactions."));
						OnFinishedRestoring();
					}
				}
			}
		}
	}

	private void RunPurchaseDelegate(Result result, string productId, string transactionId, string receipt)
	{
		AddMessage(String.Format("ID:{0} Running purchase delegate.", mProductId));

		if (mPurchaseDelegate != null)
		{
			mPurchaseDelegate(result, productId, transactionId, receipt);
		}

		// Cleared after the call, so each purchase delegate runs at most once.
		mPurchaseDelegate = null;
	}

	private void RunRestoreDelegate(Result result)
	{
		if (mRestoreDelegate == null)
		{
			HdDebug.Warning("Restore delegate is NULL.");
		}
		else
		{
			AddMessage(String.Format("Running restore delegate."));
				
			mRestoreDelegate(result, mRestoredItemCount > 0);
				
			// Cleared after the call, so a later finish callback without a new RestoreItems only
			// logs a warning.
			mRestoreDelegate = null;
		}
	}

	/// <summary>
	/// Starts with an empty handler, so invoking it does nothing when nobody has subscribed.
	/// </summary>
	private event Action<string, int, string, string> mOnTransactionCompleted = (productId, quantity, transactionId, receipt) => { };
	public event Action<string, int, string, string> onTransactionCompleted
	{
		add { mOnTransactionCompleted += value; }
		remove { mOnTransactionCompleted -= value; }
	} 

	private event Action<string, string, int> mOnTransactionFailed = (productId, error, errorCode) => { };
	public event Action<string, string, int> onTransactionFailed
	{
		add { mOnTransactionFailed += value; }
		remove { mOnTransactionFailed -= value; }
	}

	// Private Functions
	
	private void AddItem(XmlNode item)
	{
		// iap is the product id and dictionary key; price is the display string, converted to a
		// decimal below.
		string iapId = HdXmlUtils.GetString(item, "iap", null);
		string priceAsString = HdXmlUtils.GetString(item, "price", null);
		int priceInCents = HdXmlUtils.GetInt(item, "price_cents", 0);
		
		// price_cents is required to be positive; it is the value PluginKontagent reports as
		// revenue.
		HdDebug.Assert(priceInCents > 0, string.Format("iap:{0} price in cents must be greater than zero.", iapId));

		// Type of IAP
		string type = HdXmlUtils.GetString(item, "type", IapItem.eType.Invalid.ToString());
		IapItem.eType iapType;
		HdUtils.stringToEnum(type, out iapType);
		
		decimal price = ConvertPriceToDecimal(priceAsString);
		IapItem newItem = new IapItem(iapId, iapType, price, priceAsString, priceInCents);
		// A second item with the same iap id makes Dictionary.Add throw ArgumentException.
		mIapItems.Add(iapId, newItem);
	}

	private void OnProductsValidated(bool updated)
	{
		AddMessage("OnProductsValidated.");
		
		// Copies the store's list, so later changes on the store side do not alter mProducts.
		mProducts = new List<IIAPProduct>(_iap.GetValidatedProducts());
		
		if (mProducts != null && mProducts.Count > 0)
		{
			if (mProducts[0] != null)
			{
				// The country code is taken from the first validated product only.
				Main.Instance.m_CountryCode = mProducts[0].countryCode;
			}
			foreach(IIAPProduct product in mProducts)
			{
				AddMessage(String.Format("Product: ID:{0} title:{1} currency:{2}", product.productIdentifier, 
					product.title, product.currencyCode));
				IapItem item = GetItem(product.productIdentifier);
				HdDebug.Assert(item != null, " IAP item not found in Plugin data ");
				if (item != null)
				{
					// Overwrites the XML-defined item with the store's localized title,
					// description, price and currency.
					item.SetProductInfo(product.title, product.description, product.price, product.priceAsString, product.currencyCode);
				}
			}
		}

		if (mProductsValidatedEvent != null)
		{
			mProductsValidatedEvent();
		}

        // StartProcessing runs only after products are validated, and only once however often
        // validation repeats.
        if (!mIsProcessing)
        {
            mIsProcessing = true;
            _iap.StartProcessing();
        }
	}

	private void OnTransactionStarted(string productId)
	{
		AddMessage(String.Format("OnTransactionStarted: ID={0}", productId));
	}

	private void VerifyAndGiveProduct(string productId, int itemQuantity, string transactionId, string receipt, bool isRestoredProduct)
	{
		string bundleId = Zenmetor.UnityBuildSystem.BuildInfo.bundleId;
		
		AddMessage(String.Format("VerifyAndGiveProduct: ID={0}\nReceipt={1}\nTransaction ID={2}\nBundle ID={3}", productId, receipt, transactionId, bundleId));
		
		// One pending entry per product. The same transaction id is treated as a duplicate and
		// ignored, while a new transaction for that product replaces the old entry.
		if (mValidateDict.ContainsKey(productId))
		{
			if (mValidateDict[productId].transactionId == transactionId)
			{
				AddMessage(String.Format("VerifyAndGiveProduct duplicate transaction ID={0}", transactionId));
				return;
			}
			mValidateDict.Remove(productId);
		}

		PluginIapRequestData pluginRequestData = new PluginIapRequestData();
		pluginRequestData.transactionId = transactionId;
		pluginRequestData.receipt = receipt;
		// This id is sent with the validate request and must come back unchanged for the server
		// verdict to be accepted.
		pluginRequestData.uniqueRequestId = Guid.NewGuid().ToString();
		pluginRequestData.restoredProduct = isRestoredProduct;
		mValidateDict.Add(productId, pluginRequestData);
		
		if (mUseGVS)
		{
			AddMessage(String.Format("Validate(). prodId={0}, bundleId={1}", productId, bundleId));
			Validate(productId, pluginRequestData.transactionId, pluginRequestData.receipt, pluginRequestData.uniqueRequestId);
		}
		else
		{
			AddMessage(String.Format("FinalizeTransaction(). prodId={0}, bundleId={1}", productId, bundleId));
			// Without GVS the product is paid out and finalized synchronously within this call.
			FinalizeTransaction(productId);
		}
	}
	
	private void OnTransactionCompleted(string productId, int itemQuantity, string transactionId, string receipt)
	{
		string bundleId = Zenmetor.UnityBuildSystem.BuildInfo.bundleId;

		AddMessage(String.Format("OnTransactionCompleted: ID={0}\nReceipt={1}\nTransaction ID={2}\nBundle ID={3}", productId, receipt, transactionId, bundleId));
		VerifyAndGiveProduct(productId, itemQuantity, transactionId, receipt, false);
	}
	
	private void OnTransactionCancelled(string productId)
	{
		AddMessage(String.Format("OnTransactionCancelled: ID={0}", productId));

		// Reports Cancel to the purchase delegate; the pending validation entry, if any, is left
		// alone.
		RunPurchaseDelegate(Result.Cancel, productId, null, null);
		mProductId = null;
	}
	
	private void OnTransactionFailed(string productId, string localizedErrorDescription, int errorCode)
	{
		AddMessage(String.Format("OnTransactionFailed: ID={0} desc={1} error={2}", productId, localizedErrorDescription, errorCode));

		RunPurchaseDelegate(Result.Fail, productId, null, null);
		// Fires the public failure event too, passing the store's localized description as the
		// error text.
		mOnTransactionFailed(productId, localizedErrorDescription, errorCode);
		mProductId = null;
	}
	
	private void OnTransactionRestored(string productId, int itemQuantity, string transactionId, string receipt)
	{
		if (mRestoring)
		{
			string bundleId = Zenmetor.UnityBuildSystem.BuildInfo.bundleId;
			
			AddMessage(String.Format("OnTransactionRestored: ID={0}\nReceipt={1}\nTransaction ID={2}\nBundle ID={3}", productId, receipt, transactionId, bundleId));
			
			// Runs before the count is increased. Without GVS, FinalizeTransaction has already
			// counted the item as finalized, so both counters advance together.
			VerifyAndGiveProduct(productId, itemQuantity, transactionId, receipt, true);
			
			mRestoredItemCount++;
		}
		else
		{
			AddMessage(String.Format("OnTransactionRestored called without restoring. Finalizing the transaction. productId={0}.", productId));
			// A restored transaction that arrives outside RestoreItems is closed without paying
			// out anything.
			_iap.FinalizeTransaction(transactionId);
		}
	}

	private void OnFinishedRestoring()
	{
		if (mRestoring)
		{
			AddMessage(String.Format("OnFinishedRestoring."));

			mRestoreFinishedCalled = true;
			// With GVS, the restore stays open while any restored item is still awaiting server
			// validation; FinalizeTransaction calls this method again when the last one finishes.
			if (mUseGVS && mRestoredItemFinalizedCount < mRestoredItemCount)
			{
				return;
			}
			RunRestoreDelegate(Result.Success);
		}
		else
		{
			AddMessage(String.Format("OnFinishedRestoring called without restoring."));
		}
		mRestoring = false;
		mRestoredItemCount = 0;
		mRestoredItemFinalizedCount = 0;
		mRestoreFinishedCalled = false;
	}
	
	private void OnFinishedRestoringWithError(string strLocalizedErrDescription, int errCode)
	{
		AddMessage(String.Format("OnFinishedRestoringWithError: Error = {0}, ErrCode = {1}.", strLocalizedErrDescription, errCode));

		// The restore delegate gets Fail even if some items were already restored and paid out.
		RunRestoreDelegate(Result.Fail);
		mRestoring = false;
		mRestoredItemCount = 0;
		mRestoredItemFinalizedCount = 0;
	}

	private decimal ConvertPriceToDecimal(string price)
	{
		// Keeps only numeric characters and '.', then parses invariantly; price must be non-null.
		// Examples: "$1,299.00" becomes "1299.00", which is 1299.00, while a string with no digits
		// fails to parse and returns 0.
		StringBuilder builder = new StringBuilder(price.Length);
		
		for (int i = 0; i < price.Length; i++)
		{
			char c = price[i];
			if (!Char.IsNumber(c) && c != '.')
			{
				continue;
			}
			builder.Append(c);
		}
		
		string convert = builder.ToString();
		decimal dPrice;
		if (!decimal.TryParse(convert, NumberStyles.Number, CultureInfo.InvariantCulture, out dPrice))
		{
			AddMessage(String.Format("IAP: Cannot convert {0} ({1}) to a decimal.", convert, price));
			return new decimal(0);
		}
		
		return dPrice;
	}

	private void Validate(string productId, string transactionId, string receipt, string uniqueRequestId)
	{
		// The URL is built by concatenation: mGVSUrl, the validate path, then gameId and
		// uniqueRequestId as query parameters.
		string requestUrl = mGVSUrl + ValidateUrl + "?gameId=" + mGameId + "&uniqueRequestId=" + uniqueRequestId;
		AddMessage(String.Format("Validate requestUrl:{0}", requestUrl));
		AddMessage(String.Format("Validate receipt:{0}", receipt));
		
		// The body is the receipt wrapped in double quotes, so it is sent as a JSON string
		// literal.
		HdServerInterface.SendRestRequest("POST", requestUrl, string.Format("\"{0}\"", receipt), OnValidateRequestFinish);
		
		mValidating = true;
	}
	
	private void Consume(string productId, string receipt, string uniqueRequestId)
	{
		string requestUrl = mGVSUrl + ConsumeUrl + "?gameId=" + mGameId + "&uniqueRequestId=" + uniqueRequestId;
		AddMessage(String.Format("Consume requestUrl:{0}", requestUrl));
		AddMessage(String.Format("Consume receipt:{0}", receipt));
		
		HdServerInterface.SendRestRequest("POST", requestUrl, string.Format("\"{0}\"", receipt), OnConsumeRequestFinish);
		
		mConsuming = true;
	}
	
	private void OnValidateRequestFinish(bool success, int statusCode, string result)
	{
		AddMessage(String.Format("OnValidateRequestFinish success:{0} statusCode:{1} result:{2}", success, statusCode, result));
		
		bool validationSuccessful = false;
		string productId = "Unknown";
		string errorCode = "Unknown";
		
		// Success needs HTTP 200, a JSON object naming a pending product, success true, errorCode
		// absent or "NONE" in any case, isValid true, and the echoed uniqueRequestId. Any other
		// outcome raises onTransactionFailed; productId and errorCode stay "Unknown" if the
		// response was never read.
		if (success && statusCode == 200)
		{
			Hashtable table = MiniJSON.jsonDecode(result) as Hashtable;
			
			if (table != null)
			{
				productId = table["productId"] as string;
				if (mValidateDict.ContainsKey(productId))
				{
					PluginIapRequestData pluginRequestData = mValidateDict[productId];
					if (pluginRequestData != null)
					{
						bool responseSuccess = false;
				        object obj1 = table["success"];
				        if (obj1 != null) 
						{
                            bool.TryParse(obj1.ToString(), out responseSuccess);
				        }
						
						errorCode = table["errorCode"] as string;
						
						bool isValid = false;
				        object obj2 = table["isValid"];
				        if (obj2 != null) 
						{
							bool.TryParse(obj2.ToString(), out isValid);
				        }
						
						string uniqueRequestId = table["uniqueRequestId"] as string;
						
						AddMessage(String.Format("success:{0} errorCode:{1} isValid:{2} productId:{3}",
						                         responseSuccess, errorCode, isValid, productId));
						AddMessage(String.Format("uniqueRequestId:{0} expectedUniqueRequestId:{1}", uniqueRequestId, pluginRequestData.uniqueRequestId));

						if (responseSuccess)
						{
							if (errorCode == null || errorCode.ToUpper().Equals("NONE"))
							{
								if (isValid && uniqueRequestId.Equals(pluginRequestData.uniqueRequestId))
								{
									if (null != mOnTransactionCompleted )
									{
										// Only reports success to subscribers; the pending entry
										// stays until FinalizeTransaction is called for this
										// product.
										mOnTransactionCompleted(productId, 1, pluginRequestData.transactionId, pluginRequestData.receipt);
									}
									validationSuccessful = true;
								}
							}
						}
					}
				}
			}
		}
		
		if (!validationSuccessful)
		{
			if (null != mOnTransactionFailed)
			{
				// Passes the server's errorCode text and the HTTP status code in place of the
				// store's error description and code.
				mOnTransactionFailed(productId, errorCode, statusCode);
			}
		}
		
		AddMessage(String.Format("Validate success:{0}", validationSuccessful));
		
		mValidating = false;
	}
	
	private void OnConsumeRequestFinish(bool success, int statusCode, string result)
	{
		AddMessage(String.Format("OnConsumeRequestFinish success:{0} statusCode:{1} result:{2}", success, statusCode, result));
		
		bool consumeSuccessful = false;
		
		if (success && statusCode == 200)
		{
			Hashtable table = MiniJSON.jsonDecode(result) as Hashtable;
			
			if (table != null)
			{
				bool responseSuccess = false;
		        object obj1 = table["success"];
		        if (obj1 != null) 
				{
                   bool.TryParse(obj1.ToString(), out responseSuccess);
		        }

				string errorCode = table["errorCode"] as string;

				string uniqueRequestId = table["uniqueRequestId"] as string;
				
				AddMessage(String.Format("success:{0} errorCode:{1} uniqueRequestId:{2}",
				                         responseSuccess, errorCode, uniqueRequestId));
				
				if (responseSuccess)
				{
					if (errorCode == null || errorCode.ToUpper().Equals("NONE"))
					{					
						// The outcome is only logged; clearing mConsuming is the only state
						// change.
						consumeSuccessful = true;
					}				
				}
			}
		}
		
		AddMessage(String.Format("Consume success:{0}", consumeSuccessful));
		
		mConsuming = false;
	}
}
