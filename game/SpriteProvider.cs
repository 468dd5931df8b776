/*
 * Serves sprites by name from arrays filled in the inspector. The shared instance is found lazily
 * in the scene and cached. Awake merges every array into one dictionary keyed by a category prefix
 * plus the sprite's own name. Each getter rebuilds the same key and returns null when nothing
 * matches. The manager and factory getters also insert the current city type, so the sprite names
 * must carry that city part.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class SpriteProvider : MonoBehaviour {
	private static SpriteProvider _spriteProvider;
	
	/// <summary>
	/// FindObjectOfType runs again on each access while the cache is still null, so the result
	/// stays null until a SpriteProvider exists in the scene.
	/// </summary>
	public static SpriteProvider instance {
		get {
			if (_spriteProvider == null)
			{
				_spriteProvider = FindObjectOfType<SpriteProvider>();
			}
			return _spriteProvider;
		}
	}

    [Header("Manager Working Sprites")]
    public Sprite managerWorking;
    public Sprite managerNotWorking;

    [Header("Ranking Sprites")]
	public Sprite fallSprite; 
	public Sprite raiseSprite;
	public Sprite normalSprite;
    public Sprite normalRankingSprite;
    public Sprite forceIndicateRankingSprite;
    public Sprite bronzRebonSprite;
    public Sprite silverRebonSprite;
    public Sprite goldRebonSprite;
    public Sprite gem;
    public Sprite money;
    public Sprite shemsh;

    public Sprite casinoChip;

    [Header("Misc Sprites")]
    public Sprite allFactories;

    [Header("Manager Avatars")]
    [SerializeField] Sprite[] iranManagerAvatars;
	[SerializeField] Sprite[] heavenManagerAvatars;

    [Header("Factories Avatars")]
    [SerializeField] Sprite[] iranFactoriesAvatars;
	[SerializeField] Sprite[] heavenFactoriesAvatars;

    [Header("Factories Icons")]
    [SerializeField] Sprite[] iranFactoriesIcons;
	[SerializeField] Sprite[] heavenFactoriesIcons;

    [Header("Day Jumper Boost")]
    [SerializeField] Sprite[] dayJumpers;

	[Header("Avatars")]
	[SerializeField] Sprite[] avatars;

	[Header("Leagues")]
	[SerializeField] Sprite[] leagues;

	[Header("League Chests Body")]
	[SerializeField] Sprite[] chestBody;
	[Header("League Chests Door")]
	[SerializeField] Sprite[] chestDoor;

    [Header("Cinema Emojies")]
    [SerializeField] Sprite[] cinemaEmojies;

    [Header("Boost Offers")]
    [SerializeField] Sprite[] boostOffersValues;

    /// <summary>
    /// Built in Awake, so lookups made before Awake has run have no dictionary to read.
    /// </summary>
    Dictionary<string, Sprite> sprites;

	/// <summary>
	/// Dictionary.Add throws on a repeated key. Two sprites with the same name in arrays that share
	/// a prefix, such as both manager-avatar arrays, stop Awake at that point.
	/// </summary>
	void Awake () {
        sprites = new Dictionary<string, Sprite>();
        foreach (Sprite sprite in iranManagerAvatars) {
            sprites.Add("Manager"+sprite.name, sprite);
        }
        foreach (Sprite sprite in heavenManagerAvatars) {
            sprites.Add("Manager"+sprite.name, sprite);
        }
        foreach (Sprite sprite in iranFactoriesAvatars) {
            sprites.Add("Factory"+sprite.name, sprite);
        }
        foreach (Sprite sprite in heavenFactoriesAvatars) {
            sprites.Add("Factory"+sprite.name, sprite);
        }
        foreach (Sprite sprite in iranFactoriesIcons) {
            sprites.Add("FactoryIcon"+sprite.name, sprite);
        }
        foreach (Sprite sprite in heavenFactoriesIcons) {
            sprites.Add("FactoryIcon"+sprite.name, sprite);
        }
        foreach (Sprite sprite in dayJumpers)
        {
            sprites.Add("DayJumper" + sprite.name, sprite);
        }

		foreach (Sprite sprite in avatars) {
			sprites.Add("Avatar" + sprite.name,sprite);
		}

		foreach (Sprite sprite in leagues) {
			sprites.Add("League" + sprite.name,sprite);
		}

		foreach (Sprite sprite in chestBody) {
			sprites.Add("ChestBody" + sprite.name,sprite);
		}

		foreach (Sprite sprite in chestDoor) {
			sprites.Add("ChestDoor" + sprite.name,sprite);
		}
        foreach (Sprite sprite in boostOffersValues)
        {
            // These are stored with no prefix. The boost-offer getter looks up "BoostOffers_" plus
            // the value, so these sprites must already be named that way.
            sprites.Add(sprite.name, sprite);
        }

    }

    /// <summary>
    /// A missing key yields null rather than an exception.
    /// </summary>
    Sprite GetSprite(string name)
    {
        if (sprites.ContainsKey(name))
        {
            return sprites[name];
        }
        return null;
    }

    internal Sprite GetBoostOffersBackImageByValue(BoostOffersValue value)
    {
        return GetSprite("BoostOffers_"+value.ToString());
    }

    string GetCurrentCityName ()
    {
        return GameManager.instance.GetCurrentCityOnlyForBotTest().GetCityType().ToString();
    }

    /// <summary>
    /// If the city type reads "A" and factoryName is "B", the key is "ManagerA_B". The manager
    /// sprite must then be named "A_B".
    /// </summary>
    public Sprite GetManagerAvatarWithName(string factoryName)
    {
        return GetSprite("Manager"+GetCurrentCityName()+"_"+factoryName);
    }
    public Sprite GetFactoriesAvatarWithName(string factoryName)
    {
        return GetSprite("Factory"+GetCurrentCityName()+"_"+factoryName);
    }
    public Sprite GetFactoriesIconWithName(string factoryName)
    {
        return GetSprite("FactoryIcon"+GetCurrentCityName()+"_"+factoryName);
    }
    public Sprite GetDayJumperIconWithName(string dayJumperType)
    {
        return GetSprite("DayJumper" + dayJumperType);
    }

    public Sprite GetLeagueIconWithName(string leagueType)
    {
		return GetSprite("League" + leagueType);
    }

	public Sprite GetAvatarIconWithName(string avatarName)
	{
		// When the prefixed avatar is missing, the fallback name is looked up as a raw key, with
		// no "Avatar" prefix.
		if (GetSprite("Avatar" + avatarName) != null) {
			return GetSprite ("Avatar" + avatarName);
		} else {
			return GetSprite ("ID_Card_Avatar_Default");
		}

	}

	public Sprite[] GetAvatarsList()
	{
		return avatars;
	}
	public Sprite GetLeagueChestBodyIconWithName(string category)
	{
		return GetSprite("ChestBody" + category);
	}
	public Sprite GetLeagueChestDoorIconWithName(string category)
	{
		return GetSprite("ChestDoor" + category);
	}

    /// <summary>
    /// Random.Range with int arguments excludes the upper bound, so the index runs from 0 to
    /// Length-1. The array needs at least one sprite.
    /// </summary>
    public Sprite GetRandomEmojiForCinema()
    {
        return cinemaEmojies[Random.Range(0, cinemaEmojies.Length)];
    }
}
