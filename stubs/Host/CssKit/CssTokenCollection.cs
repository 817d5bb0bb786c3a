// Stand-in for the host's CSS tokeniser (TELTATRO.CssKit), written from the plug-in's calls: the
// text of a sheet cut into tokens whose texts, joined, give the text back exactly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
	public enum CssTokenType { Whitespace, Comment, Cdo, Cdc, String, Url, Word, AtKeyword, Hash, Delim }

	/// <summary>
	/// One token. A String or Url token carries its link text (the part between the quotes or the
	/// parentheses) as Value, which can be replaced while the text around it is kept.
	/// </summary>
	public class CssToken
	{
		string mPrefix = "";
		string mSuffix = "";

		public CssToken(CssTokenType type, string text)
		{
			Type = type;
			Value = text;
		}

		public CssToken(CssTokenType type, string prefix, string value, string suffix)
		{
			Type = type;
			mPrefix = prefix;
			Value = value;
			mSuffix = suffix;
		}

		public CssTokenType Type { get; private set; }
		public string Value { get; set; }
		public string Text { get { return mPrefix + Value + mSuffix; } }

		/// <summary>True for tokens that separate others without meaning anything themselves.</summary>
		public bool IsTrivia
		{
			get { return Type == CssTokenType.Whitespace || Type == CssTokenType.Comment; }
		}

		public bool IsDelim(char c)
		{
			return Type == CssTokenType.Delim && Value.Length == 1 && Value[0] == c;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	/// <summary>The tokens of one stylesheet. Parse never throws: any text gives some tokens.</summary>
	public class CssTokenCollection : List<CssToken>, IDisposable
	{
		static readonly Regex UrlPattern = new Regex(@"\G(url\(\s*)(?:""((?:[^""\\\n]|\\.)*)""|'((?:[^'\\\n]|\\.)*)'|((?:[^""'()\s\\]|\\.)*))(\s*\))", RegexOptions.IgnoreCase | RegexOptions.Singleline);

		string mText;
		XmlNameTable mNameTable;

		public CssTokenCollection(string text, XmlNameTable nameTable)
		{
			mText = text ?? "";
			mNameTable = nameTable;
		}

		internal CssTokenCollection(string text, XmlNameTable nameTable, IUrl url) : this(text, nameTable)
		{
			Url = url;
		}

		/// <summary>Reads the file; the encoding comes from its byte order mark, else UTF-8.</summary>
		public static CssTokenCollection Create(IUrl url, XmlNameTable nameTable)
		{
			return new CssTokenCollection(File.ReadAllText(url.ToFileSystemPath()), nameTable, url);
		}

		/// <summary>The file the tokens were read from, or null.</summary>
		public IUrl Url { get; private set; }

		/// <summary>The line break the text uses, for text added to it.</summary>
		public string NewLine
		{
			get { return mText.Contains("\r\n") || mText.Length == 0 ? "\r\n" : "\n"; }
		}

		public void Parse()
		{
			Clear();
			int i = 0;
			while (i < mText.Length)
				Add(ReadToken(ref i));
		}

		CssToken ReadToken(ref int i)
		{
			int start = i;
			char c = mText[i];
			if (IsSpace(c))
			{
				while (i < mText.Length && IsSpace(mText[i]))
					i++;
				return new CssToken(CssTokenType.Whitespace, mText.Substring(start, i - start));
			}
			if (At(i, "/*"))
			{
				int end = mText.IndexOf("*/", i + 2, StringComparison.Ordinal);
				i = end < 0 ? mText.Length : end + 2;
				return new CssToken(CssTokenType.Comment, mText.Substring(start, i - start));
			}
			if (At(i, "<!--") || At(i, "-->"))
			{
				i += c == '<' ? 4 : 3;
				return new CssToken(c == '<' ? CssTokenType.Cdo : CssTokenType.Cdc, mText.Substring(start, i - start));
			}
			if (c == '"' || c == '\'')
			{
				// A string ends at its quote, or before a line break or the end of the text.
				i++;
				while (i < mText.Length && mText[i] != c && mText[i] != '\n')
					i += mText[i] == '\\' && i + 1 < mText.Length ? 2 : 1;
				bool closed = i < mText.Length && mText[i] == c;
				string value = mText.Substring(start + 1, i - start - 1);
				if (closed)
					i++;
				return new CssToken(CssTokenType.String, c.ToString(), value, closed ? c.ToString() : "");
			}
			Match url = UrlPattern.Match(mText, i);
			if (url.Success)
			{
				Group value = url.Groups[2].Success ? url.Groups[2] : url.Groups[3].Success ? url.Groups[3] : url.Groups[4];
				i += url.Length;
				return new CssToken(CssTokenType.Url, mText.Substring(start, value.Index - start), value.Value, mText.Substring(value.Index + value.Length, i - value.Index - value.Length));
			}
			if ((c == '@' || c == '#') && i + 1 < mText.Length && IsNameStart(i + 1))
			{
				i++;
				ReadName(ref i);
				return new CssToken(c == '@' ? CssTokenType.AtKeyword : CssTokenType.Hash, mText.Substring(start, i - start));
			}
			if (IsNameStart(i))
			{
				ReadName(ref i);
				string word = mText.Substring(start, i - start);
				return new CssToken(CssTokenType.Word, mNameTable != null ? mNameTable.Add(word) : word);
			}
			i++;
			return new CssToken(CssTokenType.Delim, c.ToString());
		}

		void ReadName(ref int i)
		{
			while (i < mText.Length && IsNameStart(i))
				i += mText[i] == '\\' ? 2 : 1;
		}

		/// <summary>Letters, digits, '-', '_', non-ASCII and escapes make up names and numbers.</summary>
		bool IsNameStart(int i)
		{
			char c = mText[i];
			if (c == '\\')
				return i + 1 < mText.Length && mText[i + 1] != '\n' && mText[i + 1] != '\r';
			return char.IsLetterOrDigit(c) || c == '-' || c == '_' || c >= 0x80;
		}

		static bool IsSpace(char c)
		{
			return c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '\f';
		}

		bool At(int i, string text)
		{
			return string.CompareOrdinal(mText, i, text, 0, text.Length) == 0;
		}

		/// <summary>The text of the tokens, with any link values changed since Parse.</summary>
		public override string ToString()
		{
			if (Count == 0)
				return mText;
			StringBuilder text = new StringBuilder();
			foreach (CssToken token in this)
				text.Append(token.Text);
			return text.ToString();
		}

		/// <summary>Drops the tokens; calling it again does nothing.</summary>
		public void Dispose()
		{
			Clear();
			mText = "";
		}
	}
}
