/*
 * Daily reward timing and coin amount, filled from JSON by the attribute keys, with a default of
 * 1440 minutes and 100 coins.
 */
using Newtonsoft.Json;

public struct DailyRewardSettings {

	public DailyRewardSettings(int processTimeInMinutes, int rewardCoins) : this() {
		this.processTimeInMinutes = processTimeInMinutes;
		this.rewardCoins = rewardCoins;
	}

	[JsonProperty("wait_minutes")]
	public int processTimeInMinutes { get; set; }

	[JsonProperty("reward_coins")]
	public int rewardCoins { get; set; }

	public static readonly DailyRewardSettings @default = new DailyRewardSettings(1440, 100);
}
