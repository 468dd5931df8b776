/*
 * Subscribes to every Soomla StoreEvents event, but only onMarketPurchase and onItemPurchased do
 * any work. Which of the two acts depends on GameManager's target market, because they test the
 * same market value in opposite ways. onMarketPurchase, outside the editor, shows a validating
 * view and sends the purchase JSON to ParseHelper.ValidatePurchase. Its callbacks then credit the
 * gem pack or report failure. onItemPurchased credits at once without validation. Pack amounts and
 * prices come from AppConfig by store item id, while the offer pack instead posts
 * ShopOfferPurchased.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Soomla;
using Soomla.Store;

public class CustomEventHandler {

    /// <summary>
    /// The events are static, so these handlers stay registered as long as the events hold this
    /// instance, and each new instance adds another full set.
    /// </summary>
    public CustomEventHandler(){
        StoreEvents.OnGoodUpgrade += onGoodUpgrade;
        StoreEvents.OnGoodEquipped += onGoodEquipped;
        StoreEvents.OnMarketRefund += onMarketRefund;
        StoreEvents.OnItemPurchased += onItemPurchased;
        StoreEvents.OnMarketPurchase += onMarketPurchase;
        StoreEvents.OnGoodUnEquipped += onGoodUnequipped;
        StoreEvents.OnBillingSupported += onBillingSupported;
        StoreEvents.OnGoodBalanceChanged += onGoodBalanceChanged;
        StoreEvents.OnBillingNotSupported += onBillingNotSupported;
        StoreEvents.OnItemPurchaseStarted += onItemPurchaseStarted;
        StoreEvents.OnUnexpectedStoreError += onUnexpectedStoreError;
        StoreEvents.OnMarketPurchaseStarted += onMarketPurchaseStarted;
        StoreEvents.OnCurrencyBalanceChanged += onCurrencyBalanceChanged;
        StoreEvents.OnSoomlaStoreInitialized += onSoomlaStoreInitialized;
        StoreEvents.OnMarketPurchaseCancelled += onMarketPurchaseCancelled;
        StoreEvents.OnRestoreTransactionsStarted += onRestoreTransactionsStarted;
        StoreEvents.OnRestoreTransactionsFinished += onRestoreTransactionsFinished;
        StoreEvents.OnIabServiceStarted += onIabServiceStarted;
        StoreEvents.OnIabServiceStopped += onIabServiceStopped;
    }

    /// <summary>
    /// The empty handlers give these store events no effect.
    /// </summary>
    public void onUnexpectedStoreError(int errorCode) {
    }
    
    /// <summary>
    /// Does nothing in the editor or for any other market. For a gem pack, ShemshUsed is posted
    /// with the amount before validation, and ShemshCrafted with the amount only on success.
    /// Reading extra["originalJson"] throws if that key is absent.
    /// </summary>
    public void onMarketPurchase(PurchasableVirtualItem pvi, string payload, Dictionary<string, string> extra) {

        if (Application.isEditor)
            return;   

        if (GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar)
        {
        GUIManager.instance._newVersionView.Open("ValidatingPurchase", true);
        
        if (pvi.ItemId != CustomIStoreAsset.offer_PACK.ItemId)
        {
            TakeShemsh(AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
            GiveShemsh(0);
        }
        
        ParseHelper.ValidatePurchase(extra["originalJson"], delegate
                                     {
                                        GUIManager.instance._newVersionView.ForceClose();                                                                                  
                                        GUIManager.instance._alertView.Open("ValidatingPurchaseSucceed");
            
                                        if (pvi.ItemId != CustomIStoreAsset.offer_PACK.ItemId)
                                        {                   
                // The price is cast to int before sending, which drops any fraction, so 4.99
                // becomes 4.
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent("IRR", (int)AppConfig.GetGemPackWithStoreID(pvi.ItemId).price,"Shemsh Pack",pvi.ItemId,"Shop");
                                            GiveShemsh(AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
                GiveShemsh(0);
                TrackTransaction (UserBehaviourTracker.ActionType.Buy_Shemsh,AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
                                        }
                                        else
                                        {
                                            ChatRoom.Chat(new ChatEventArgs(ChatType.ShopOfferPurchased));
                                        }                             
            
                                     }, delegate
                                     {
                // On failure the view is closed, an alert is shown and the failed attempt is
                // tracked with the pack amount. No ShemshCrafted event with a nonzero amount is
                // posted.
                GUIManager.instance._newVersionView.ForceClose();
            GUIManager.instance._alertView.Open("ValidatingPurchaseFailed");
                GiveShemsh(0);
                TrackTransaction (UserBehaviourTracker.ActionType.Failed_To_Buy_Shemsh,AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
                                     });
        }
    }

    private void TrackTransaction(UserBehaviourTracker.ActionType type, int count)
    {
        ChatRoom.Chat(new ChatEventArgs()
                      {
                          chatType = ChatType.TrackBehaviour,
                          intValue = count,
                          behaviourType = type
                      });

    }

    /// <summary>
    /// Always posts ShemshCrafted with the count. Only a positive count calls BoroBala at the gem
    /// pack's position in the shop view, so calls with 0 post the event alone.
    /// </summary>
    void GiveShemsh(int count)
    {
        ChatRoom.Chat(new ChatEventArgs()
                      {
                          chatType = ChatType.ShemshCrafted,
                          intValue = count
                      });
        if (count > 0)
            Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, GUIManager.instance._gemShopView.GetGemPackPosition(count), count, true, null);
    }

    void TakeShemsh(int count)
    {
        ChatRoom.Chat(new ChatEventArgs()
                      {
                          chatType = ChatType.ShemshUsed,
                          intValue = count
                      });
    }
    
    public void onMarketRefund(PurchasableVirtualItem pvi) {
    }
    
    /// <summary>
    /// Acts only for markets that onMarketPurchase skips, so for any one market just one of the two
    /// handlers credits purchases.
    /// </summary>
    public void onItemPurchased(PurchasableVirtualItem pvi, string payload) {
        if (GameManager.instance._targetMarket != GameManager.TargetMarket.CafeBazaar)
        {
            if (pvi.ItemId != CustomIStoreAsset.offer_PACK.ItemId)
            {
                TakeShemsh(AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
                GiveShemsh(0);
            }

            // A gem pack posts ShemshUsed and ShemshCrafted with the same amount, followed by a
            // Buy_Shemsh tracking event.
            if (pvi.ItemId != CustomIStoreAsset.offer_PACK.ItemId)
            {
                GameAnalyticsSDK.GameAnalytics.NewBusinessEvent("USD", (int)AppConfig.GetGemPackWithStoreID(pvi.ItemId).price, "Gold Pack", pvi.ItemId, "Shop");
                GiveShemsh(AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
                TrackTransaction(UserBehaviourTracker.ActionType.Buy_Shemsh, AppConfig.GetGemPackWithStoreID(pvi.ItemId).amount);
            }
            else
            {
                ChatRoom.Chat(new ChatEventArgs(ChatType.ShopOfferPurchased));
            }
        }
    }
    
    public void onGoodEquipped(EquippableVG good) {
    }
    
    public void onGoodUnequipped(EquippableVG good) {
    }
    
    public void onGoodUpgrade(VirtualGood good, UpgradeVG currentUpgrade) {
    }
    
    public void onBillingSupported() {
    }
    
    public void onBillingNotSupported() {
    }
    
    public void onMarketPurchaseStarted(PurchasableVirtualItem pvi) {
    }
    
    public void onItemPurchaseStarted(PurchasableVirtualItem pvi) {
    }
    
    public void onMarketPurchaseCancelled(PurchasableVirtualItem pvi) {
    }
    
    public void onCurrencyBalanceChanged(VirtualCurrency virtualCurrency, int balance, int amountAdded) {
    }
    
    public void onGoodBalanceChanged(VirtualGood good, int balance, int amountAdded) {
    }
    
    public void onRestoreTransactionsStarted() {
    }
    
    public void onRestoreTransactionsFinished(bool success) {
    }
    
    public void onSoomlaStoreInitialized() {
    }
    
    public void onIabServiceStarted() {
    }
    
    public void onIabServiceStopped() {
    }
}
