/*
 * Example menu that reads a product from a text field and opens the Facebook Canvas Pay dialog for
 * one unit of it, sending the outcome to HandleResult.
 */
namespace Facebook.Unity.Example
{
    using UnityEngine;

    internal class Pay : MenuBase
    {
        private string payProduct = string.Empty;

        protected override void GetGui()
        {
            this.LabelAndTextField("Product: ", ref this.payProduct);
            if (this.Button("Call Pay"))
            {
                this.CallFBPay();
            }
            GUILayout.Space(10f);
        }

        private void CallFBPay()
        {
            // Quantity is fixed at 1 and the action at "purchaseitem"; only the product comes from
            // the field.
            FB.Canvas.Pay(
                product: this.payProduct,
                quantity: 1,
                action: "purchaseitem",
                callback: this.HandleResult);
        }
    }
}
