/*
 * Supplies fixed offline values through the remote-settings interface; everything is set once in
 * the constructor, and the private setters keep it unchanged. It reports itself initialized
 * straight away. It leaves every purchase and daily reward multiplier at 1 with its flag off,
 * disables the promotion and main-menu image, and uses the default daily reward and life
 * production settings.
 */
using System;

namespace DefaultNamespace.RemoteSettings {
	public class MockRemoteSettings : IRemoteSettings {
		public event Action OnLocalDataInitialized;

		public bool isInitialized { get; private set; }
		
		public bool showPrisionAvailableAtStart { get; private set; }

		public bool hasPurchaseMultiplier1000coins { get; private set; }
		public bool hasPurchaseMultiplier3000coins { get; private set; }
		public bool hasPurchaseMultiplier5000coins { get; private set; }
		
		public float purchaseMultiplier1000coins { get; private set; }
		public float purchaseMultiplier3000coins { get; private set; }
		public float purchaseMultiplier5000coins { get; private set; }

		public bool hasDailyRewardMultiplier { get; private set; }
		public float dailyRewardMultiplier { get; private set; }
		
		public bool hasPromotion { get; private set; }
		public bool promotionShowItemPrice { get; private set; }
		public string promotionJson { get; private set; }
		
		public string promotionMenuToOpen { get; private set; }

		public bool hasImageAtMainMenu { get; private set; }
		public string imageAtMainMenuUrl { get; private set; }

		public DailyRewardSettings dailyRewardSettings { get; private set; }
		
		public LifeProductionSettings lifeProductionSettings { get; private set; }

		/// <summary>
		/// With isInitialized already true, callers that check it read these values without
		/// waiting; promotionShowItemPrice is left at false, its default.
		/// </summary>
		public MockRemoteSettings() {
			isInitialized = true;
			showPrisionAvailableAtStart = true;
			// 1 is the neutral multiplier, matching RemoteSettings, which raises lower values to 1
			// and only flags values above it.
			float defaultPurchaseMultiplier = 1f;
			purchaseMultiplier5000coins = defaultPurchaseMultiplier;
			purchaseMultiplier3000coins = defaultPurchaseMultiplier;
			purchaseMultiplier1000coins = defaultPurchaseMultiplier;
			bool hasDefaultPurMul = false;
			hasPurchaseMultiplier5000coins = hasDefaultPurMul;
			hasPurchaseMultiplier3000coins = hasDefaultPurMul;
			hasPurchaseMultiplier1000coins = hasDefaultPurMul;
			dailyRewardMultiplier = 1;
			hasDailyRewardMultiplier = false;

			hasPromotion = false;
			promotionJson = string.Empty;

			promotionMenuToOpen = string.Empty;
			
			hasImageAtMainMenu = false;
			imageAtMainMenuUrl = string.Empty;

			dailyRewardSettings = DailyRewardSettings.@default;
			
			lifeProductionSettings = LifeProductionSettings.@default;
		}
	}
}
