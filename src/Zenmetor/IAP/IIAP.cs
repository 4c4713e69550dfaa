/*
 * In-app purchase contract: products are validated by id, then bought, restored and finalized, and
 * each outcome is reported through the events. The validated products can be listed, counted or
 * looked up by id. StartProcessing and StopProcessing switch processing on and off, and IsEnabled
 * reports whether purchases are available.
 */
using System;
using System.Collections.Generic;

namespace Zenmetor.IAP
{
	public interface IIAP
	{
		event Action<string, int, string, string> onTransactionCompleted;
		event Action<string, string, int> onTransactionFailed;
		event Action<string> onTransactionCancelled;
		event Action<string, int, string, string> onTransactionRestored;
		event Action<string> onTransactionStarted;
		event Action<string> onTransactionDeferred;
		event Action<bool> onProductsValidated;
		event Action<string, int> onProductsValidationFailed;
		event Action onFinishedRestoring;
		event Action<string, int> onFinishedRestoringWithError;
		event Action<string[]> onStartedProductsValidation;
		event Action onStartedRestoring;

		void StartProcessing();
		void StopProcessing();

		void ValidateProducts(string[] products);
		IEnumerable<IIAPProduct> GetValidatedProducts();
		int GetValidatedProductsCount();
		IIAPProduct GetValidatedProduct(string productId);

		void StartTransaction(string product);
		void StartTransaction(string product, int quantity);
		void RestoreCompletedTransactions();
		/// <summary>
		/// Finalizing takes the transaction id, not the product id that StartTransaction uses.
		/// </summary>
		void FinalizeTransaction(string transactionID);

		bool IsEnabled();
	}
}
