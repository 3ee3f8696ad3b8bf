/*
 * Full-screen promotion menu that fills its image, texts and price from the promotion service's
 * current data in Start, and buys the promotion's product when the buy button is pressed.
 */
using DynamicPromotion.Cache;
using DynamicPromotion.Service;
using Renbevan.LocalizationTool;
using SdkIntegration.Store;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

public class DynamicPromotionMenu : SimpleMenu<DynamicPromotionMenu>
{
    public Image backgroundImage;    

    public TextMeshProUGUI titleText;
    public TextMeshProUGUI bodyText;
    public TextMeshProUGUI bodySubText;
    public TextMeshProUGUI priceText;

    [Space]
    public Button buyButton;

    [Inject]
    private IStore store;

    [Inject]
    private IPromotionService promotionService;

    [Inject]
    private IFileCache fileCache;

    private DynamicPromotion.Parse.IPromoData promoData;

    private void Start()
    {
        promoData = promotionService.promotionData;
        
        // Uses the inside image, while the banner uses the outside one.
        backgroundImage.sprite = fileCache.FetchFromMemory(promoData.insideBannerImage);

        titleText.text = promoData.titleText;
        bodyText.text = promoData.bodyText;
        bodySubText.text = promoData.bodySubText;

        // The price is always shown here, whatever the remote setting the banner checks.
        priceText.text = store.GetItemPrice(promoData.productID).ToString("F");

        buyButton.onClick.AddListener(Buy);
    }

    private void Buy()
    {
        // Buys the productID read in Start.
        store.BuyItem(promoData.productID);
    }
}
