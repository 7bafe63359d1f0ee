/*
 * Tests purchases through the test panel with a store that refuses payment unless testPays is on.
 * The constructor clears prefs and all purchases, and Type returns the ads and coins labels joined
 * by a space. Tests that turn payment on reset it in finally so later tests see an unpaid store.
 */
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

[Collection("Scene")]
public class PurchaseTests {
	public PurchaseTests(SceneFixture scene) {
		PlayerPrefs.DeleteAll();
		IAPManager.Instance.ClearAll();
	}

	static string Type(params string[] lines) {
		foreach (string line in lines) {
			Example.Run(line);
			Example.RunFrames(Example.FramesPerLine);
		}
		return SceneFixture.Get("AdsLabel").GetComponent<Text>().text + " " + SceneFixture.Get("CoinsLabel").GetComponent<Text>().text;
	}

	static bool NoAdsButtonEnabled { get { return SceneFixture.Get("NoAdsButton").GetComponent<Button>().interactable; } }

	[Fact]
	public void TheStoreAnswersUnpaid() {
		// With no payment, no purchase or restore changes the labels, and the No Ads button stays
		// enabled.
		Assert.Equal("Ads 0", Type("IAPTestPanel BuyNoAds", "IAPTestPanel Buy10", "IAPTestPanel Buy50", "IAPTestPanel RestorePurchases"));
		Assert.True(NoAdsButtonEnabled);
		Assert.False(IAPManager.Instance.NoAds);
		Assert.False(SceneFixture.Get("RestoreButton").GetComponent<Button>().interactable);
	}

	[Fact]
	public void PaidPurchasesAreKeptClearedAndRestored() {
		UnityPurchasing.testPays = true;
		try {
			// No Ads plus 10 and 50 coins gives "NoAds 60" and disables the No Ads button.
			Assert.Equal("NoAds 60", Type("IAPTestPanel BuyNoAds", "IAPTestPanel Buy10", "IAPTestPanel Buy50"));
			Assert.False(NoAdsButtonEnabled);
			AdManager.Instance.InitAds();
			// After InitAds, a No Ads purchase makes every ad flow unavailable.
			Assert.All(Enum.GetValues<AdFlow>(), flow => Assert.False(AdManager.Instance.IsAvailable(flow)));

			Assert.Equal("Ads 0", Type("IAPTestPanel ClearAll"));
			Assert.True(NoAdsButtonEnabled);
			// Restoring brings back No Ads but not the coins.
			Assert.Equal("NoAds 0", Type("IAPTestPanel RestorePurchases"));
		} finally {
			UnityPurchasing.testPays = false;
		}
	}

	[Fact]
	public void ADestroyedPanelNoLongerFollowsTheStore() {
		GameObject copy = UnityEngine.Object.Instantiate(SceneFixture.Get("IAPTestPanel"), SceneFixture.Get("Canvas").transform);
		Example.RunFrames(1);
		Text coins = GameUtils.FindDeepChild(copy, "CoinsLabel").GetComponent<Text>();
		UnityEngine.Object.Destroy(copy);
		UnityPurchasing.testPays = true;
		try {
			Assert.Equal("Ads 10", Type("IAPTestPanel Buy10"));
		} finally {
			UnityPurchasing.testPays = false;
		}
		// The destroyed copy's label keeps its old "0" after a purchase that updates the scene's
		// panel to 10.
		Assert.Equal("0", coins.text);
	}
}
