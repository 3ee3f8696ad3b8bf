using System.Collections;
using Renbevan.LocalizationTool;
using Services;
using TMPro;
using UnityEngine;
using Zenject;

/// <summary>
/// The main-menu navigation tutorial: once the mechanics tutorial is done, it asks the player to
/// start a life production and to open the daily reward, then marks the navigation tutorial done.
/// </summary>
public class TutorialMainMenu : MonoBehaviour
{
    public bool skipMenuTutorial;

    [SerializeField] private TextMeshProUGUI instructionText;

    [Inject] private Inventory inventory;
    [Inject] private LifeProductionService lifeProductionService;
    [Inject] private DailyRewardService dailyRewardService;

    public bool isRunningTutorial { get; private set; }

    private IEnumerator Start()
    {
        instructionText.gameObject.SetActive(false);
        if (inventory.tutorialMenuNavigation)
            yield break;

        if (!skipMenuTutorial)
        {
            while (!inventory.tutorialGameMechanics)
                yield return null;

            isRunningTutorial = true;
            instructionText.gameObject.SetActive(true);

            instructionText.text = LocalizationService.GetString("Tutorial Menu/life production");
            while (!lifeProductionService.isProducing)
                yield return null;

            instructionText.text = LocalizationService.GetString("Tutorial Menu/daily reward");
            while (dailyRewardService.HaveReward())
                yield return null;

            instructionText.gameObject.SetActive(false);
            isRunningTutorial = false;
        }

        inventory.tutorialMenuNavigation = true;
    }
}
