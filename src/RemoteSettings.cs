/*
 * Loads game tuning values from Firebase Remote Config into the properties of the remote-settings
 * interface. The constructor fills neutral defaults, and Zenject's Initialize starts an
 * asynchronous fetch. Only a successful fetch activates the values, parses them into the
 * properties, sets isInitialized and raises OnLocalDataInitialized. A faulted or cancelled fetch
 * just logs, so the defaults stay, isInitialized stays false and the event is not raised. Numbers
 * are parsed with invariant culture after commas become dots, and on/off values are matched
 * against a few lowercase words.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;
using UnityEngine;
using Firebase.RemoteConfig;
using Zenject;
using Debug = UnityEngine.Debug;

public class RemoteSettings : IRemoteSettings, IInitializable {
	public event Action OnLocalDataInitialized;

	public RemoteSettings() {
		if (Debug.isDebugBuild) {
			FirebaseRemoteConfig.Settings = new ConfigSettings {
				IsDeveloperMode = true,
			};
		}
		
		// These defaults stand until a fetch succeeds; the two settings structs also keep them
		// when their remote JSON is empty.
		dailyRewardSettings = DailyRewardSettings.@default;
		lifeProductionSettings = LifeProductionSettings.@default;
		
		// 1 is the neutral multiplier: the setters below raise anything lower to 1 and only flag
		// values above it.
		var defaultMultiplier = 1f;
		dailyRewardMultiplier = defaultMultiplier;
		purchaseMultiplier5000coins = defaultMultiplier;
		purchaseMultiplier3000coins = defaultMultiplier;
		purchaseMultiplier1000coins = defaultMultiplier;

		promotionJson = promotionMenuToOpen = string.Empty;
	}

	/// <summary>
	/// Remote Config key names read in InitializeLocalData.
	/// </summary>
	private static class K {

		public const string COIN_PURCHASE_MULTIPLIER_1000COINS = "purchase_multiplier_1000";
		public const string COIN_PURCHASE_MULTIPLIER_3000COINS = "purchase_multiplier_3000";
		public const string COIN_PURCHASE_MULTIPLIER_5000COINS = "purchase_multiplier_5000";
		public const string DAILY_REWARD_MULTIPLIER = "daily_reward_multiplier";
		public const string DAILY_REWARD_SETTINGS = "daily_reward_settings";
		public const string PROMOTION_JSON = "promotion";
		public const string PROMOTION_MENU_TO_OPEN = "promotion_menu_to_open";
		public const string PROMOTION_SHOW_ITEM_PRICE = "promotion_show_item_price";
		public const string IMAGE_AT_MAIN_MENU = "show_image_at_main_menu";
		public const string LIFE_PRODUCTION_SETTINGS_JSON = "life_production_settings";
		
		public const string SHOW_PRISION_AVAILABLE_AT_START = "show_prision_available_at_start";
	}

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

	public void Initialize() {
		FetchFirebaseData();
	}

	private void FetchFirebaseData() {
		// The five-minute cache expiration lets a fetch reuse values fetched within that window
		// rather than contact the server.
		FirebaseRemoteConfig.FetchAsync(TimeSpan.FromMinutes(5))
			.ContinueWith(task => {
				// Both failure paths return before activation, so nothing below runs and the
				// properties keep their constructor defaults.
				if (task.IsFaulted) {
					Debug.LogException(task.Exception);
					
					return;
				}

				if (task.IsCanceled) {
					Debug.LogErrorFormat("{0}: Falha ao baixar dados do Firebase Remote Settings, tarefa foi cancelada de forma inesperada", GetType().Name);
					
					return;
				}

				// Activation makes the fetched values the ones GetValue returns; reading without
				// it would give the previously active set.
				FirebaseRemoteConfig.ActivateFetched();

				InitializeLocalData();
			});
	}

	/// <summary>
	/// Pull data from firebase and stores locally, then call <see cref="OnLocalDataInitialized"/>
	/// </summary>
	private void InitializeLocalData() {
		var purchaseMultiplier1000Coins = FirebaseRemoteConfig.GetValue(K.COIN_PURCHASE_MULTIPLIER_1000COINS).StringValue;
		var purchaseMultiplier3000Coins = FirebaseRemoteConfig.GetValue(K.COIN_PURCHASE_MULTIPLIER_3000COINS).StringValue;
		var purchaseMultiplier5000Coins = FirebaseRemoteConfig.GetValue(K.COIN_PURCHASE_MULTIPLIER_5000COINS).StringValue;
		
		SetPurchaseMultipliers(purchaseMultiplier1000Coins, purchaseMultiplier3000Coins, purchaseMultiplier5000Coins);

		var dailyRewardMultiplier = FirebaseRemoteConfig.GetValue(K.DAILY_REWARD_MULTIPLIER).StringValue;
		var dailyRewardSettingsJson = FirebaseRemoteConfig.GetValue(K.DAILY_REWARD_SETTINGS).StringValue;
		// An empty value keeps the current daily reward settings; otherwise the JSON, keyed as in
		// DailyRewardSettings, is deserialized in their place.
		if (!string.IsNullOrEmpty(dailyRewardSettingsJson)) {
			dailyRewardSettings = JsonConvert.DeserializeObject<DailyRewardSettings>(dailyRewardSettingsJson);
		}
		SetDailyRewardMultiplier(dailyRewardMultiplier);

		var urlImageAtMainMenu = FirebaseRemoteConfig.GetValue(K.IMAGE_AT_MAIN_MENU).StringValue;
		// An empty value means no image; any other string is kept as the URL.
		hasImageAtMainMenu = !string.IsNullOrEmpty(urlImageAtMainMenu);
		imageAtMainMenuUrl = urlImageAtMainMenu;
		
		var promotionJson = FirebaseRemoteConfig.GetValue(K.PROMOTION_JSON).StringValue;
		var promotionShowItemPrice = FirebaseRemoteConfig.GetValue(K.PROMOTION_SHOW_ITEM_PRICE).StringValue;
		promotionMenuToOpen = FirebaseRemoteConfig.GetValue(K.PROMOTION_MENU_TO_OPEN).StringValue;
		SetPromotionString(promotionJson, promotionShowItemPrice);

		var lifeProductionSettingsJson = FirebaseRemoteConfig.GetValue(K.LIFE_PRODUCTION_SETTINGS_JSON).StringValue;
		if (!string.IsNullOrEmpty(lifeProductionSettingsJson)) {
			lifeProductionSettings = JsonConvert.DeserializeObject<LifeProductionSettings>(lifeProductionSettingsJson);
		}

		var showPrisionAvailableAtStart = FirebaseRemoteConfig.GetValue(K.SHOW_PRISION_AVAILABLE_AT_START).StringValue;
		// Matching is exact and case-sensitive: "yes" or "true" enable it, while "True", "1" or an
		// empty value leave it false.
		switch (showPrisionAvailableAtStart) {
			case "yes":
			case "true":
				this.showPrisionAvailableAtStart = true;
				break;
			default:
				this.showPrisionAvailableAtStart = false;
				break;
		}
		
		// The flag is set before the event, so handlers that read isInitialized see true.
		isInitialized = true;
		OnLocalDataInitialized?.Invoke();
	}

	/// <summary>
	/// An empty or null promotion string turns the promotion off and stores empty. The price flag
	/// accepts "true", "yes" or "1", unlike the prison flag, which rejects "1".
	/// </summary>
	public void SetPromotionString(string promotionJson, string showItemPriceText) {
		hasPromotion = !string.IsNullOrEmpty(promotionJson);
		
		this.promotionJson = hasPromotion ? promotionJson : string.Empty;
		
		if (string.IsNullOrEmpty(showItemPriceText)) {
			promotionShowItemPrice = false;
			return;
		}
		
		switch (showItemPriceText) {
			case "true":
			case "yes":
			case "1":
				promotionShowItemPrice = true;
				break;
			default:
				promotionShowItemPrice = false;
				break;
		}
	}

	public void SetPurchaseMultipliers(string _1000Coins, string _3000Coins, string _5000Coins) {
		if (string.IsNullOrEmpty(_1000Coins)) _1000Coins = "1";
		if (string.IsNullOrEmpty(_3000Coins)) _3000Coins = "1";
		if (string.IsNullOrEmpty(_5000Coins)) _5000Coins = "1";
		
		// Commas become dots so both decimal styles parse under invariant culture: "1,5" becomes
		// "1.5" and parses as 1.5.
		_1000Coins = _1000Coins.Replace(',', '.');
		_3000Coins = _3000Coins.Replace(',', '.');
		_5000Coins = _5000Coins.Replace(',', '.');

		// A has-flag is only ever raised here, for values strictly above 1; exactly 1 or less
		// leaves it as it was.
		if (float.TryParse(_1000Coins, NumberStyles.Float, CultureInfo.InvariantCulture, out float _1000Mult) && _1000Mult > 1) 
			hasPurchaseMultiplier1000coins = true;
		
		if (float.TryParse(_3000Coins, NumberStyles.Float, CultureInfo.InvariantCulture, out float _3000Mult) && _3000Mult > 1) 
			hasPurchaseMultiplier3000coins = true;
		
		if (float.TryParse(_5000Coins, NumberStyles.Float, CultureInfo.InvariantCulture, out float _5000Mult) && _5000Mult > 1) 
			hasPurchaseMultiplier5000coins = true;

		// A failed TryParse leaves 0, so unparsable text is raised to 1 along with any value below
		// 1; for example, "0.5" becomes 1.
		if (_1000Mult < 1)
			_1000Mult = 1;
		
		if (_3000Mult < 1)
			_3000Mult = 1;
		
		if (_5000Mult < 1)
			_5000Mult = 1;

		purchaseMultiplier1000coins = _1000Mult;
		purchaseMultiplier3000coins = _3000Mult;
		purchaseMultiplier5000coins = _5000Mult;
	}
	
	/// <summary>
	/// Same steps as the purchase multipliers: "2,5" yields 2.5 and sets the flag, while "abc"
	/// parses to 0 and is stored as 1.
	/// </summary>
	public void SetDailyRewardMultiplier(string dailyRewardMultiplierString) {
		if (string.IsNullOrEmpty(dailyRewardMultiplierString))
			dailyRewardMultiplierString = "1";
		
		dailyRewardMultiplierString = dailyRewardMultiplierString.Replace(',', '.');
		
		if (float.TryParse(dailyRewardMultiplierString, NumberStyles.Float, CultureInfo.InvariantCulture, out float dailyRewardMult) && dailyRewardMult > 1) 
			hasDailyRewardMultiplier = true;

		if (dailyRewardMult < 1)
			dailyRewardMult = 1;
		
		dailyRewardMultiplier = dailyRewardMult;
	}
}
