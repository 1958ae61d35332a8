// Stand-in for CompleteProject.Purchaser (the Unity IAP sample script the game holds on its SystemManager
// prefab). There is no store here: the store initializes on Start with no receipt, and every purchase
// answers unpaid (PaymentDeclined). Only a test's own call may set testPurchaseSucceeds; nothing else does.
using System;
using UnityEngine;
using UnityEngine.Purchasing;

namespace CompleteProject
{
    public class Purchaser : MonoBehaviour
    {
        public static bool testPurchaseSucceeds;

        public Action<bool> onInitialiezed { get; set; }
        public Action<bool, PurchaseFailureReason> onPurchaseFinished { get; set; }

        readonly Product product = new Product("remove_ads", new ProductMetadata("¥480", "Remove ads", "Removes the advertisements"));
        bool initialized;

        void Start()
        {
            initialized = true;
            onInitialiezed?.Invoke(product.hasReceipt);
        }

        public bool IsInitialized() => initialized;

        public Product GetProductInfo() => initialized ? product : null;

        public void BuyNonConsumable()
        {
            if (!initialized)
            {
                onPurchaseFinished?.Invoke(false, PurchaseFailureReason.PurchasingUnavailable);
                return;
            }
            if (testPurchaseSucceeds)
            {
                product.hasReceipt = true;
                onPurchaseFinished?.Invoke(true, PurchaseFailureReason.Unknown);
                return;
            }
            onPurchaseFinished?.Invoke(false, PurchaseFailureReason.PaymentDeclined);
        }
    }
}
