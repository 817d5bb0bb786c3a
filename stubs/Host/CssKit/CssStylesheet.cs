// Stand-in for the host's stylesheet model (TELTATRO.CssKit), written from the plug-in's calls: a sheet
// is a list of rulesets and other items; items not changed since loading are saved as they were read.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
	public class CssException : Exception
	{
		public CssException(string message) : base(message)
		{
		}
	}

	/// <summary>A top-level item of a sheet, with the whitespace and comments before it.</summary>
	public abstract class CssItem
	{
		internal string Leading = "";

		/// <summary>The item's text, without what comes before it.</summary>
		public abstract override string ToString();
	}

	/// <summary>An at-rule (@import, @media, @font-face ...) kept as its text.</summary>
	public class CssAtRuleItem : CssItem
	{
		string mText;

		public CssAtRuleItem(string text)
		{
			mText = text;
		}

		public override string ToString()
		{
			return mText;
		}
	}

	/// <summary>One selector of a rule, its text with comments dropped and whitespace collapsed.</summary>
	public class CssSelectorItem
	{
		public CssSelectorItem(string text)
		{
			Text = text;
		}

		public string Text { get; private set; }

		/// <summary>Selectors match ignoring case.</summary>
		public bool Matches(string text)
		{
			return Text.EqualsIgnoreCase(text);
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class CssDeclarationItem
	{
		public CssDeclarationItem(string property, string value, bool important)
		{
			Property = property;
			Value = value;
			Important = important;
		}

		public string Property { get; private set; }
		public string Value { get; private set; }
		public bool Important { get; private set; }

		public CssDeclarationItem Clone()
		{
			return new CssDeclarationItem(Property, Value, Important);
		}

		/// <summary>"property: value", with " !important" where given.</summary>
		public override string ToString()
		{
			return Property + ": " + Value + (Important ? " !important" : "");
		}
	}

	public class CssRulesetItem : CssItem
	{
		List<CssSelectorItem> mSelectors;
		List<CssDeclarationItem> mDeclarations;
		string mSourceText;
		CssDeclarationItem[] mSourceDeclarations;

		public CssRulesetItem(IEnumerable<CssSelectorItem> selectors)
		{
			mSelectors = new List<CssSelectorItem>(selectors);
			mDeclarations = new List<CssDeclarationItem>();
		}

		internal CssRulesetItem(IEnumerable<CssSelectorItem> selectors, List<CssDeclarationItem> declarations, string sourceText) : this(selectors)
		{
			mDeclarations = declarations;
			mSourceText = sourceText;
			mSourceDeclarations = declarations.ToArray();
		}

		public IList<CssSelectorItem> Selectors
		{
			get { return mSelectors.AsReadOnly(); }
		}

		/// <summary>The selector group, e.g. "h1, p.Note".</summary>
		public string SelectorString
		{
			get { return string.Join(", ", mSelectors); }
		}

		public List<CssDeclarationItem> Declarations
		{
			get { return mDeclarations; }
		}

		/// <summary>Replaces the declarations with copies of those of the given rule.</summary>
		public void Set(CssRulesetItem source)
		{
			mDeclarations.Clear();
			foreach (CssDeclarationItem declaration in source.Declarations)
				mDeclarations.Add(declaration.Clone());
		}

		internal bool Matches(CssSelectorItem selector)
		{
			return selector.Matches(SelectorString) || mSelectors.Exists(x => selector.Matches(x.Text));
		}

		/// <summary>The text read, while the declarations are the ones read; else "selector { p: v; }".</summary>
		public override string ToString()
		{
			if (mSourceText != null && mDeclarations.SequenceEqual(mSourceDeclarations))
				return mSourceText;
			return Format(SelectorString, mDeclarations);
		}

		internal static string Format(string selector, IEnumerable<CssDeclarationItem> declarations)
		{
			StringBuilder text = new StringBuilder(selector + " {");
			foreach (CssDeclarationItem declaration in declarations)
				text.Append(" " + declaration + ";");
			return text.Append(" }").ToString();
		}
	}

	public static class CssReader
	{
		/// <summary>"property: value" (an ending ';' allowed), or null when it is not one declaration.</summary>
		public static CssDeclarationItem TryParseDeclaration(string text)
		{
			List<CssToken> tokens = Tokenise(text);
			while (tokens.Count > 0 && (tokens[tokens.Count - 1].IsTrivia || tokens[tokens.Count - 1].IsDelim(';')))
				tokens.RemoveAt(tokens.Count - 1);
			return tokens.Exists(x => x.IsDelim(';') || x.IsDelim('{') || x.IsDelim('}')) ? null : ParseDeclaration(tokens);
		}

		/// <summary>A selector, or null when the text is empty or holds a block or ';'.</summary>
		public static CssSelectorItem TryParseSelector(string text)
		{
			List<CssToken> tokens = Tokenise(text);
			string selector = Compact(tokens);
			if (selector.Length == 0 || tokens.Exists(x => x.IsDelim(';') || x.IsDelim('{') || x.IsDelim('}')))
				return null;
			return new CssSelectorItem(selector);
		}

		static List<CssToken> Tokenise(string text)
		{
			CssTokenCollection tokens = new CssTokenCollection(text, null);
			tokens.Parse();
			return tokens;
		}

		/// <summary>The tokens' text without comments, whitespace runs made one space, trimmed.</summary>
		internal static string Compact(IEnumerable<CssToken> tokens)
		{
			StringBuilder text = new StringBuilder();
			foreach (CssToken token in tokens)
			{
				if (token.Type == CssTokenType.Whitespace)
					text.Append(' ');
				else if (token.Type != CssTokenType.Comment)
					text.Append(token.Text);
			}
			return Regex.Replace(text.ToString(), " {2,}", " ").Trim();
		}

		/// <summary>A declaration from its tokens (no ';'), or null without a name, ':' or value.</summary>
		internal static CssDeclarationItem ParseDeclaration(List<CssToken> tokens)
		{
			int colon = tokens.FindIndex(x => x.IsDelim(':'));
			if (colon < 0)
				return null;
			string property = Compact(tokens.Take(colon));
			List<CssToken> value = tokens.Skip(colon + 1).Where(x => !x.IsTrivia).ToList();
			bool important = value.Count >= 2 && value[value.Count - 1].Type == CssTokenType.Word && value[value.Count - 1].Value.EqualsIgnoreCase("important") && value[value.Count - 2].IsDelim('!');
			int end = tokens.Count;
			if (important)
				end = tokens.LastIndexOf(value[value.Count - 2]);
			string text = Compact(tokens.Skip(colon + 1).Take(end - colon - 1));
			if (property.Length == 0 || property.Contains(" ") || text.Length == 0)
				return null;
			return new CssDeclarationItem(property, text, important);
		}
	}

	public class CssStylesheet
	{
		List<CssItem> mItems = new List<CssItem>();
		string mTrailing = "";
		string mNewLine = "\r\n";

		/// <summary>The file the sheet was loaded from; Save() writes there.</summary>
		public IUrl Url { get; private set; }

		/// <summary>Rulesets and at-rules in sheet order.</summary>
		public List<CssItem> Items
		{
			get { return mItems; }
		}

		public bool TryLoad(IUrl url)
		{
			try
			{
				using (CssTokenCollection tokens = CssTokenCollection.Create(url, new NameTable()))
				{
					tokens.Parse();
					Load(tokens);
				}
				return true;
			}
			catch (Exception e) when (e is CssException || e is System.IO.IOException || e is UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Builds the items from parsed tokens. Throws CssException on text that is not CSS: NUL or
		/// undecodable characters, a '}' with no block open, a block left open, or text after the
		/// last rule that never reaches a '{'.
		/// </summary>
		public void Load(CssTokenCollection tokens)
		{
			Url = tokens.Url;
			mNewLine = tokens.NewLine;
			mItems.Clear();
			mTrailing = "";
			if (tokens.ToString().IndexOfAny(new char[] { '\0', '\uFFFD' }) >= 0)
				throw new CssException("Not a stylesheet: binary content");
			int i = 0;
			while (true)
			{
				int start = i;
				while (i < tokens.Count && (tokens[i].IsTrivia || tokens[i].Type == CssTokenType.Cdo || tokens[i].Type == CssTokenType.Cdc))
					i++;
				string leading = Join(tokens, start, i);
				if (i == tokens.Count)
				{
					mTrailing = leading;
					return;
				}
				CssItem item = tokens[i].Type == CssTokenType.AtKeyword ? ReadAtRule(tokens, ref i) : ReadRuleset(tokens, ref i);
				item.Leading = leading;
				mItems.Add(item);
			}
		}

		static CssItem ReadAtRule(List<CssToken> tokens, ref int i)
		{
			int start = i;
			int end = Scan(tokens, i, true);
			if (end < tokens.Count && tokens[end].IsDelim('}'))
				throw new CssException("Not a stylesheet: unbalanced '}'");
			if (end < tokens.Count && tokens[end].IsDelim('{'))
				end = CloseBlock(tokens, end);
			i = Math.Min(end + 1, tokens.Count);
			return new CssAtRuleItem(Join(tokens, start, i));
		}

		static CssItem ReadRuleset(List<CssToken> tokens, ref int i)
		{
			int start = i;
			int open = Scan(tokens, i, false);
			if (open == tokens.Count)
				throw new CssException("Not a stylesheet: text without a rule block");
			if (tokens[open].IsDelim('}'))
				throw new CssException("Not a stylesheet: unbalanced '}'");
			int close = CloseBlock(tokens, open);
			i = close + 1;

			List<CssSelectorItem> selectors = new List<CssSelectorItem>();
			foreach (List<CssToken> part in Split(tokens, start, open, ','))
			{
				string selector = CssReader.Compact(part);
				if (selector.Length > 0)
					selectors.Add(new CssSelectorItem(selector));
			}
			List<CssDeclarationItem> declarations = new List<CssDeclarationItem>();
			foreach (List<CssToken> part in Split(tokens, open + 1, close, ';'))
			{
				CssDeclarationItem declaration = CssReader.ParseDeclaration(part);
				if (declaration != null)
					declarations.Add(declaration);
			}
			return new CssRulesetItem(selectors, declarations, Join(tokens, start, i));
		}

		/// <summary>Index of the first '{' or '}' (or ';' for at-rules) outside brackets, or Count.</summary>
		static int Scan(List<CssToken> tokens, int i, bool stopAtSemicolon)
		{
			int depth = 0;
			for (; i < tokens.Count; i++)
			{
				CssToken token = tokens[i];
				if (token.IsDelim('(') || token.IsDelim('['))
					depth++;
				else if ((token.IsDelim(')') || token.IsDelim(']')) && depth > 0)
					depth--;
				else if (token.IsDelim('{') || token.IsDelim('}') || (stopAtSemicolon && depth == 0 && token.IsDelim(';')))
					return i;
			}
			return i;
		}

		/// <summary>Index of the '}' closing the block opened at the given index.</summary>
		static int CloseBlock(List<CssToken> tokens, int open)
		{
			int depth = 0;
			for (int i = open; i < tokens.Count; i++)
			{
				if (tokens[i].IsDelim('{'))
					depth++;
				else if (tokens[i].IsDelim('}') && --depth == 0)
					return i;
			}
			throw new CssException("Not a stylesheet: a block is not closed");
		}

		/// <summary>The tokens from start to end cut at each separator outside brackets and blocks.</summary>
		static List<List<CssToken>> Split(List<CssToken> tokens, int start, int end, char separator)
		{
			List<List<CssToken>> parts = new List<List<CssToken>> { new List<CssToken>() };
			int depth = 0;
			for (int i = start; i < end; i++)
			{
				CssToken token = tokens[i];
				if (token.IsDelim('(') || token.IsDelim('[') || token.IsDelim('{'))
					depth++;
				else if (token.IsDelim(')') || token.IsDelim(']') || token.IsDelim('}'))
					depth--;
				if (depth == 0 && token.IsDelim(separator))
					parts.Add(new List<CssToken>());
				else
					parts[parts.Count - 1].Add(token);
			}
			return parts;
		}

		static string Join(List<CssToken> tokens, int start, int end)
		{
			StringBuilder text = new StringBuilder();
			for (int i = start; i < end; i++)
				text.Append(tokens[i].Text);
			return text.ToString();
		}

		public void Save()
		{
			Save(Url);
		}

		public void Save(IUrl url)
		{
			FileSystem.Shared.WriteToDisk(ToString(), url);
		}

		public void Clear()
		{
			mItems.Clear();
		}

		public void Insert(int index, CssItem item)
		{
			mItems.Insert(index, item);
		}

		public void Remove(CssItem item)
		{
			mItems.Remove(item);
		}

		/// <summary>The first ruleset with the selector (alone or in its group), or null.</summary>
		public CssRulesetItem FindRule(CssSelectorItem selector)
		{
			if (selector == null)
				return null;
			return mItems.OfType<CssRulesetItem>().FirstOrDefault(x => x.Matches(selector));
		}

		/// <summary>The first ruleset that has every one of the given selectors, or null.</summary>
		public CssRulesetItem FindRule(List<CssSelectorItem> selectors)
		{
			List<CssSelectorItem> wanted = selectors.FindAll(x => x != null);
			if (wanted.Count == 0)
				return null;
			return mItems.OfType<CssRulesetItem>().FirstOrDefault(x => wanted.All(x.Matches));
		}

		/// <summary>Appends an empty ruleset for "tag.class" and returns it.</summary>
		public CssRulesetItem AddRule(string tagName, string className)
		{
			string selector = (tagName ?? "") + (string.IsNullOrEmpty(className) ? "" : "." + className);
			CssRulesetItem rule = new CssRulesetItem(new CssSelectorItem[] { new CssSelectorItem(selector) });
			mItems.Add(rule);
			return rule;
		}

		/// <summary>The sheet's text: each item after its leading text (a line break for added ones).</summary>
		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			for (int i = 0; i < mItems.Count; i++)
				text.Append(i > 0 && mItems[i].Leading.Length == 0 ? mNewLine : mItems[i].Leading).Append(mItems[i]);
			return text.Append(mTrailing).ToString();
		}
	}
}
