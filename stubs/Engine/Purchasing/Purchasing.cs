// Stand-in for Unity IAP (UnityEngine.Purchasing): no store, nothing is ever paid here: a purchase fails as declined.
// Only a test's own call may set Paid, for its next purchase, which then completes with a paid transaction.
using System;
using System.Collections.Generic;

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

    // The codeless IAP button: a click on its Button buys its product; the scene wires the two results to the shop.
    public class IAPButton : MonoBehaviour
    {
        public static bool Paid;
        static readonly HashSet<string> paid = new HashSet<string>();

        public Action<Product> onPurchaseComplete;
        public Action<Product, PurchaseFailureReason> onPurchaseFailed;

        /// <summary>The store's answer to the game's server: was this transaction paid?</summary>
        public static bool WasPaid(string transactionID) => transactionID != null && paid.Contains(transactionID);

        void Start()
        {
            GetComponent<UI.Button>().onClick.AddListener(PurchaseProduct);
        }

        public void PurchaseProduct()
        {
            var product = new Product();
            if (!Paid)
            {
                onPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            Paid = false;
            product.transactionID = Guid.NewGuid().ToString("N");
            product.receipt = "paid";
            paid.Add(product.transactionID);
            onPurchaseComplete(product);
        }
    }
}
