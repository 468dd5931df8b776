// Stand-in for the Soomla Store Unity SDK's StoreEvents (Soomla.Store): the store's event delegates,
// as static Action fields like the SDK's. They are emptied when the engine stand-in resets
// (UnityEngine.Engine.ResetHook), as a new process would start with none.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public static class StoreEvents
    {
        public static Action<int> OnUnexpectedStoreError;
        public static Action<PurchasableVirtualItem, string, Dictionary<string, string>> OnMarketPurchase;
        public static Action<PurchasableVirtualItem, string> OnItemPurchased;
        public static Action<VirtualGood, UpgradeVG> OnGoodUpgrade;
        public static Action<EquippableVG> OnGoodEquipped;
        public static Action<EquippableVG> OnGoodUnEquipped;
        public static Action<PurchasableVirtualItem> OnMarketRefund;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseStarted;
        public static Action<PurchasableVirtualItem> OnItemPurchaseStarted;
        public static Action<PurchasableVirtualItem> OnMarketPurchaseCancelled;
        public static Action<VirtualCurrency, int, int> OnCurrencyBalanceChanged;
        public static Action<VirtualGood, int, int> OnGoodBalanceChanged;
        public static Action OnBillingSupported;
        public static Action OnBillingNotSupported;
        public static Action OnSoomlaStoreInitialized;
        public static Action OnRestoreTransactionsStarted;
        public static Action<bool> OnRestoreTransactionsFinished;
        public static Action OnIabServiceStarted;
        public static Action OnIabServiceStopped;

        static StoreEvents()
        {
            Clear();
            // Each engine reset here sets every event back to an empty delegate and drops every
            // subscriber, whereas Soomla's fields are set once and keep their subscribers for the
            // life of the process.
            Engine.ResetHook += Clear;
        }

        private static void Clear()
        {
            OnUnexpectedStoreError = delegate { };
            OnMarketPurchase = delegate { };
            OnItemPurchased = delegate { };
            OnGoodUpgrade = delegate { };
            OnGoodEquipped = delegate { };
            OnGoodUnEquipped = delegate { };
            OnMarketRefund = delegate { };
            OnMarketPurchaseStarted = delegate { };
            OnItemPurchaseStarted = delegate { };
            OnMarketPurchaseCancelled = delegate { };
            OnCurrencyBalanceChanged = delegate { };
            OnGoodBalanceChanged = delegate { };
            OnBillingSupported = delegate { };
            OnBillingNotSupported = delegate { };
            OnSoomlaStoreInitialized = delegate { };
            OnRestoreTransactionsStarted = delegate { };
            OnRestoreTransactionsFinished = delegate { };
            OnIabServiceStarted = delegate { };
            OnIabServiceStopped = delegate { };
        }
    }
}
