/*
 * Derives the game language from the device: Portuguese stays Portuguese, and every other language
 * becomes English.
 */
using UnityEngine;

public static class PlayerData {

	public static Language language {
		get {
			SystemLanguage systemLanguage = Application.systemLanguage;
			switch (systemLanguage) {
				case SystemLanguage.Portuguese:
					return Language.Portuguese;
				default:
					return Language.English;
			}
		}
	}
}
