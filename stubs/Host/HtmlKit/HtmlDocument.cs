// Stand-in for the host's HTML document model (TELTATRO.HtmlKit): SKELETON, to be filled.
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.HtmlKit;

namespace TELTATRO
{
	public class HtmlDocument
	{
		public bool UseNodeTextOnEmptyInnerText { get; set; }
		public bool TryLoad(IUrl url) { throw new NotImplementedException(); }
		public bool TryLoad(IUrl url, Encoding encoding) { throw new NotImplementedException(); }
		public void Save() { throw new NotImplementedException(); }
		public XmlDocument ToXmlDocument() { throw new NotImplementedException(); }
		public List<HtmlElementNode> Elements { get { throw new NotImplementedException(); } }
		public List<HtmlNode> Nodes { get { throw new NotImplementedException(); } }
		public UrlList CollectLinks(CollectionMethod method) { throw new NotImplementedException(); }
		public IUrl SourceUrl { get { throw new NotImplementedException(); } }
	}
}

namespace TELTATRO.HtmlKit
{
	public enum CollectionMethod { ResolveResource }
	public enum HtmlCloneMethod { StandaloneNode }

	public abstract class HtmlNode
	{
		public HtmlElementNode ParentNode { get { throw new NotImplementedException(); } }
		public string NodeText { get { throw new NotImplementedException(); } }
		public HtmlNode CloneNode(HtmlCloneMethod method) { throw new NotImplementedException(); }
	}

	public class HtmlNodeCollection : List<HtmlNode> { }
	public class HtmlAttributeCollection : List<HtmlAttribute> { }

	public class HtmlAttribute
	{
		public string Key { get { throw new NotImplementedException(); } }
		public string Value { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
	}

	public class HtmlTextNode : HtmlNode
	{
		public string InnerText { set { throw new NotImplementedException(); } }
	}

	public class HtmlWhiteSpaceNode : HtmlNode { }

	public class HtmlElementNode : HtmlNode
	{
		public string TagName { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string InnerText { get { throw new NotImplementedException(); } }
		public string InnerXml() { throw new NotImplementedException(); }
		public HtmlNodeCollection ChildNodeCollection { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public int ChildCount { get { throw new NotImplementedException(); } }
		public HtmlAttributeCollection AttributeCollection { get { throw new NotImplementedException(); } }
		public int AttributeCount { get { throw new NotImplementedException(); } }
		public string GetAttributeValueNoCase(string name) { throw new NotImplementedException(); }
		public void SetAttributeValueNoCase(string name, string value) { throw new NotImplementedException(); }
		public void RemoveAttributeNoCase(string name) { throw new NotImplementedException(); }
		public void AddChild(HtmlNode child) { throw new NotImplementedException(); }
		public void AddStandaloneChild(HtmlNode child) { throw new NotImplementedException(); }
		public HtmlElementNode AddNewChild(int position, string tagName) { throw new NotImplementedException(); }
		public void InsertChild(int position, HtmlNode child) { throw new NotImplementedException(); }
		public void RemoveChild(HtmlNode child) { throw new NotImplementedException(); }
		public void ReplaceChild(HtmlNode oldChild, HtmlNode newChild) { throw new NotImplementedException(); }
		public int GetChildPosition(HtmlNode child) { throw new NotImplementedException(); }
		public static void MoveChildren(HtmlElementNode from, HtmlElementNode to) { throw new NotImplementedException(); }
		public static void MoveStandaloneChildren(HtmlElementNode from, HtmlElementNode to) { throw new NotImplementedException(); }
	}
}
