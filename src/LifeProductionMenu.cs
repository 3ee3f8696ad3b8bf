/*
 * Shows the life production service's remaining time as hh:mm:ss, refreshed every second, with
 * buttons to request an ad that advances production, open the store, or close.
 */
using System;
using SdkIntegration.Ads;
using DG.Tweening;
using Services;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using UniRx;

public class LifeProductionMenu : SimpleMenu<LifeProductionMenu>
{
    [SerializeField]
    private Button showAdButton;

    [SerializeField]
    private Button buyLifeButton;

    [SerializeField]
    private Button closeButton;

    [SerializeField]
    private TextMeshProUGUI timerText;


    [Inject]
    private IAdsManager adsManager;

    [Inject]
    private LifeProductionService lifeProductionService;

    private void Start()
    {
    	buyLifeButton.onClick.AddListener(StoreMenu.Show);

        showAdButton.onClick.AddListener(() => { adsManager.RequestAdvanceLifeProduction(lifeProductionService); }); 
        closeButton.onClick.AddListener(Close);

        // Fills the text at once, since Interval first fires after one second; AddTo(this) ends
        // the ticking when the menu is destroyed.
        UpdateTimerText();    
        Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ => UpdateTimerText()).AddTo(this);
    }

    private void UpdateTimerText()
    {
        var time = lifeProductionService.GetRemainingTime();
        // A remaining time of 1 h 5 min 9 s shows as "01:05:09".
        timerText.text = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds); 
    }
}
