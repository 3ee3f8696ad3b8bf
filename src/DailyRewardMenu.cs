/*
 * Shows the daily reward screen. Zenject calls Constructor, which hooks the reward service's
 * OnGiveReward event and sets the multiplier badge from remote settings, and the button bound in
 * Start asks the service to try giving the reward. When the service raises the event, the menu
 * plays a sound and coin particles and closes itself 1.5 seconds later. The handler is removed
 * again in OnDestroy.
 */
using System;
using Renbevan.LocalizationTool;
using Services;
using AudioSystem;
using SdkIntegration.Store;
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using TMPro;
using UniRx;

public class DailyRewardMenu : Menu<DailyRewardMenu>
{
    [SerializeField]
    private Button getRewardButton;
    
    [Space]
    [SerializeField]
    private AudioGroup giveRewardSound;

    
    [Header("Multiplier")]
    public GameObject rewardMultiplierGO;
    public TextMeshProUGUI rewardMultiplierText;

    
    private DailyRewardService dailyRewardService;
    private IRemoteSettings remoteSettings;

    [Inject]
    public void Constructor(DailyRewardService dailyRewardService, IRemoteSettings remoteSettings)
    {
        this.remoteSettings = remoteSettings;
        this.dailyRewardService = dailyRewardService;
        this.dailyRewardService.OnGiveReward += DailyRewardService_OnGiveReward;

        RewardMultipler();
    }

    private void Start()
    {
        getRewardButton.onClick.AddListener(dailyRewardService.TryGiveReward);
    }

    private void RewardMultipler()
    {
        rewardMultiplierGO.SetActive(remoteSettings.hasDailyRewardMultiplier);
        // A multiplier of 2 shows as "x2"; the text is set even when the badge is hidden.
        rewardMultiplierText.text = "x" + remoteSettings.dailyRewardMultiplier.ToString();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        dailyRewardService.OnGiveReward -= DailyRewardService_OnGiveReward;
    }

    private void DailyRewardService_OnGiveReward()
    {
        giveRewardSound.Play();
        MainMenu.instance.PlayCoinsParticles();
        // AddTo(this) disposes the timer if the menu is destroyed before it fires.
        Observable.Timer(TimeSpan.FromSeconds(1.5f))
            .Subscribe(_ => { Close(); }).AddTo(this);
    }

    public static void Show()
    {
        Open(true);
    }
}
