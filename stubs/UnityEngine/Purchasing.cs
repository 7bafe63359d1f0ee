// Stand-in for Unity IAP (UnityEngine.Purchasing): a store that answers unpaid. Every purchase
// fails and a restore finds nothing, unless a test's own call sets testPays.
using System;
using System.Collections.Generic;

namespace UnityEngine.Purchasing {
	public enum ProductType { Consumable, NonConsumable }
	public enum PurchaseProcessingResult { Complete, Pending }
	public enum PurchaseFailureReason { PaymentDeclined }

	public class Product {
		public string id { get; internal set; }
		public ProductType type { get; internal set; }
	}

	public class PurchaseEventArgs {
		public Product purchasedProduct { get; internal set; }
	}

	public interface IStoreListener {
		void OnInitialized(IStoreController controller);
		PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
		void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
	}

	public interface IStoreController {
		void InitiatePurchase(string productId, string payload);
		void RestoreTransactions(Action<bool> callback);
	}

	public class ConfigurationBuilder {
		internal readonly Dictionary<string, Product> products = new Dictionary<string, Product>();

		public ConfigurationBuilder AddProduct(string id, ProductType type) {
			products[id] = new Product { id = id, type = type };
			return this;
		}
	}

	public static class UnityPurchasing {
		// Test switch: the store takes payment. Off, every purchase fails.
		public static bool testPays = false;

		public static void Initialize(IStoreListener listener, ConfigurationBuilder builder) {
			MonoBehaviour.nextFrame.Add(() => listener.OnInitialized(new Store { listener = listener, products = builder.products }));
		}

		class Store : IStoreController {
			internal IStoreListener listener;
			internal Dictionary<string, Product> products;
			static readonly HashSet<string> owned = new HashSet<string>();

			public void InitiatePurchase(string productId, string payload) {
				MonoBehaviour.nextFrame.Add(() => {
					Product product = products[productId];
					// While testPays is false, every purchase here fails with PaymentDeclined,
					// unlike Unity IAP, where the platform store decides. What ProcessPurchase
					// returns is ignored.
					if (!testPays) {
						listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
						return;
					}
					if (product.type == ProductType.NonConsumable) owned.Add(productId);
					listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
				});
			}

			// Reports every non-consumable this store has sold; unpaid, it finds nothing.
			public void RestoreTransactions(Action<bool> callback) {
				MonoBehaviour.nextFrame.Add(() => {
					foreach (string id in owned) {
						if (testPays && products.ContainsKey(id)) listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = products[id] });
					}
					callback(testPays);
				});
			}
		}
	}
}
