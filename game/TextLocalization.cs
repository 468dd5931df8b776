/*
 * Puts a localized or literal string into this object's Text or PersianText, filling in stored
 * arguments. It refreshes when localization loads and each time it is enabled. SetText keeps the
 * key and arguments so that Initialize can apply them again later.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityPersianSupport;
using System.Text.RegularExpressions;

[RequireComponent(typeof(Text))]
public class TextLocalization : MonoBehaviour {
	[SerializeField]
	private bool localize;
	[SerializeField]
	private string localizationKey;
	[SerializeField]
	private bool persianFixEnabled;
	[SerializeField]
	private string[] arguments;
	private Text _textComp;
	/// <summary>
	/// Optional; when present it takes over color and Persian rendering from the plain Text.
	/// </summary>
	private PersianText _persianTextComp;
	public Color color {
		get {
			if(_persianTextComp != null) {
				return _persianTextComp.color;
			} else if(_textComp != null){
				return _textComp.color;
			} else {
				Debug.LogError("There is no Text component to get color from");
				return Color.white;
			}
		}
		set {
			if(_persianTextComp != null) {
				_persianTextComp.color = value;
			} else if(_textComp != null){
				_textComp.color = value;
			} else {
				Debug.LogError("There is no Text component to set color");
			}
		}
	}
	private void Awake() {
		GetNecessaryReferences();
		// Without any text component, the object never subscribes for a refresh.
		if(_persianTextComp == null && _textComp == null) {
			return;
		}
		LocalizationManager.instance.OnLocalizationLoaded += _localizationManager_OnLocalizationLoaded;
	}

	void _localizationManager_OnLocalizationLoaded () {
		Initialize();
	}

	void OnEnable () {
		// Nothing is set before loading finishes; the loaded event or LoadLanguage triggers the
		// refresh then.
		if(LocalizationManager.instance.isLocalizationLoaded) {
			Initialize ();
		}
	}
	
	public void Initialize () {
		// Stored string arguments become the object array that SetText and string formatting
		// expect.
		object[] args = new object[arguments.Length];
		for (int i = 0; i < args.Length; i++) {
			args[i] = arguments[i];
		}
		SetText (localize, localizationKey, args);
	}
	
	private void GetNecessaryReferences() {
		if(_textComp == null) {
			_textComp = GetComponent<Text>();
		}
		if(_persianTextComp == null) {
			_persianTextComp = GetComponent<PersianText>();
		}
	}
	
	public void Clear() {
		GetNecessaryReferences();
		_textComp.text = string.Empty;
		localizationKey = string.Empty;
		_persianTextComp.Clear();
	}
	
	public void SetText(bool localize, string input, params object[] args) {
		if(string.IsNullOrEmpty(input)) {
			return;
		}
		GetNecessaryReferences();
		this.localize = localize;
		this.localizationKey = input;
		
		string result = string.Empty;
		// Arguments are kept as strings, so later refreshes format their string forms, not the
		// original values.
		arguments = new string[args == null ? 0 : args.Length];
		for (int i = 0; i < arguments.Length; i++) {
			arguments[i] = Convert.ToString(args[i]);
		}
		if (this.localize) {
			if (args == null || args.Length == 0) {
				result = LocalizationManager.instance.GetString(localizationKey);
			} else {
				result = LocalizationManager.instance.GetString(localizationKey, args);
			}
		} else {
			result = localizationKey;
		}
		//PersianText Section
		if (LocalizationManager.instance.GetCurrentLanguage() == LocalizationManager.Languages.fa || persianFixEnabled) {
			if (_persianTextComp != null) {
				// Regex.Unescape turns escapes such as "\n" in the text into real characters
				// before the text is trimmed.
				_persianTextComp.SetText(System.Text.RegularExpressions.Regex.Unescape(result).Trim());
				return;
			} else {
				// Without a PersianText component, the text is reshaped here and then goes to the
				// plain Text.
				result = PersianFixer.FixText(result);
			}
		}
		//Normal Text section
		
		if(_textComp != null) {
			_textComp.text = System.Text.RegularExpressions.Regex.Unescape(result).Trim();
		}
	}

	/// <summary>
	/// Each character in others is replaced by alternative, so "a-b_c" with '-' and '_' mapped to '
	/// ' gives "a b c".
	/// </summary>
	private string ReplaceWithArray(string input, char alternative, char[] others) {
		for (int i = 0; i < others.Length; i++) {
			if (input.Contains(others[i].ToString())) {
				input = input.Replace(others[i], alternative);
			}
		}
		return input;
	}
}
