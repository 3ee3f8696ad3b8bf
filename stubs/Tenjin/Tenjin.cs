// Stands in for the Tenjin attribution SDK: nothing is sent; connects and purchase transactions are written
// to the log. The RSG namespace (a promise library the game imports but does not call) holds only a placeholder.
using UnityEngine;

public static class Tenjin
{
    public static BaseTenjin getInstance(string apiKey) => new BaseTenjin();
}

public class BaseTenjin
{
    internal BaseTenjin() { }

    public void Connect() => Debug.Log("Tenjin: connect");

    public void Transaction(string productId, string currencyCode, int quantity, double unitPrice, string transactionId,
        string receipt, string signature) =>
        Debug.Log($"Tenjin: transaction {productId} x{quantity} at {unitPrice} {currencyCode} ({transactionId})");
}

namespace RSG
{
    /// <summary>Only so the namespace exists in the assembly.</summary>
    internal static class Placeholder { }
}
