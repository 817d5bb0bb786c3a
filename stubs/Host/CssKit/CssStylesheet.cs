// Stand-in for the host's stylesheet model (TELTATRO.CssKit): SKELETON, to be filled.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.CssKit
{
	public class CssException : Exception { }
	public class CssSelectorItem { }
	public class CssDeclarationItem { }

	public class CssRulesetItem
	{
		public string SelectorString { get { throw new NotImplementedException(); } }
		public List<CssDeclarationItem> Declarations { get { throw new NotImplementedException(); } }
		public void Set(CssRulesetItem source) { throw new NotImplementedException(); }
	}

	public static class CssReader
	{
		public static CssDeclarationItem TryParseDeclaration(string text) { throw new NotImplementedException(); }
		public static CssSelectorItem TryParseSelector(string text) { throw new NotImplementedException(); }
	}

	public class CssTokenCollection : IDisposable
	{
		public static CssTokenCollection Create(IUrl url, XmlNameTable nameTable) { throw new NotImplementedException(); }
		public void Parse() { throw new NotImplementedException(); }
		public void Dispose() { }
	}

	public class CssLinkManager : IDisposable
	{
		public static CssLinkManager Create(IUrl url) { throw new NotImplementedException(); }
		public static CssLinkManager Create(CssTokenCollection tokens) { throw new NotImplementedException(); }
		public void Parse() { throw new NotImplementedException(); }
		public UrlList Links { get { throw new NotImplementedException(); } }
		public IUrl BaseUrl { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public void ToFileNameOnlyLinks() { throw new NotImplementedException(); }
		public void ToAbsoluteLinks(IUrl baseUrl, StringList extensions) { throw new NotImplementedException(); }
		public CssTokenCollection TokenCollection { get { throw new NotImplementedException(); } }
		public void Dispose() { }
	}

	public class CssStylesheet
	{
		public bool TryLoad(IUrl url) { throw new NotImplementedException(); }
		public void Load(CssTokenCollection tokens) { throw new NotImplementedException(); }
		public void Save() { throw new NotImplementedException(); }
		public void Save(IUrl url) { throw new NotImplementedException(); }
		public List<CssRulesetItem> Items { get { throw new NotImplementedException(); } }
		public void Clear() { throw new NotImplementedException(); }
		public void Insert(int index, CssRulesetItem rule) { throw new NotImplementedException(); }
		public CssRulesetItem FindRule(CssSelectorItem selector) { throw new NotImplementedException(); }
		public CssRulesetItem FindRule(List<CssSelectorItem> selectors) { throw new NotImplementedException(); }
		public CssRulesetItem AddRule(string tagName, string className) { throw new NotImplementedException(); }
		public void Remove(CssRulesetItem rule) { throw new NotImplementedException(); }
	}

	public class CssStylesheetLink
	{
		public CssStylesheetLink(IUrl url) { throw new NotImplementedException(); }
	}

	public class CssStylesheetLinkList
	{
		public int Count { get { throw new NotImplementedException(); } }
		public void Insert(int index, CssStylesheetLink link) { throw new NotImplementedException(); }
	}

	public class CssComputedStylesheet
	{
		public void Compute(CssStylesheetLinkList links) { throw new NotImplementedException(); }
		public MemoryStream Export() { throw new NotImplementedException(); }
	}
}

namespace TELTATRO.HtmlKit
{
	using TELTATRO.CssKit;

	public class CssStylesheetCache
	{
		public void Set(CssStylesheet sheet) { throw new NotImplementedException(); }
	}

	public static class TopicConverter
	{
		public static void RemoveiWriteStyles(ref CssTokenCollection tokens) { throw new NotImplementedException(); }
	}
}
