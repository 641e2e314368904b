// Stand-in for Unity IAP's set-up (UnityEngine.Purchasing): StandardPurchasingModule, ConfigurationBuilder,
// UnityPurchasing and the store they start. There is no billing here: initialising lists the configured
// products, and every purchase fails, unpaid, on the next frame. Only a test may let one purchase through,
// by calling StandardPurchasingModule.ApproveNextPurchaseForTest(); nothing in the game or host calls it.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
	public interface IPurchasingModule { }

	public class StandardPurchasingModule : IPurchasingModule
	{
		internal static bool approveNext;

		public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

		/// <summary>Test only: the next InitiatePurchase calls ProcessPurchase instead of OnPurchaseFailed.</summary>
		public static void ApproveNextPurchaseForTest() { approveNext = true; }
	}

	public class ConfigurationBuilder
	{
		internal readonly List<ProductDefinition> products = new List<ProductDefinition>();

		public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) { return new ConfigurationBuilder(); }

		public ConfigurationBuilder AddProduct(string id, ProductType type)
		{
			products.Add(new ProductDefinition(id, type));
			return this;
		}
	}

	public static class UnityPurchasing
	{
		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
		{
			var store = new Store(listener, new ProductCollection(builder.products));
			Engine.Post(() => listener.OnInitialized(store, store));
		}

		class Store : IStoreController, IExtensionProvider, IAppleExtensions
		{
			readonly IStoreListener listener;
			public ProductCollection products { get; private set; }

			public Store(IStoreListener listener, ProductCollection products)
			{
				this.listener = listener;
				this.products = products;
			}

			public void InitiatePurchase(Product product)
			{
				if (StandardPurchasingModule.approveNext)
				{
					StandardPurchasingModule.approveNext = false;
					Engine.Post(() => listener.ProcessPurchase(new PurchaseEventArgs(product)));
				}
				else
					Engine.Post(() => listener.OnPurchaseFailed(product, PurchaseFailureReason.PurchasingUnavailable));
			}

			public T GetExtension<T>() where T : IStoreExtension { return (T)(object)this; }

			/// <summary>Nothing was bought through a store here, so there is nothing to restore.</summary>
			public void RestoreTransactions(Action<bool> callback) { Engine.Post(() => callback(false)); }
		}
	}
}
