/*
 * Shows a promotion banner once two conditions hold: the promotion service is initialized with a
 * promotion, and the store reports it is ready to show one. Start checks both. For whichever is
 * not yet true, it waits on the OnInitialized event or on the first true value of
 * isReadyToShowPromotion. Then UpdateUI fills the texts and image and the banner is activated.
 * Tapping the banner opens a menu chosen by a remote-settings string.
 */
using DynamicPromotion.Cache;
using DynamicPromotion.Service;
using Renbevan.LocalizationTool;
using SdkIntegration.Store;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;

public class DynamicPromotionBanner : MonoBehaviour
{
    [Space]
    public GameObject promotionBannerGO;

    public Button openPromotionButton;

    [Space]
    public TextMeshProUGUI titleText;

    public TextMeshProUGUI priceText;
    public TextMeshProUGUI bodyText;
    public TextMeshProUGUI bodySubText;

    [Space]
    public Image backgroundImage;

    [Inject]
    private IStore store;

    [Inject]
    private IPromotionService promotionService;

    [Inject]
    private IFileCache fileCache;
    
    [Inject]
    private IRemoteSettings remoteSettings;

    private DynamicPromotion.Parse.IPromoData promoData;

    private void Start()
    {
        // The banner stays hidden when the service is initialized but has no promotion.
        promotionBannerGO.SetActive(false);
        
        if (promotionService.hasInitialized)
        {
            if (promotionService.hasPromotion)
            {
                if (store.isReadyToShowPromotion)
                {
                    UpdateUI();
                    promotionBannerGO.SetActive(promotionService.hasPromotion);
                }
                else
                {
                    // ObserveEveryValueChanged checks the flag each frame, and First completes
                    // after the first true value, so UpdateUI and activation run once; AddTo(this)
                    // stops the watch if the banner is destroyed first.
                    store.ObserveEveryValueChanged(s => s.isReadyToShowPromotion)
                         .First(isReady => isReady)
                         .Do(_ => UpdateUI())
                         .Subscribe(_ => promotionBannerGO.SetActive(true))
                         .AddTo(this);
                }
            }
        }
        else
        {
            promotionBannerGO.SetActive(false);
            promotionService.OnInitialized += PromotionService_OnInitialized;
        }

        openPromotionButton.onClick.AddListener(CallOpenMenu);
    }

    private void OnDestroy()
    {
        promotionService.OnInitialized -= PromotionService_OnInitialized;
    }

    private void CallOpenMenu()
    {
        // Any unmatched value, null included, falls to the default and opens DynamicPromotionMenu.
        switch (remoteSettings.promotionMenuToOpen)
        {
            case "store":
                StoreMenu.Show();
                break;
            case "life production":
                LifeProductionMenu.Show();
                break;
            case "facebook connect":
                break;
            case "settings":
                SimpleMenu<Menus.MainMenu.SettingsMenu>.Show();
                break;
            default:
                DynamicPromotionMenu.Show();
                break;
        }
    }

    /// <summary>
    /// Same readiness handling as in Start, run once the service reports it has initialized.
    /// </summary>
    private void PromotionService_OnInitialized()
    {       
        if (promotionService.hasPromotion)
        {
            if (store.isReadyToShowPromotion)
            {
                UpdateUI();
                promotionBannerGO.SetActive(true);
            }
            else
            {
                store.ObserveEveryValueChanged(s => s.isReadyToShowPromotion)
                     .First(isReady => isReady)
                     .Do(_ => UpdateUI())
                     .Subscribe(_ => promotionBannerGO.SetActive(true))
                     .AddTo(this);
            }
        }
    }

    private void UpdateUI()
    {
    	// Any exception while filling the UI is logged and swallowed, so the caller still
    	// activates the banner afterwards.
    	try
    	{
    		promoData = promotionService.promotionData;

    		titleText.text = promoData.titleText;
    		
    		bodyText.text = promoData.bodyText;
    		bodySubText.text = promoData.bodySubText;

    		// Uses the outside image, while DynamicPromotionMenu shows insideBannerImage.
    		backgroundImage.sprite = fileCache.FetchFromMemory( promoData.outsideBannerImage);

    		// When the price setting is off the price text is blanked; otherwise "F" formats it
    		// fixed-point with the current culture's default decimal count.
    		if(remoteSettings.promotionShowItemPrice)
    			priceText.text = store.GetItemPrice(promoData.productID).ToString("F");
    		else
    			priceText.text = string.Empty;
    		
    	}
    	catch(System.Exception e)
    	{
    		Debug.LogException(e);
    	}
    }
}
