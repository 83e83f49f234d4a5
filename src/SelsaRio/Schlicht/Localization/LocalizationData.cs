/*
 * Pairs a language key with its text-key to translation dictionary, which each instance creates
 * empty.
 */
using System;
using System.Collections.Generic;

namespace SelsaRio.Schlicht.Localization
{
	[Serializable]
	public class LocalizationData 
	{
		public string Lang;
		public Dictionary<string, string> Translations;
		public LocalizationData(string key)
		{
			Lang = key;
			Translations = new Dictionary<string, string>();
		}
	}
}
