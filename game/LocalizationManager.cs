using UnityEngine;
using System.Collections.Generic;
using System;
using System.Xml;
using System.Text;
using UnityEngine.UI;

/// <summary>
/// Chooses a language, loads the bundled XML asset with that name into a key-to-text dictionary,
/// and then refreshes every active TextLocalization in the scene. The language is GameManager's
/// defualtLanguage when it is not none. Otherwise it comes from a stored preference, which on first
/// run is set from the device language with en as the fallback. GetString turns the '#' marks in a
/// stored text into format placeholders before filling in arguments.
/// </summary>
public class LocalizationManager : MonoBehaviour {
	#region Classes
	public delegate void LocalizationLoadedHandler();
	
	public event LocalizationLoadedHandler OnLocalizationLoaded;
	
	public enum Languages {
		fa,
		en,
		
		none
	}
	
	#endregion
	private Languages currentLang = Languages.none;
	[SerializeField]
	private TextAsset[] localizations;
	private XmlDocument doc;
	private Action localizationLoadFinished;
	private Dictionary<string, string> docDic;
	public bool isLocalizationLoaded {
		get {
			// True once LoadXML has built the dictionary.
			return docDic != null;
		}
	}
	private static LocalizationManager _localizationManager;
	#region Constructors
	
	private string GetDefaultLanguage() {
		// The stored choice wins, so the language found on first run is kept even if the device
		// language changes later.
		string defaultLang = PlayerPrefs.GetString("defaultLanguage");
		if (string.IsNullOrEmpty(defaultLang)) {
			string deviceLang = GetDeviceLanguage();
			defaultLang = Languages.en.ToString();
			foreach (var item in Enum.GetNames(typeof(Languages))) {
				if (deviceLang.Equals(item)) {
					defaultLang = deviceLang;
				}
			}
			PlayerPrefs.SetString("defaultLanguage", defaultLang);
		}
		return defaultLang;
	}
	
	private string GetDeviceLanguage() {
		// Reads the language code of Android's default java.util.Locale; a code with no matching
		// Languages name, such as "de", leaves en as the default.
		AndroidJavaClass clsLocale = new AndroidJavaClass("java/util/Locale");
		AndroidJavaObject objLocale = clsLocale.CallStatic<AndroidJavaObject>("getDefault");
		return objLocale.Call<string>("getLanguage");
	}
	
	public void Initilization(Action loaded) {
		localizationLoadFinished = loaded;
		Languages language;
		if (GameManager.instance.defualtLanguage != Languages.none) {
			language = GameManager.instance.defualtLanguage;
		} else {
			language = (Languages)Enum.Parse(typeof (Languages), GetDefaultLanguage());
		}
		
		string xmlString = string.Empty;
		// If several assets share the name, the last one found is used.
		foreach (var localization in localizations) {
			if (localization.name.Equals(language.ToString())) {
				xmlString = localization.text;
			}
		}
		
		// With no matching asset or an empty one, docDic stays null and the loaded callback is
		// never called.
		if (!string.IsNullOrEmpty(xmlString)) {
			InitLocalizationWithXML(language, xmlString);
		} else {
			Debug.LogError("Can't find localization to load ... !!!");
		}
	}
	#endregion
	#region Accessors
	public Languages GetCurrentLanguage() {
		return currentLang;
	}

	public bool ContainKey(string key) {
		return docDic.ContainsKey(key);
	}
	
	/// <summary>
	/// Counts the keys that contain the given part.
	/// </summary>
	/// <returns>number of keys in localization file that contain keyPart</returns>
	/// <param name="keyPart">Key part.</param>
	public int HowManyOfThisKey(string keyPart) {
		int counter = 0;
		foreach (var item in docDic.Keys) {
			// The match is on a substring, so "level_" counts both "level_1" and "level_2".
			if (item.Contains(keyPart)) {
				counter++;
			}
		}
		return counter;
	}

	public string GetString(string key, params object[] args) {
		try {
			if (docDic == null) {
				return string.Empty;
			}
			// A missing key throws here; the catch below logs it and returns a "not found" message
			// instead of the text.
			string output = NormalizeString(docDic[key]);
			string result = string.Empty;
			if (args.Length > 0) {
				result = string.Format(output, args);
			} else {
				result = output;
			}
			return result;
		} catch (Exception ex) {
			Debug.LogError(ex);
			return string.Format("{0} not found in {1} file", key, currentLang);
		}
	}
	#endregion
	#region Util
	private void InitLocalizationWithXML(LocalizationManager.Languages language, string xml) {
		doc = new XmlDocument();
		// With no resolver, external resources the XML refers to are not fetched.
		doc.XmlResolver = null;
		currentLang = language;
		doc.LoadXml(xml);
		// LoadXML runs the loaded callback before LoadLanguage refreshes the scene's texts.
		LoadXML();
		if (currentLang != Languages.none) {
			LoadLanguage(language);
		}
	}
	
	private void LoadXML() {
		docDic = new Dictionary<string, string>();
		foreach (var item in doc.GetElementsByTagName("string")) {
			// When a key appears more than once, the first value is kept and each later copy is
			// logged.
			if (!docDic.ContainsKey(((XmlNode)item).Attributes["key"].Value )) {
				docDic.Add(((XmlNode)item).Attributes["key"].Value, ((XmlNode)item).Attributes["value"].Value);
			} else {
				Debug.LogErrorFormat("{0} is repetetive", ((XmlNode)item).Attributes["key"].Value);
			}
		}
		if (localizationLoadFinished != null) {
			localizationLoadFinished();
		}
	}

	/// <summary>
	/// Each '#' in turn becomes the next placeholder, so "Buy # for #" becomes "Buy {0} for {1}".
	/// </summary>
	private string NormalizeString(string input) {
		int repetetiveCounter = 0;
		//count of # in input
		for (int i = 0; i < input.Length; i++) {
			if (input[i] == '#') {
				repetetiveCounter++;
			}
		}

		//find # and put {0}, {1}, ....
		for (int i = 0; i < repetetiveCounter; i++) {
			int positionOfX = input.IndexOf('#');
			input = input.Remove(positionOfX, 1);
			input = input.Insert(positionOfX, "{" + i + "}");
		}
		return input;
	}

	private void LoadLanguage(Languages newLanguage) {
		// The Persian text fix is turned on only when fa is loaded.
		PersianText._enablePersianFix = newLanguage == Languages.fa;
		// Only active objects are found; inactive ones refresh themselves in OnEnable once loading
		// is done.
		TextLocalization[] txtLoc = FindObjectsOfType<TextLocalization>();
		foreach (var item in txtLoc) {
			item.Initialize();
		}
	}
	#endregion

	#region Singleton
	public static LocalizationManager instance {
		get {
			// The manager is found by a scene search on first access and cached after that.
			if(_localizationManager == null) {
				_localizationManager = FindObjectOfType<LocalizationManager>();
			}
			return _localizationManager;
		}
	}
	#endregion
}
