/*
 * Read-only remote settings: purchase and daily reward multipliers, promotion and main menu image
 * options, and daily reward and life production settings, with an initialization flag and event.
 */
using System;

public interface IRemoteSettings
{
    event Action OnLocalDataInitialized;
    bool isInitialized { get; }

    /// <summary>
    /// Whether the main menu tells the player at start that the prison chapter is available.
    /// </summary>
    bool showPrisionAvailableAtStart {  get; }
    /// <summary>
    /// Purchase bonuses come as flag and value pairs, one pair for each coin pack of 1000, 3000 and
    /// 5000.
    /// </summary>
    bool hasPurchaseMultiplier1000coins { get; }
    bool hasPurchaseMultiplier3000coins { get; }
    bool hasPurchaseMultiplier5000coins { get; }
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
