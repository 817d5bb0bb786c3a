// Stand-in for the host's language catalogue (the cultures .NET knows, plus "none") and its spell-check
// dictionaries, found in the application folder's Dictionaries folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
	/// <summary>A language: its code (e.g. "en-us"), its name, and the SSCE lexicons (Code.tlx, Code.clx) shipped for it.</summary>
	public class XmlLanguage
	{
		public XmlLanguage(string code, string language, List<string> ssceDictionaries)
		{
			Code = code;
			Language = language;
			SSCEDictionaries = ssceDictionaries;
		}

		public string Code { get; private set; }
		public string Language { get; private set; }
		public List<string> SSCEDictionaries { get; private set; }
	}

	/// <summary>"none" first, then every specific culture by name.</summary>
	public class XmlLanguageManager : IEnumerable<XmlLanguage>
	{
		static XmlLanguageManager sShared;
		readonly List<XmlLanguage> mLanguages = new List<XmlLanguage>();

		public static XmlLanguageManager Shared { get { return sShared ?? (sShared = new XmlLanguageManager()); } }

		XmlLanguageManager()
		{
			string folder = Path.Combine(Url.ApplicationFolder, "Dictionaries");
			string[] lexicons = Directory.Exists(folder) ? Directory.GetFiles(folder) : new string[0];
			mLanguages.Add(new XmlLanguage("none", "(None)", new List<string>()));
			IEnumerable<CultureInfo> cultures = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
				.Where(x => x.Name.Length > 0)
				.GroupBy(x => x.Name.ToLowerInvariant())
				.Select(x => x.First())
				.OrderBy(x => x.EnglishName, StringComparer.OrdinalIgnoreCase);
			foreach (CultureInfo culture in cultures)
			{
				string code = culture.Name.ToLowerInvariant();
				List<string> ssce = lexicons
					.Where(x => Path.GetFileNameWithoutExtension(x).EqualsIgnoreCase(code) && (x.EndsWith(".tlx") || x.EndsWith(".clx")))
					.Select(Path.GetFileName).ToList();
				mLanguages.Add(new XmlLanguage(code, culture.EnglishName, ssce));
			}
		}

		public IEnumerator<XmlLanguage> GetEnumerator()
		{
			return mLanguages.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}

namespace TELTATRO.LexiconKit
{
	/// <summary>A Hunspell dictionary (Name.dic with its Name.aff) of one language.</summary>
	public class LanguageDictionary
	{
		public LanguageDictionary(string dictionaryFile)
		{
			DictionaryFile = dictionaryFile;
		}

		public string DictionaryFile { get; private set; }

		/// <summary>True when both the word list and its affix file are there.</summary>
		public bool HasSpellCheck
		{
			get { return File.Exists(DictionaryFile) && File.Exists(Path.ChangeExtension(DictionaryFile, ".aff")); }
		}
	}

	/// <summary>The dictionaries in the application folder's Dictionaries folder, by language code ("en_US.dic" is "en-us").</summary>
	public class DictionaryController
	{
		static DictionaryController sInstance;
		readonly Dictionary<string, LanguageDictionary> mDictionaries = new Dictionary<string, LanguageDictionary>(StringComparer.OrdinalIgnoreCase);

		DictionaryController()
		{
			string folder = Path.Combine(Url.ApplicationFolder, "Dictionaries");
			if (Directory.Exists(folder))
			{
				foreach (string file in Directory.GetFiles(folder, "*.dic"))
					mDictionaries[Path.GetFileNameWithoutExtension(file).Replace('_', '-')] = new LanguageDictionary(file);
			}
		}

		public static DictionaryController GetInstance()
		{
			return sInstance ?? (sInstance = new DictionaryController());
		}

		/// <summary>The language's dictionary, or null when none is installed.</summary>
		public LanguageDictionary GetDictionary(string languageCode)
		{
			LanguageDictionary dictionary;
			return mDictionaries.TryGetValue(languageCode, out dictionary) ? dictionary : null;
		}
	}
}
