// Stand-in for the host framework's string helpers (TELTATRO.CoreKit): lists, case-insensitive
// comparisons, file-extension lists and the string table. No string table ships, so every lookup
// returns the fallback text given at the call.
using System;
using System.Collections.Generic;

namespace TELTATRO.CoreKit
{
	public class StringList : List<string>
	{
		char mDelimiter = ';';

		public StringList()
		{
		}

		public StringList(char delimiter)
		{
			mDelimiter = delimiter;
		}

		public StringList(string text, char delimiter) : this(delimiter)
		{
			AddRange(text.Split(new char[] { delimiter }, StringSplitOptions.RemoveEmptyEntries));
		}

		public StringList Clone()
		{
			StringList list = new StringList(mDelimiter);
			list.AddRange(this);
			return list;
		}

		public void AddUniqueNoCase(string s)
		{
			if (!Exists(x => x.EqualsIgnoreCase(s)))
				Add(s);
		}

		public void AddUniqueNoCase(StringList list)
		{
			foreach (string s in list)
				AddUniqueNoCase(s);
		}

		public override string ToString()
		{
			return string.Join(mDelimiter.ToString(), this);
		}
	}

	public static class StringExtensions
	{
		public static bool EqualsIgnoreCase(this string s, string other)
		{
			return string.Equals(s, other, StringComparison.OrdinalIgnoreCase);
		}

		public static bool ContainsIgnoreCase(this string s, string other)
		{
			return s != null && other != null && s.IndexOf(other, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static bool StartsWithIgnoreCase(this string s, string other)
		{
			return s != null && other != null && s.StartsWith(other, StringComparison.OrdinalIgnoreCase);
		}
	}

	public abstract class StringManager
	{
		public static string Get(Type owner, int id, string fallback)
		{
			return fallback;
		}

		public static string Get(StringList langs, Type owner, int id, string fallback)
		{
			return fallback;
		}

		public static string GetSL(Type owner, int id, string fallback)
		{
			return fallback;
		}
	}

	/// <summary>Extension lists, ';'-separated and without dots.</summary>
	public static class FileExtensions
	{
		public static string Image { get { return "bmp;gif;jpg;jpeg;png;svg;tif;tiff;ico;emf;wmf"; } }
		public static string StyleSheet { get { return "css"; } }
		public static string Multimedia { get { return "mp4;avi;wmv;mov;mpg;mpeg;swf;flv;webm;ogv"; } }
		public static string Snippet { get { return "flsnp"; } }
		public static string Audio { get { return "mp3;wav;wma;ogg;m4a;aac;mid"; } }
	}
}
