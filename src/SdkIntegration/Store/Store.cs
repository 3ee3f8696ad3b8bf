/*
 * Defines MyProduct, the purchase record that stores pass to OnPurchaseSuccess subscribers. It
 * carries the product ID, unit price, quantity, currency code, transaction ID and receipt, with
 * empty strings where a store has none.
 */
using ApplicationSetup.Stages;
using UnityEngine;
using UnityEngine.Purchasing;

namespace SdkIntegration.Store
{
    public struct MyProduct
    {
        public MyProduct(string id, double unitPrice, int quantity,
            string currencyCode, string transactionId, string receipt)
        {
            this.id = id;
            this.unitPrice = unitPrice;
            this.quantity = quantity;
            this.currencyCode = currencyCode;
            this.transactionId = transactionId;
            this.receipt = receipt;
        }

        public string id;
        public double unitPrice;
        public int quantity;
        public string currencyCode;
        public string transactionId;
        public string receipt;
    }
}
