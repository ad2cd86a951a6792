// Stand-in for Unity IAP (UnityEngine.Purchasing): only the types the shop names; no store, nothing is ever paid here.
namespace UnityEngine.Purchasing
{
    public class Product
    {
        public string receipt;
        public string transactionID;
    }

    public enum PurchaseFailureReason
    {
        PurchasingUnavailable,
        ExistingPurchasePending,
        ProductUnavailable,
        SignatureInvalid,
        UserCancelled,
        PaymentDeclined,
        DuplicateTransaction,
        Unknown
    }
}
