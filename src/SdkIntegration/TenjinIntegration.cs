/*
 * Reports each successful store purchase to Tenjin as a transaction. It connects the Tenjin SDK at
 * construction and again every time the app resumes from a pause.
 */
using SdkIntegration.Store;
using UniRx;

namespace SdkIntegration
{
    public class TenjinIntegration
    {
        private const string API_KEY = "YOUR_TENJIN_API_KEY";

        private BaseTenjin tenjin;

        public TenjinIntegration(IStore store)
        {
            // Subscribed before the SDK instance is created; a purchase event raised in between
            // would reach the handler with tenjin still null.
            store.OnPurchaseSuccess += Store_OnPurchaseSucess;
            tenjin = Tenjin.getInstance(API_KEY);

            tenjin.Connect();

            // EveryApplicationPause emits true on pause and false on resume; only resumes trigger
            // a reconnect.
            Observable.EveryApplicationPause().Where(isPaused => !isPaused).Subscribe(_ => { tenjin.Connect(); });
        }

        private void Store_OnPurchaseSucess(MyProduct myProduct)
        {
            tenjin.Transaction(myProduct.id, myProduct.currencyCode, myProduct.quantity, myProduct.unitPrice,
                myProduct.transactionId, myProduct.receipt, string.Empty);
        }
    }
}
