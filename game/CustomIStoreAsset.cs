/*
 * Defines the Soomla store catalogue: one gem currency and five gem packs, plus a test pack and an
 * offer pack that aren't in the returned pack list. The five packs start as placeholders with zero
 * amount and price; SetCurrencyPacksInfo, called from AppConfig once remote prices arrive,
 * rebuilds them from the config and saves them. Product ids depend on the target market set in
 * GameManager.
 */
using Soomla;
using Soomla.Store;

public class CustomIStoreAsset : IStoreAssets {
	/// <summary>
	/// GEM_CURRENCY_ITEM_ID is a const, so it is usable here although declared below.
	/// </summary>
	public static VirtualCurrency		GEM				= new VirtualCurrency ("Gem", "desc", GEM_CURRENCY_ITEM_ID);

	public const string GEM_CURRENCY_ITEM_ID 	   	= "currency_gem";

	public const string TEST_PACK_PRODUCT_ID		= "_TestProduct";
	public static VirtualCurrencyPack 	TEST_PACK 	= new VirtualCurrencyPack ("10 Gems", "100", TEST_PACK_PRODUCT_ID, 10, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (TEST_PACK_PRODUCT_ID, 10.0));

	/// <summary>
	/// These initializers read the PACK_PRODUCT_ID properties, so GameManager.instance must exist
	/// when the class is first touched, and its market setting at that moment picks the ids in the
	/// placeholders.
	/// </summary>
	public static VirtualCurrencyPack first_PACK 	    = new VirtualCurrencyPack ("name", "description", PACK_PRODUCT_ID_1, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (PACK_PRODUCT_ID_1, 0));
	public static VirtualCurrencyPack second_PACK 	= new VirtualCurrencyPack ("name", "description", PACK_PRODUCT_ID_2, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (PACK_PRODUCT_ID_2, 0));
	public static VirtualCurrencyPack third_PACK 		= new VirtualCurrencyPack ("name", "description", PACK_PRODUCT_ID_3, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (PACK_PRODUCT_ID_3, 0));
	public static VirtualCurrencyPack forth_PACK 		= new VirtualCurrencyPack ("name", "description", PACK_PRODUCT_ID_4, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (PACK_PRODUCT_ID_4, 0));
	public static VirtualCurrencyPack fifth_PACK 		= new VirtualCurrencyPack ("name", "description", PACK_PRODUCT_ID_5, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (PACK_PRODUCT_ID_5, 0));
	public static VirtualCurrencyPack offer_PACK 		= new VirtualCurrencyPack ("name", "description", OFFER_PACK, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (OFFER_PACK, 0));

	public int GetVersion () {
		return 5;
	}

	public VirtualCurrency[] GetCurrencies () {
		return new VirtualCurrency[] { GEM };
	}

	public VirtualGood[] GetGoods () {
		return new VirtualGood[] { };
	}

	/// <summary>
	/// offer_PACK is not in this list; SetOfferPack saves it separately.
	/// </summary>
	public VirtualCurrencyPack[] GetCurrencyPacks () {
		return new VirtualCurrencyPack[] { first_PACK, second_PACK, third_PACK, forth_PACK, fifth_PACK };
	}

	/// <summary>
	/// Same five-pack list as GetCurrencyPacks, reachable without an instance.
	/// </summary>
	public static VirtualCurrencyPack[] GetAllCurrencyPacks () {
		return new VirtualCurrencyPack[] { first_PACK, second_PACK, third_PACK, forth_PACK, fifth_PACK };
	}

	public VirtualCategory[] GetCategories () {
		return new VirtualCategory[] { };
	}

