/*
 * Loads a translation table from a CSV at startup and answers text lookups by key. The first
 * Localization to wake keeps itself across scene loads, splits the CSV into a grid and builds one
 * LocalizationData per LocalizationLanguage name, while later copies destroy their object. GetText
 * resolves the current language, falling back to English, and returns the translation or the key.
 * UpdateLocalization invokes the handlers registered through RegisterLocalizer or
 * RegisterRadialElement so they re-read their text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SelsaRio.Schlicht.Util;
using SelsaRio.InputHandling;
using SelsaRio.Schlicht.Menu;
using SelsaRio.Schlicht.Menu.UI;
namespace SelsaRio.Schlicht.Localization
{
	public class Localization : MonoBehaviour 
	{
		public static Localization Instance;

		public TextAsset CSV;
		private List<LocalizationData> Data;
		private string[,] csvGrid;

		public string[] Languages;
		public LocalizationLanguage LanguageOverrideKey;

		private string systemLangKey;
		public string currentLangKey;

		public Action OnLanguageUpdate;

		// Use this for initialization
		void Awake () 
		{	
			if(Instance == null)
			{
				DontDestroyOnLoad(this);
		        Instance = this;

				// Maps system language names onto the CSV header names, e.g. German becomes
				// Deutsch and both Chinese variants become Chinese.
				systemLangKey = Application.systemLanguage.ToString().Replace("German", "Deutsch").Replace("Italian", "Italiano").Replace("ChineseSimplified", "Chinese").Replace("ChineseTraditional", "Chinese");
				currentLangKey = systemLangKey;

				Data = new List<LocalizationData>();
				csvGrid = CSVReader.SplitCsvGrid(CSV.text);

				preloadLanguages();			
			}
			else
			{
				Destroy(this.gameObject);
			}
		}
		public void UpdateLocalization()
		{
			if(OnLanguageUpdate != null)
			{
				OnLanguageUpdate();
			}
		}

		public void RegisterLocalizer(TextLocalizer tl)
		{
			OnLanguageUpdate += tl.UpdateText;
		}

		public void RegisterRadialElement(RadialElement el)
		{
			OnLanguageUpdate += el.UpdateMenuText;
		}

		public string GetText(string textKey, bool notFoundReturnsBlank = false)
		{
			// Writes the checked key back, so a current key that is not a LocalizationLanguage
			// name turns into English for this and every later lookup.
			currentLangKey = CheckLangkey(currentLangKey);
			return GetText(currentLangKey, textKey, notFoundReturnsBlank);
		}

		string CheckLangkey(string langKey)
		{
			//Default to English
			var language = LocalizationLanguage.English.ToString();
			string[] names = Enum.GetNames(typeof(LocalizationLanguage));
			
			foreach (var name in names)
			{
				if (name == langKey)
				{
					return langKey;
				}
			}

			return language;
		}

		string GetText(string langKey, string textKey, bool notFoundReturnsBlank)
		{
			if (textKey == string.Empty)
			{
				return string.Empty;
			}
			

			// The key itself is returned when the language or the translation is missing, so
			// untranslated text shows its key.
			var defaultReturnString = textKey;
			var languageData = Data.Find(l => l.Lang.Equals(langKey));

			if(languageData == null)
			{
				Debug.LogError("Could not find language with key: " + langKey+ " or Text with key: "+ textKey);
				return defaultReturnString;
			}

			if (languageData.Translations.ContainsKey(textKey))
			{
				languageData.Translations.TryGetValue(textKey, out defaultReturnString);
			}

			// A translation identical to its key also counts as not found here.
			if (notFoundReturnsBlank && (defaultReturnString == textKey))
			{
				return string.Empty;
			}
			else
			{
				return defaultReturnString;
			}
			
		}

		void preloadLanguages()
		{
			string[] names = Enum.GetNames(typeof(LocalizationLanguage));
			foreach(var name in names)
			{
				Data.Add(parseLanguage(name, csvGrid));
			}
		}

		LocalizationData parseLanguage(string langKey, string[,] grid)
		{
			LocalizationData data = new LocalizationData(langKey);
			int langIndex = getLangKeyInt(langKey, grid);

			if(langIndex != -1)
			{
				// Row 0 is the header, so rows start at 1. Column 0 holds the text keys, and a
				// repeated key makes Dictionary.Add throw.
				for(int y = 1; y< grid.GetLength(1); y++)
				{
					data.Translations.Add(grid[0,y], grid[langIndex,y]);
				}
			}
			else
			{
				Debug.LogError("No language with key: "+ langKey + " found.");
			}

			return data;
		}

		int getLangKeyInt(string langKey, string[,] grid)
		{
			// Searches the columns of the header row.
			for(int x = 0; x < grid.GetLength(0); x++)
			{
				if(grid[x,0].Equals(langKey))
				{
					return x;
				}
			}
			return -1;
		}

	}
}
