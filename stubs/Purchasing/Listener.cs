// Stand-in for Unity IAP's listener side (UnityEngine.Purchasing): IStoreListener, the store interfaces it is
// handed, PurchaseEventArgs and the result and reason enums.
using System;

namespace UnityEngine.Purchasing
{
	/// <summary>
	/// Only Complete here; Unity IAP also has Pending.
	/// </summary>
	public enum PurchaseProcessingResult { Complete }
	/// <summary>
	/// Empty here, while Unity IAP lists reasons such as NoProductsAvailable.
	/// </summary>
	public enum InitializationFailureReason { }
	public enum PurchaseFailureReason { PurchasingUnavailable }

	public interface IStoreController
	{
		ProductCollection products { get; }
		void InitiatePurchase(Product product);
	}

	public interface IStoreExtension { }

	public interface IAppleExtensions : IStoreExtension
	{
		void RestoreTransactions(Action<bool> callback);
	}

	public interface IExtensionProvider
	{
		T GetExtension<T>() where T : IStoreExtension;
	}

	public interface IStoreListener
	{
		void OnInitialized(IStoreController controller, IExtensionProvider extensions);
		void OnInitializeFailed(InitializationFailureReason error);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product i, PurchaseFailureReason p);
	}

	public class PurchaseEventArgs
	{
		public Product purchasedProduct { get; private set; }

		public PurchaseEventArgs(Product product) { purchasedProduct = product; }
	}
}
