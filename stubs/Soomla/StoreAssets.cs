// Stand-in for the Soomla Store Unity SDK (Soomla.Store): the store asset types the scripts declare
// (IStoreAssets, VirtualItem and its kinds, PurchaseWithMarket). The virtual currency wallet is real:
// balances are kept in PlayerPrefs through Soomla.KeyValueStorage and every change fires
// StoreEvents.OnCurrencyBalanceChanged.
using System;
using System.Collections.Generic;

namespace Soomla.Store
{
    public interface IStoreAssets
    {
        int GetVersion();
        VirtualCurrency[] GetCurrencies();
        VirtualGood[] GetGoods();
        VirtualCurrencyPack[] GetCurrencyPacks();
        VirtualCategory[] GetCategories();
    }

    public abstract class VirtualItem
    {
        public string Name;
        public string Description;
        public string ItemId;

        protected VirtualItem(string name, string description, string itemId)
        {
            Name = name;
            Description = description;
            ItemId = itemId;
        }

        /// <summary>Stores the item's metadata in the store's catalogue, replacing an item of the same id.</summary>
        public void Save(bool saveToDB)
        {
            // The saveToDB argument is ignored in this stub, so every call updates the catalogue,
            // whereas Soomla passes it on to StoreInfo.Save, where false leaves the item out of
            // the stored metadata.
            StoreInfo.Save(this);
        }
    }

    public class VirtualCurrency : VirtualItem
    {
        public VirtualCurrency(string name, string description, string itemId)
            : base(name, description, itemId)
        {
        }

        private string BalanceKey
        {
            get { return "currency." + ItemId + ".balance"; }
        }

        public int GetBalance()
        {
            string stored = KeyValueStorage.GetValue(BalanceKey);
            return string.IsNullOrEmpty(stored) ? 0 : int.Parse(stored);
        }

        public int Give(int amount)
        {
            return Give(amount, true);
        }

        public int Give(int amount, bool notify)
        {
            int balance = GetBalance() + amount;
            KeyValueStorage.SetValue(BalanceKey, balance.ToString());
            if (notify)
            {
                StoreEvents.OnCurrencyBalanceChanged(this, balance, amount);
            }
            return balance;
        }

        public int Take(int amount)
        {
            return Take(amount, true);
        }

        public int Take(int amount, bool notify)
        {
            int balance = GetBalance() - amount;
            // A balance never goes below zero; then nothing counts as taken.
            if (balance < 0)
            {
                balance = 0;
                amount = 0;
            }
            KeyValueStorage.SetValue(BalanceKey, balance.ToString());
            if (notify)
            {
                StoreEvents.OnCurrencyBalanceChanged(this, balance, -amount);
            }
            return balance;
        }

        public int ResetBalance(int balance, bool notify)
        {
            KeyValueStorage.SetValue(BalanceKey, balance.ToString());
            if (notify)
            {
                StoreEvents.OnCurrencyBalanceChanged(this, balance, 0);
            }
            return balance;
        }
    }

    public abstract class PurchaseType
    {
    }

    public class PurchaseWithMarket : PurchaseType
    {
        public readonly string ProductId;
        public readonly double Price;

        public PurchaseWithMarket(string productId, double price)
        {
            ProductId = productId;
            Price = price;
        }
    }

    public abstract class PurchasableVirtualItem : VirtualItem
    {
        public PurchaseType PurchaseType;

        protected PurchasableVirtualItem(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId)
        {
            PurchaseType = purchaseType;
        }

        /// <summary>What the buyer gets once the purchase is paid.</summary>
        internal abstract void GiveOnPurchase();
    }

    public class VirtualCurrencyPack : PurchasableVirtualItem
    {
        public int CurrencyAmount;
        public string CurrencyItemId;

        public VirtualCurrencyPack(string name, string description, string itemId, int currencyAmount, string currencyItemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
            CurrencyAmount = currencyAmount;
            CurrencyItemId = currencyItemId;
        }

        internal override void GiveOnPurchase()
        {
            VirtualCurrency currency = StoreInfo.GetItemByItemId(CurrencyItemId) as VirtualCurrency;
            if (currency == null)
            {
                throw new KeyNotFoundException("VirtualItemNotFoundException: currency " + CurrencyItemId);
            }
            currency.Give(CurrencyAmount);
        }
    }

    /// <summary>Named by the scripts only as a type (empty goods list, handler parameters).</summary>
    public abstract class VirtualGood : PurchasableVirtualItem
    {
        protected VirtualGood(string name, string description, string itemId, PurchaseType purchaseType)
            : base(name, description, itemId, purchaseType)
        {
        }
    }

    public class EquippableVG : VirtualGood
    {
        /// <summary>
        /// Only a private constructor exists here, so scripts cannot build this good, whereas
        /// Soomla's EquippableVG has a public constructor that also takes an equipping model.
        /// </summary>
        private EquippableVG()
            : base(null, null, null, null)
        {
        }

        /// <summary>
        /// GiveOnPurchase does nothing for this good in this stub.
        /// </summary>
        internal override void GiveOnPurchase()
        {
        }
    }

    public class UpgradeVG : VirtualGood
    {
        private UpgradeVG()
            : base(null, null, null, null)
        {
        }

        internal override void GiveOnPurchase()
        {
        }
    }

    /// <summary>
    /// This category is empty in this stub, whereas Soomla's VirtualCategory carries a name and the
    /// item ids of its goods.
    /// </summary>
    public class VirtualCategory
    {
    }
}
