/*
 * Grants each rewarded-ad request immediately, without showing any ad.
 */
using Services;
using UnityEngine;

namespace SdkIntegration.Ads
{
    public class MockAdsManager : IAdsManager
    {
        private readonly LifeProductionService lifeProductionService;

        public MockAdsManager(LifeProductionService lifeProductionService)
        {
            this.lifeProductionService = lifeProductionService;
        }

        public void RequestAdvanceLifeProduction(LifeProductionService lifeProduction)
        {
            // Uses the service passed to the constructor; the lifeProduction argument is ignored.
            lifeProductionService.Advance();
            if (MainMenu.instance != null) MainMenu.instance.PlayCoinsParticles();
        }

        public void RequestRewindTurn(IGameManager gameManager)
        {
            // Undoes the turn before hiding the game-over menu, which is the reverse of the order
            // AdsManager_Appodeal uses.
            gameManager.UndoLastTurn();
            GameoverMenu.Hide();
        }
    }
}
