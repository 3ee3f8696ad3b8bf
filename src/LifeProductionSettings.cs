/*
 * Life regeneration settings read from JSON by the attribute keys: minutes per production cycle,
 * lives granted per cycle, minutes an ad advances and coins for watching an ad.
 */
using Newtonsoft.Json;

public struct LifeProductionSettings {

	public LifeProductionSettings(int productionTimeMinutes, int lifesPerProduction, int adsAccelerateMinutes, int watchAdsRewardCoins) : this() {
		this.lifesPerProduction    = lifesPerProduction;
		this.watchAdsRewardCoins   = watchAdsRewardCoins;
		this.adsAccelerateMinutes  = adsAccelerateMinutes;
		this.productionTimeMinutes = productionTimeMinutes;
	}

	[JsonProperty("production_minutes")]
	public int productionTimeMinutes { get; set; }

	[JsonProperty("lifes_per_production")]
	public int lifesPerProduction { get; set; }

	[JsonProperty("ads_advance_minutes")]
	public int adsAccelerateMinutes { get; set; }

	[JsonProperty("ads_advance_reward_coins")]
	public int watchAdsRewardCoins { get; set; }

	/// <summary>
	/// Default: 180-minute cycles granting 3 lives, with 30 minutes advanced and 25 coins per ad.
	/// </summary>
	public static readonly LifeProductionSettings @default = new LifeProductionSettings(180, 3, 30, 25);
}
