/*
 * A debug panel that sends button presses to the IAP manager singleton and shows its state:
 * whether the no-ads product is owned and the current coin count. Awake caches the child labels
 * and button and disables the restore button. Start draws the first state and then subscribes to
 * store updates. OnDestroy unsubscribes, so the singleton stops calling into a destroyed panel.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Purchasing;

public class IAPTestPanel : MonoBehaviour
{

  protected Text AdsLabel;
  protected Text CoinsLabel;
  protected Button NoAdsButton;


  public void BuyNoAds()
  {
    IAPManager.Instance.BuyProduct("com.ixtetec.slime.noads01", string.Empty);
  }

  public void Buy10()
  {
    IAPManager.Instance.BuyProduct("com.ixtetec.slime.test10shekels", string.Empty);
  }
  public void Buy50()
  {
    IAPManager.Instance.BuyProduct("com.ixtetec.slime.test50shekels", string.Empty);
  }

  public void ClearAll()
  {
    IAPManager.Instance.ClearAll();
  }


  public void RestorePurchases()
  {
    IAPManager.Instance.RestorePurchases();
  }


  public void Awake()
  {
    AdsLabel = GameUtils.FindDeepChild(gameObject, "AdsLabel").GetComponent<Text>();
    CoinsLabel = GameUtils.FindDeepChild(gameObject, "CoinsLabel").GetComponent<Text>();
    NoAdsButton = GameUtils.FindDeepChild(gameObject, "NoAdsButton").GetComponent<Button>();

    GameUtils.FindDeepChild(gameObject, "RestoreButton").GetComponent<Button>().interactable = false;
  }

  public void Start()
  {
    UpdateInfo();

    IAPManager.Instance.OnStoreUpdate += UpdateInfo;
  }

  public void OnDestroy()
  {
    IAPManager.Instance.OnStoreUpdate -= UpdateInfo;
  }

  /// <summary>
  /// The product ID parameter only fits the OnStoreUpdate signature and is ignored, since every
  /// update redraws the whole panel; the no-ads button stays disabled while that product is owned.
  /// </summary>
  public void UpdateInfo(string productID = null)
  {
    bool noAdsPurchased = IAPManager.Instance.CheckIfProductPurchased("com.ixtetec.slime.noads01");
    AdsLabel.text =  noAdsPurchased ? "NoAds" : "Ads";
    NoAdsButton.interactable = !noAdsPurchased;

    CoinsLabel.text = IAPManager.Instance.GetCoins().ToString();
	}




}
