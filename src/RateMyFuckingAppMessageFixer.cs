/*
 * Sets up the native rate-my-app prompt at Zenject initialization. It fixes the prompt timing and
 * makes this object the prompt's delegate. As delegate it always allows the dialog and fills its
 * title, message and button texts from localization right before it is shown.
 */
using Renbevan.LocalizationTool;
using VoxelBusters.NativePlugins;
using Zenject;

public class RateMyFuckingAppMessageFixer : IInitializable, IRateMyAppDelegate {

	public void Initialize() {
		RateMyAppSettings settings = NPSettings.Utility.RateMyApp;

		settings.ShowFirstPromptAfterHours = 1;
		settings.SuccessivePromptAfterHours = 1;
		settings.SuccessivePromptAfterLaunches = 3;
		
		// Timing is applied even without a prompt instance; only the delegate registration is
		// skipped.
		if (NPBinding.Utility.RateMyApp == null) return;
		
		NPBinding.Utility.RateMyApp.Delegate = this;
	}

	public bool CanShowRateMyAppDialog() {
		return true;
	}

	public void OnBeforeShowingRateMyAppDialog() {
		RateMyAppSettings settings = NPSettings.Utility.RateMyApp;
		settings.Title = LocalizationService.GetString("AppEvaluation/title");
		settings.Message = LocalizationService.GetString("AppEvaluation/body");
		settings.DontAskButtonText = LocalizationService.GetString("AppEvaluation/never");
		settings.RemindMeLaterButtonText = LocalizationService.GetString("AppEvaluation/later");
		settings.RateItButtonText = LocalizationService.GetString("AppEvaluation/yes");
	}
}
