/*
 * Registers the no-ads and rare-chest products with Unity IAP at Start and keeps the store
 * controller handed back in OnInitialized. Buy sends a purchase to that controller. If
 * initialization has not finished or has failed, Buy reports the failure at once instead. A
 * completed purchase hides the loading splash and grants its product; a failed one hides the
 * splash and shows the purchase-failed popup.
 */
using UnityEngine;
using UnityEngine.Purchasing;

// singleton: the in-app purchases, through Unity IAP
public class iap_control : MonoBehaviour, IStoreListener
{
    public static iap_control instance;

    public string product_no_ads = "no_ads";
    public string product_rare_chest = "rare_chest";

    IStoreController store_controller;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        ConfigurationBuilder builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
        // Non-consumable: bought once and kept; the chest below is consumable and can be bought
        // again.
        builder.AddProduct(product_no_ads, ProductType.NonConsumable);
        builder.AddProduct(product_rare_chest, ProductType.Consumable);
        UnityPurchasing.Initialize(this, builder);
    }

    public void BuyNoAds()
    {
        Buy(product_no_ads);
    }

    public void BuyRareChest()
    {
        Buy(product_rare_chest);
    }

    void Buy(string product_id)
    {
        // store_controller stays null until OnInitialized, so a purchase before that, or after
        // failed initialization, gets the failure popup instead of a null dereference.
        if(store_controller == null) OnPurchaseFailed(null, PurchaseFailureReason.PurchasingUnavailable);
        else store_controller.InitiatePurchase(product_id);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        store_controller = controller;
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.Log("Purchasing unavailable: " + error);
    }

    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
    {
        PopupControl.Instance.hide_loading_splash();

        if(e.purchasedProduct.definition.id == product_no_ads)
        {
            // Saved in PlayerPrefs so the no-ads state outlasts the session.
            PlayerPrefs.SetInt("ads", 1);
            MenuController.instance.Buy_NoAds_Succeed();
        }
        else if(e.purchasedProduct.definition.id == product_rare_chest)
        {
            shop_controller.instance.buy_premiums_succeed();
        }
        // Complete tells the store the product has been granted, so the purchase is not delivered
        // again.
        return PurchaseProcessingResult.Complete;
    }

    public void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
    {
        PopupControl.Instance.hide_loading_splash();
        PopupControl.Instance.show_popup(PopupControl.popup_context.purchase_failed, string.Empty);
    }
}
