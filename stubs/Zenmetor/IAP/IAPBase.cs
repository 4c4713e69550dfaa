// Stand-in for the maker's billing SDK: the base of the store bridges (AIAP derives from it). It
// keeps the validated products and turns the bridge's static reports into the IIAP events.
using System;
using System.Collections.Generic;

namespace Zenmetor.IAP
{
	public abstract class IAPBase : IIAP
	{
		private static IAPBase sInstance;

		protected Dictionary<string, Product> _updatedProducts = new Dictionary<string, Product>();
		private Dictionary<string, Product> _validatedProducts = new Dictionary<string, Product>();

		public event Action<string, int, string, string> onTransactionCompleted;
		public event Action<string, string, int> onTransactionFailed;
		public event Action<string> onTransactionCancelled;
		public event Action<string, int, string, string> onTransactionRestored;
		public event Action<string> onTransactionStarted;
		public event Action<string> onTransactionDeferred;
		public event Action<bool> onProductsValidated;
		public event Action<string, int> onProductsValidationFailed;
		public event Action onFinishedRestoring;
		public event Action<string, int> onFinishedRestoringWithError;
		public event Action<string[]> onStartedProductsValidation;
		public event Action onStartedRestoring;

		protected IAPBase()
		{
			sInstance = this;
		}

		protected abstract bool IsIAPEnabled();
		protected abstract void BuyIAPWithProductID(string productId, int quantity);
		protected abstract void RestoreCompletedIAPTransactions();
		protected abstract void ValidateIAPProducts(string[] products);

		/// <summary>
		/// The bridge reports each transaction as its answer comes, so there is no queue to hold.
		/// </summary>
		public void StartProcessing()
		{
		}

		public void StopProcessing()
		{
		}

		public void ValidateProducts(string[] products)
		{
			if (onStartedProductsValidation != null)
			{
				onStartedProductsValidation(products);
			}
			ValidateIAPProducts(products);
		}

		public IEnumerable<IIAPProduct> GetValidatedProducts()
		{
			foreach (Product product in _validatedProducts.Values)
			{
				yield return product;
			}
		}

		public int GetValidatedProductsCount()
		{
			return _validatedProducts.Count;
		}

		public IIAPProduct GetValidatedProduct(string productId)
		{
			Product product;
			_validatedProducts.TryGetValue(productId, out product);
			return product;
		}

		public void StartTransaction(string product)
		{
			StartTransaction(product, 1);
		}

		public void StartTransaction(string product, int quantity)
		{
			BuyIAPWithProductID(product, quantity);
		}

		public void RestoreCompletedTransactions()
		{
			if (onStartedRestoring != null)
			{
				onStartedRestoring();
			}
			RestoreCompletedIAPTransactions();
		}

		public void FinalizeTransaction(string transactionID)
		{
		}

		public bool IsEnabled()
		{
			return IsIAPEnabled();
		}

		/// <summary>
		/// Moves the products the bridge collected in _updatedProducts into the validated list.
		/// </summary>
		protected static void finishProductsValidation()
		{
			IAPBase iap = sInstance;
			bool updated = iap._updatedProducts.Count > 0;
			foreach (KeyValuePair<string, Product> entry in iap._updatedProducts)
			{
				iap._validatedProducts[entry.Key] = entry.Value;
			}
			iap._updatedProducts.Clear();
			if (iap.onProductsValidated != null)
			{
				iap.onProductsValidated(updated);
			}
		}

		protected static void transactionStarted(string productId)
		{
			if (sInstance.onTransactionStarted != null)
			{
				sInstance.onTransactionStarted(productId);
			}
		}

		protected static void transactionCompleted(string productId, int quantity, string transactionId, string receipt)
		{
			if (sInstance.onTransactionCompleted != null)
			{
				sInstance.onTransactionCompleted(productId, quantity, transactionId, receipt);
			}
		}

		protected static void transactionFailed(string productId, string error, int errorCode)
		{
			if (sInstance.onTransactionFailed != null)
			{
				sInstance.onTransactionFailed(productId, error, errorCode);
			}
		}

		protected static void transactionCancelled(string productId)
		{
			if (sInstance.onTransactionCancelled != null)
			{
				sInstance.onTransactionCancelled(productId);
			}
		}
	}
}
