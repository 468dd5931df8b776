/*
 * Holds at most one shop offer. The first non-empty GetShopOfferInfo payload is parsed, copied
 * into obscured fields and registered as the purchasable offer pack. A new offer is then shown as
 * a popup; any other offer is acknowledged with UpdateChatProcessed. While the offer has time left
 * it counts down on each OneSecTick and broadcasts the remaining time. Opening the shemsh shop
 * fills the offer panel, and a completed purchase hands out the shemsh, gem and population
 * rewards.
 */
using CodeStage.AntiCheat.ObscuredTypes;
using Newtonsoft.Json;
using UnityEngine;

public class ShopOffer : BaseView
{
	private ShopOfferData itemData;
	private ShopOfferDataSecure itemDataSecure;
	private static ShopOffer _shopOffer;
	/// <summary>
	/// Reused for every countdown broadcast rather than allocated per tick.
	/// </summary>
	private ChatEventArgs args = new ChatEventArgs();

	private void OnGetShopOfferInfo(string data)
	{
        if (string.IsNullOrEmpty(data))
        {
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
			return;
        }
		// avoid from update an loaded safe data
		if(itemDataSecure != null)
        {
			// Once a secure offer exists, every later payload is ignored, since nothing here
			// clears it.
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
			return;
		}
		itemData = JsonConvert.DeserializeObject<ShopOfferData>(data);

		// make data safe
		MakeSafeData();
		// The plain copy is dropped right after copying, so only the obscured values stay
		// referenced.
		itemData = null;

		// register key to buy
		WGemPack pack = new WGemPack()
		{
			key = itemDataSecure.key
		};
		CustomIStoreAsset.SetOfferPack(pack);

		// add offer to time loop if it has a valid time.
		if (itemDataSecure.time > 0)
		{
			// Only offers with a positive time receive ticks.
			ChatRoom.Register(this, ChatType.OneSecTick);
		}

		if (itemDataSecure.isNew)
		{
			GUIManager.instance._shopOfferView.Open(itemDataSecure);
		}
		else
        {
			ChatRoom.Chat(new ChatEventArgs(ChatType.UpdateChatProcessed));
        }
	}

	// make safeData
	private void MakeSafeData()
	{
		if (itemData == null)
		{
			return;
		}

		itemDataSecure = new ShopOfferDataSecure();
		itemDataSecure.gem = itemData.gem;
		itemDataSecure.key = itemData.key;
		itemDataSecure.time = itemData.time;
		itemDataSecure.isNew = itemData.isNew;
		itemDataSecure.title = itemData.title;
		itemDataSecure.shemsh = itemData.shemsh;
		itemDataSecure.realMoney = itemData.realMoney;
		itemDataSecure.population = itemData.population;
		itemDataSecure.discountMoney = itemData.discountMoney;
	}

	// each second is passed
	private void OnTick()
	{
		if (itemDataSecure == null)
		{
			UnRegisterFromTime();
			return;
		}

		if (itemDataSecure.time <= 0)
		{
			UnRegisterFromTime();
			return;
		}

		// Counts down whole seconds: a time of 3 broadcasts 2, 1 and 0, and the next tick sees 0
		// and unregisters.
		itemDataSecure.time--;
		args.chatType = ChatType.ShopOfferTimeChange;
		args.floatValue = itemDataSecure.time;
		ChatRoom.Chat(args);
	}

	private void UnRegisterFromTime()
	{
		ChatRoom.UnRegister(this, ChatType.OneSecTick);
	}

	private void OnShemshShopOpen()
	{
		// Passes the secure data, which is null when no offer has arrived.
		GUIManager.instance._gemShopView.GetShopOfferView().Init(itemDataSecure);
	}

	private void OnBuySucceed()
	{
		// Reward effects are placed at anchor positions from the shop offer panel, so that panel
		// must exist when the purchase completes.
		ShopOfferViewHelperPos helperPos = GUIManager.instance._gemShopView.GetShopOfferView().GetHelperPos();
		if (itemDataSecure.shemsh > 0)
		{
			ChatEventArgs shemshCraftedArgs = new ChatEventArgs(ChatType.ShemshCrafted);
			shemshCraftedArgs.intValue = itemDataSecure.shemsh;
			ChatRoom.Chat(shemshCraftedArgs);

			Balabaran.instance.BoroBala(Balabaran.Type.Shemsh, helperPos.shemshPos.position, itemDataSecure.shemsh);
			// The 0 follow-up works as in LeagueResult: PlayerData grants each ShemshCrafted value
			// as free gems, so the second chat adds nothing.
			shemshCraftedArgs.intValue = 0;
			ChatRoom.Chat(shemshCraftedArgs);

		}

		if (itemDataSecure.gem > 0)
		{
			ChatRoom.Chat(new ChatEventArgs(ChatType.BoughtGem){ intValue = itemDataSecure.gem });
			Balabaran.instance.BoroBala(Balabaran.Type.Gem, helperPos.gemPos.position, itemDataSecure.gem);
		}

		if (itemDataSecure.population > 0)
		{
			ChatRoom.Chat(new ChatEventArgs(ChatType.GetPopulationReward) { intValue = itemDataSecure.population });
			// A population of 20 shows as 20% in the effect.
			string populationText = itemDataSecure.population.ToString() + "%";
			Balabaran.instance.GenerateInfo(Balabaran.Type.Time, helperPos.populationPos.position, populationText);
		}
	}

	public override void RegisterInChatRoom()
	{
		base.RegisterInChatRoom();
		ChatRoom.Register(this, ChatType.GetShopOfferInfo);
		ChatRoom.Register(this, ChatType.ShemshShopOpened);
		ChatRoom.Register(this, ChatType.ShopOfferPurchased);
	}

	public override void ReceivedChat(ChatEventArgs receivedArgs)
	{
		base.ReceivedChat(receivedArgs);

		if(receivedArgs.chatType == ChatType.GetShopOfferInfo)
		{
			OnGetShopOfferInfo(receivedArgs.stringValue[0]);
		}
		else if (receivedArgs.chatType == ChatType.OneSecTick)
        {
			OnTick();
        }
        else if (receivedArgs.chatType == ChatType.ShemshShopOpened)
        {
			OnShemshShopOpen();
        }
        else if (receivedArgs.chatType == ChatType.ShopOfferPurchased)
        {
			OnBuySucceed();
        }
    }

    /// <summary>
    /// Stays true from the first accepted offer on; the timer running out does not clear it.
    /// </summary>
    public bool isShopOfferAvailable { get => itemDataSecure != null;}
	#region Instance

	public static ShopOffer instance
	{
		get
		{
			if(_shopOffer == null)
			{
				_shopOffer = FindObjectOfType<ShopOffer>();
			}
			return _shopOffer;
		}
	}
	#endregion

}

public class ShopOfferData
{
	public int gem;
	public int shemsh;
	public int population;
	public bool isNew;
	public float time;
	public float realMoney;
	public float discountMoney;
	public string title;
	public string key;
}

/// <summary>
/// Holds the same fields as ShopOfferData, but in the anti-cheat library's obscured types instead
/// of plain ones.
/// </summary>
public class ShopOfferDataSecure
{
	public ObscuredInt gem;
	public ObscuredInt shemsh;
	public ObscuredInt population;
	public ObscuredBool isNew;
	public ObscuredFloat time;
	public ObscuredFloat realMoney;
	public ObscuredFloat discountMoney;
	public ObscuredString title;
	public ObscuredString key;
}