	/// <summary>
	/// For CafeBazaar these give "pack_1" to "pack_5" and "offer_pack"; any other market gets the
	/// "kow_" forms. They also serve as keys into the config's packs dictionary.
	/// </summary>
	public static string  PACK_PRODUCT_ID_1 { get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "pack_1" : "kow_pack1"; } }
	public static string  PACK_PRODUCT_ID_2 { get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "pack_2" : "kow_pack2"; } }
	public static string  PACK_PRODUCT_ID_3 { get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "pack_3" : "kow_pack3"; } }
	public static string  PACK_PRODUCT_ID_4 { get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "pack_4" : "kow_pack4"; } }
	public static string  PACK_PRODUCT_ID_5 { get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "pack_5" : "kow_pack5"; } }
	public static string  OFFER_PACK 		{ get { return GameManager.instance._targetMarket == GameManager.TargetMarket.CafeBazaar ? "offer_pack" : "kow_offerpack"; } }


	/// <summary>
	/// Uses offerPack.key as both item id and market product id, still with zero amount and price.
	/// </summary>
	public static void SetOfferPack(WGemPack offerPack){
		offer_PACK = new VirtualCurrencyPack ("name", "description", offerPack.key, 0, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (offerPack.key, 0));
		offer_PACK.Save (true);
	}

	/// <summary>
	/// Each pack is looked up in gemPacks.packs by the current market's product id, so the config
	/// must hold all five keys or the indexer throws KeyNotFoundException before any pack is saved.
	/// The name is the amount plus " Gold" and the description joins price, discount, baseAmount
	/// and label with slashes: amount 120, price 2, discount 20, baseAmount 100 and label "Best"
	/// give "120 Gold" and "2/20/100/Best". The pack's own key, not the dictionary key, becomes the
	/// item and market id.
	/// </summary>
	public static void SetCurrencyPacksInfo(WGemPacks gemPacks){
		first_PACK 	    = new VirtualCurrencyPack (gemPacks.packs[PACK_PRODUCT_ID_1].amount+" Gold", string.Format("{0}/{1}/{2}/{3}", gemPacks.packs[PACK_PRODUCT_ID_1].price, gemPacks.packs[PACK_PRODUCT_ID_1].discount, gemPacks.packs[PACK_PRODUCT_ID_1].baseAmount, gemPacks.packs[PACK_PRODUCT_ID_1].label), gemPacks.packs[PACK_PRODUCT_ID_1].key, gemPacks.packs[PACK_PRODUCT_ID_1].amount, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (gemPacks.packs[PACK_PRODUCT_ID_1].key, gemPacks.packs[PACK_PRODUCT_ID_1].price));
		second_PACK 	= new VirtualCurrencyPack (gemPacks.packs[PACK_PRODUCT_ID_2].amount+" Gold", string.Format("{0}/{1}/{2}/{3}", gemPacks.packs[PACK_PRODUCT_ID_2].price, gemPacks.packs[PACK_PRODUCT_ID_2].discount, gemPacks.packs[PACK_PRODUCT_ID_2].baseAmount, gemPacks.packs[PACK_PRODUCT_ID_2].label), gemPacks.packs[PACK_PRODUCT_ID_2].key, gemPacks.packs[PACK_PRODUCT_ID_2].amount, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (gemPacks.packs[PACK_PRODUCT_ID_2].key, gemPacks.packs[PACK_PRODUCT_ID_2].price));
		third_PACK 		= new VirtualCurrencyPack (gemPacks.packs[PACK_PRODUCT_ID_3].amount+" Gold", string.Format("{0}/{1}/{2}/{3}", gemPacks.packs[PACK_PRODUCT_ID_3].price, gemPacks.packs[PACK_PRODUCT_ID_3].discount, gemPacks.packs[PACK_PRODUCT_ID_3].baseAmount, gemPacks.packs[PACK_PRODUCT_ID_3].label), gemPacks.packs[PACK_PRODUCT_ID_3].key, gemPacks.packs[PACK_PRODUCT_ID_3].amount, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (gemPacks.packs[PACK_PRODUCT_ID_3].key, gemPacks.packs[PACK_PRODUCT_ID_3].price));
		forth_PACK 		= new VirtualCurrencyPack (gemPacks.packs[PACK_PRODUCT_ID_4].amount+" Gold", string.Format("{0}/{1}/{2}/{3}", gemPacks.packs[PACK_PRODUCT_ID_4].price, gemPacks.packs[PACK_PRODUCT_ID_4].discount, gemPacks.packs[PACK_PRODUCT_ID_4].baseAmount, gemPacks.packs[PACK_PRODUCT_ID_4].label), gemPacks.packs[PACK_PRODUCT_ID_4].key, gemPacks.packs[PACK_PRODUCT_ID_4].amount, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (gemPacks.packs[PACK_PRODUCT_ID_4].key, gemPacks.packs[PACK_PRODUCT_ID_4].price));
		fifth_PACK 		= new VirtualCurrencyPack (gemPacks.packs[PACK_PRODUCT_ID_5].amount+" Gold", string.Format("{0}/{1}/{2}/{3}", gemPacks.packs[PACK_PRODUCT_ID_5].price, gemPacks.packs[PACK_PRODUCT_ID_5].discount, gemPacks.packs[PACK_PRODUCT_ID_5].baseAmount, gemPacks.packs[PACK_PRODUCT_ID_5].label), gemPacks.packs[PACK_PRODUCT_ID_5].key, gemPacks.packs[PACK_PRODUCT_ID_5].amount, GEM_CURRENCY_ITEM_ID, new PurchaseWithMarket (gemPacks.packs[PACK_PRODUCT_ID_5].key, gemPacks.packs[PACK_PRODUCT_ID_5].price));
		// Saves run only after all five packs are rebuilt.
		first_PACK.Save (true);
		second_PACK.Save (true);
		third_PACK.Save (true);
		forth_PACK.Save (true);
		fifth_PACK.Save (true);
	}
}
