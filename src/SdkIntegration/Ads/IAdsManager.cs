/*
 * Contract for ad requests that rewind a turn or advance life production.
 */
using Services;
namespace SdkIntegration.Ads
{
    public interface IAdsManager
    {
        void RequestRewindTurn(IGameManager gameManager);
        void RequestAdvanceLifeProduction(LifeProductionService lifeProductionService);
    }
}
