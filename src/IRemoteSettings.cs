using System;

/// <summary>
/// Remotely tuned values for offers, rewards and banners; read them only after isInitialized is
/// true or OnLocalDataInitialized has fired.
/// </summary>
public interface IRemoteSettings
{
    event Action OnLocalDataInitialized;
    bool isInitialized { get; }

    /// <summary>
    /// Names such as showPrisionAvailableAtStart are contract members, so renaming one breaks every
    /// implementer.
    /// </summary>
    bool showPrisionAvailableAtStart {  get; }
    bool hasPurchaseMultiplier1000coins { get; }
    bool hasPurchaseMultiplier3000coins { get; }
    bool hasPurchaseMultiplier5000coins { get; }
    /// <summary>
    /// Each multiplier applies only when its matching has flag is true.
    /// </summary>
    float purchaseMultiplier1000coins { get; }
    float purchaseMultiplier3000coins { get; }
    float purchaseMultiplier5000coins { get; }

    bool hasDailyRewardMultiplier { get; }
    float dailyRewardMultiplier { get; }

    bool hasPromotion { get; }
    bool promotionShowItemPrice { get; }
    string promotionJson { get; }
    string promotionMenuToOpen {  get; } 

    bool hasImageAtMainMenu { get; }
    string imageAtMainMenuUrl { get; }

    DailyRewardSettings dailyRewardSettings { get; }
    LifeProductionSettings lifeProductionSettings { get; }
}
