// Stand-in for the host's language catalogue and spelling dictionaries: SKELETON, to be filled.
using System;
using System.Collections;
using System.Collections.Generic;

namespace TELTATRO.XmlKit
{
	public class XmlLanguage
	{
		public string Code { get { throw new NotImplementedException(); } }
		public string Language { get { throw new NotImplementedException(); } }
		public List<string> SSCEDictionaries { get { throw new NotImplementedException(); } }
	}

	public class XmlLanguageManager : IEnumerable<XmlLanguage>
	{
		public static XmlLanguageManager Shared { get { throw new NotImplementedException(); } }
		public IEnumerator<XmlLanguage> GetEnumerator() { throw new NotImplementedException(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}
}

namespace TELTATRO.LexiconKit
{
	public class LanguageDictionary
	{
		public bool HasSpellCheck { get { throw new NotImplementedException(); } }
	}

	public class DictionaryController
	{
		public static DictionaryController GetInstance() { throw new NotImplementedException(); }
		public LanguageDictionary GetDictionary(string languageCode) { throw new NotImplementedException(); }
	}
}
