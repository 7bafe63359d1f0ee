/*
 * Registers the no-ads product and the coin packs with Unity IAP on Awake; purchases and restores
 * work only after the store calls OnInitialized, and before that just log a warning. Each
 * completed purchase is recorded in PlayerPrefs, a coin pack by adding to a stored balance and any
 * other product by a flag under a prefixed key, then OnStoreUpdate listeners are told.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

/// <summary>
/// Buys products from the store and keeps what was bought in PlayerPrefs: the no-ads product once
/// bought, the coin packs as a coin balance.
/// </summary>
public class IAPManager : MonoBehaviour, IStoreListener {
	public const string NO_ADS_PRODUCT = "com.ixtetec.slime.noads01";
	private const string PURCHASED_PREFIX = "IAPPurchased_";
	private const string COINS_KEYNAME = "IAPCoins";

	/// <summary>
	/// Coins added per purchase of each pack; any id not here is treated as a one-time product.
	/// </summary>
	private static readonly Dictionary<string, int> coinProducts = new Dictionary<string, int>() {
		{ "com.ixtetec.slime.test10shekels", 10 },
		{ "com.ixtetec.slime.test50shekels", 50 },
	};

	private static IAPManager instance;
	public static IAPManager Instance { get { return instance; } }

	/// <summary>
	/// Raised with the product id after a purchase, and with null after a restore or a clear.
	/// </summary>
	public event Action<string> OnStoreUpdate;

	private IStoreController controller;

	void Awake() {
		instance = this;
		var builder = new ConfigurationBuilder();
		builder.AddProduct(NO_ADS_PRODUCT, ProductType.NonConsumable);
		foreach (string id in coinProducts.Keys) {
			builder.AddProduct(id, ProductType.Consumable);
		}
		UnityPurchasing.Initialize(this, builder);
	}

	public void OnInitialized(IStoreController controller) {
		this.controller = controller;
	}

	public void BuyProduct(string productId, string payload) {
		if (controller == null) {
			Debug.LogWarning("Store not initialized, can't buy " + productId);
			return;
		}
		controller.InitiatePurchase(productId, payload);
	}

	public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e) {
		string id = e.purchasedProduct.id;
		if (coinProducts.ContainsKey(id)) {
			// Example: 40 coins saved plus the 10 pack stores 50.
			PlayerPrefs.SetInt(COINS_KEYNAME, GetCoins() + coinProducts[id]);
		} else {
			PlayerPrefs.SetInt(PURCHASED_PREFIX + id, 1);
		}
		OnStoreUpdate?.Invoke(id);
		// Complete tells the store the purchase is recorded and need not be delivered again.
		return PurchaseProcessingResult.Complete;
	}

	public void OnPurchaseFailed(Product product, PurchaseFailureReason reason) {
		Debug.Log("Purchase of " + product.id + " failed: " + reason);
	}

	public bool CheckIfProductPurchased(string productId) {
		return PlayerPrefs.GetInt(PURCHASED_PREFIX + productId, 0) == 1;
	}

	public bool NoAds { get { return CheckIfProductPurchased(NO_ADS_PRODUCT); } }

	public int GetCoins() {
		return PlayerPrefs.GetInt(COINS_KEYNAME, 0);
	}

	public void RestorePurchases() {
		if (controller == null) {
			Debug.LogWarning("Store not initialized, can't restore");
			return;
		}
		// Listeners get null whether the restore succeeded or not.
		controller.RestoreTransactions(ok => OnStoreUpdate?.Invoke(null));
	}

	public void ClearAll() {
		// Only the no-ads flag and the coin balance are deleted.
		PlayerPrefs.DeleteKey(PURCHASED_PREFIX + NO_ADS_PRODUCT);
		PlayerPrefs.DeleteKey(COINS_KEYNAME);
		OnStoreUpdate?.Invoke(null);
	}
}
