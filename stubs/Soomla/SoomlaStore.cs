// Stand-in for the Soomla Store Unity SDK (Soomla.Store): SoomlaStore, the store catalogue
// (StoreInfo) and StoreInventory.BuyItem. Billing is a stand-in that answers unpaid: a market
// purchase fires the purchase-started events, then OnMarketPurchaseCancelled, and grants nothing.
// Only a test's own call to SoomlaStore.MarkNextPurchasePaid() (stand-in only) makes the next market
// purchase succeed as Soomla reports one: the pack's currency is credited, then OnMarketPurchase (with
// a receipt in extra["originalJson"], which the market records and the server stand-in's receipt check
// accepts once) and OnItemPurchased fire. State is cleared when the engine
// stand-in resets (UnityEngine.Engine.ResetHook), as a new process would start.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Soomla.Store
{
    public static class SoomlaStore
    {
        private static bool nextPurchasePaid;

        static SoomlaStore()
        {
            Engine.ResetHook += () =>
            {
                Initialized = false;
                nextPurchasePaid = false;
            };
        }

        public static bool Initialized { get; private set; }

        public static bool Initialize(IStoreAssets storeAssets)
        {
            if (Initialized)
            {
                Debug.LogError("SoomlaStore.Initialize: the store is set up already; a second call does nothing");
                return false;
            }
            foreach (VirtualCurrency currency in storeAssets.GetCurrencies())
            {
                StoreInfo.Save(currency);
            }
            foreach (VirtualCurrencyPack pack in storeAssets.GetCurrencyPacks())
            {
                StoreInfo.Save(pack);
            }
            foreach (VirtualGood good in storeAssets.GetGoods())
            {
                StoreInfo.Save(good);
            }
            Initialized = true;
            Engine.Log("Soomla SoomlaStore.Initialize version " + storeAssets.GetVersion());
            StoreEvents.OnSoomlaStoreInitialized();
            return true;
        }

        public static void StartIabServiceInBg()
        {
            Engine.Log("Soomla StartIabServiceInBg");
            StoreEvents.OnIabServiceStarted();
        }

        public static void StopIabServiceInBg()
        {
            Engine.Log("Soomla StopIabServiceInBg");
            StoreEvents.OnIabServiceStopped();
        }

        /// <summary>Stand-in only, for tests: the next market purchase is paid.</summary>
        public static void MarkNextPurchasePaid()
        {
            nextPurchasePaid = true;
        }

        // The market's record of paid purchases, by receipt; the server stand-in checks a receipt here once.
        private static readonly HashSet<string> paidReceipts = new HashSet<string>();

        /// <summary>Stand-in only: the market's answer to a server's receipt check (true once per paid purchase).</summary>
        public static bool ConsumeReceipt(string originalJson)
        {
            lock (paidReceipts)
            {
                return originalJson != null && paidReceipts.Remove(originalJson);
            }
        }

        internal static void BuyWithMarket(PurchasableVirtualItem item, string payload)
        {
            PurchaseWithMarket market = (PurchaseWithMarket)item.PurchaseType;
            Engine.Log("Soomla market purchase \"" + market.ProductId + "\" price " + market.Price);
            StoreEvents.OnMarketPurchaseStarted(item);
            if (!nextPurchasePaid)
            {
                Engine.Log("Soomla market purchase \"" + market.ProductId + "\" cancelled (not paid)");
                StoreEvents.OnMarketPurchaseCancelled(item);
                return;
            }
            nextPurchasePaid = false;
            string orderId = "GPA." + Guid.NewGuid().ToString("N");
            string originalJson = "{\"orderId\":\"" + orderId + "\",\"productId\":\"" + market.ProductId
                + "\",\"purchaseTime\":" + DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
                + ",\"purchaseState\":0,\"developerPayload\":\"" + payload
                + "\",\"purchaseToken\":\"" + Guid.NewGuid().ToString("N") + "\"}";
            Dictionary<string, string> extra = new Dictionary<string, string>();
            extra["originalJson"] = originalJson;
            lock (paidReceipts)
            {
                paidReceipts.Add(originalJson);
            }
            Engine.Log("Soomla market purchase \"" + market.ProductId + "\" paid (stand-in)");
            // Soomla credits the item before the purchase events reach the game.
            item.GiveOnPurchase();
            StoreEvents.OnMarketPurchase(item, payload, extra);
            StoreEvents.OnItemPurchased(item, payload);
        }
    }

    /// <summary>The store catalogue: items by item id.</summary>
    internal static class StoreInfo
    {
        private static readonly Dictionary<string, VirtualItem> items = new Dictionary<string, VirtualItem>();

        static StoreInfo()
        {
            Engine.ResetHook += () => items.Clear();
        }

        public static void Save(VirtualItem item)
        {
            items[item.ItemId] = item;
        }

        public static VirtualItem GetItemByItemId(string itemId)
        {
            VirtualItem item;
            items.TryGetValue(itemId, out item);
            return item;
        }
    }

    public static class StoreInventory
    {
        public static void BuyItem(string itemId)
        {
            PurchasableVirtualItem item = StoreInfo.GetItemByItemId(itemId) as PurchasableVirtualItem;
            if (item == null)
            {
                throw new KeyNotFoundException("VirtualItemNotFoundException: no purchasable item with id " + itemId);
            }
            StoreEvents.OnItemPurchaseStarted(item);
            SoomlaStore.BuyWithMarket(item, "");
        }
    }
}
