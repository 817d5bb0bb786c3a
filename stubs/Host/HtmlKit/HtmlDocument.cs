// Stand-in for the host's HTML document (root TELTATRO.HtmlDocument), written from the plug-in's calls.
// HtmlAgilityPack parses; the document keeps its own node model (HtmlNodes.cs) and writes XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.HtmlKit;
using TELTATRO.XmlKit;
using Agility = HtmlAgilityPack;

namespace TELTATRO
{
	/// <summary>
	/// A topic file as a node tree. Elements and Nodes list the nodes in document order as loaded;
	/// a node taken out through RemoveChild/ReplaceChild leaves them at once, and a node put in
	/// through AddChild/InsertChild/AddNewChild/ReplaceChild/MoveChildren joins them at the end.
	/// Edits made straight on a ChildNodeCollection leave them alone.
	/// </summary>
	public class HtmlDocument
	{
		const string XmlNamespace = "http://www.w3.org/XML/1998/namespace";
		const string XmlnsNamespace = "http://www.w3.org/2000/xmlns/";

		readonly List<HtmlNode> mTopNodes = new List<HtmlNode>();
		readonly List<HtmlElementNode> mElements = new List<HtmlElementNode>();
		readonly List<HtmlNode> mNodes = new List<HtmlNode>();
		readonly HashSet<HtmlNode> mListed = new HashSet<HtmlNode>();
		Encoding mEncoding = new UTF8Encoding(false);
		IUrl mSourceUrl;

		/// <summary>When set, whitespace-only runs count in InnerText.</summary>
		public bool UseNodeTextOnEmptyInnerText { get; set; }

		public List<HtmlElementNode> Elements
		{
			get { return mElements; }
		}

		public List<HtmlNode> Nodes
		{
			get { return mNodes; }
		}

		/// <summary>The file of the last TryLoad, where Save writes.</summary>
		public IUrl SourceUrl
		{
			get { return mSourceUrl; }
		}

		/// <summary>Loads the file, its encoding taken from its byte order mark, declaration or meta charset.</summary>
		public bool TryLoad(IUrl url)
		{
			return TryLoad(url, null);
		}

		/// <summary>Loads the file (HTML or XHTML, named entities allowed); false if it cannot be read.</summary>
		public bool TryLoad(IUrl url, Encoding encoding)
		{
			mTopNodes.Clear();
			mElements.Clear();
			mNodes.Clear();
			mListed.Clear();
			mSourceUrl = url;
			string text;
			try
			{
				byte[] bytes = File.ReadAllBytes(url.ToFileSystemPath());
				Encoding used = encoding ?? XmlDocumentWrapper.GetEncoding(url);
				byte[] preamble = used.GetPreamble();
				bool bom = preamble.Length > 0 && bytes.Length >= preamble.Length;
				for (int i = 0; bom && i < preamble.Length; i++)
					bom = bytes[i] == preamble[i];
				text = used.GetString(bytes, bom ? preamble.Length : 0, bytes.Length - (bom ? preamble.Length : 0));
				mEncoding = (Encoding)used.Clone();
				if (used is UTF8Encoding)
					mEncoding = new UTF8Encoding(bom);
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}

			Agility.HtmlDocument parsed = new Agility.HtmlDocument();
			parsed.OptionOutputOriginalCase = true;
			parsed.LoadHtml(text);
			foreach (Agility.HtmlNode node in parsed.DocumentNode.ChildNodes)
			{
				HtmlNode top = Convert(node);
				if (top != null)
				{
					mTopNodes.Add(top);
					List(top);
				}
			}
			return true;
		}

		static HtmlNode Convert(Agility.HtmlNode node)
		{
			if (node.NodeType == Agility.HtmlNodeType.Comment)
			{
				string comment = ((Agility.HtmlCommentNode)node).Comment;
				return comment.StartsWith("<!--") ? (HtmlNode)new HtmlCommentNode(comment) : new HtmlDeclarationNode(comment);
			}
			if (node.NodeType == Agility.HtmlNodeType.Text)
			{
				string raw = ((Agility.HtmlTextNode)node).Text;
				if (raw.Length == 0)
					return null;
				if (raw.Trim(' ', '\t', '\r', '\n').Length == 0)
					return new HtmlWhiteSpaceNode(raw);
				return new HtmlTextNode(raw, Agility.HtmlEntity.DeEntitize(raw));
			}
			if (node.NodeType != Agility.HtmlNodeType.Element)
				return null;

			HtmlElementNode element = new HtmlElementNode();
			element.TagName = node.OriginalName;
			element.mEndTag = node.EndNode != null && node.EndNode != node;
			foreach (Agility.HtmlAttribute attribute in node.Attributes)
				element.AttributeCollection.Add(new HtmlAttribute(attribute.OriginalName, Agility.HtmlEntity.DeEntitize(attribute.Value ?? "")));
			foreach (Agility.HtmlNode child in node.ChildNodes)
			{
				HtmlNode converted = Convert(child);
				if (converted != null)
					element.AddStandaloneChild(converted);
			}
			return element;
		}

		/// <summary>Lists the node and its subtree at the end of Nodes/Elements, skipping those listed.</summary>
		internal void List(HtmlNode node)
		{
			node.mOwner = this;
			if (mListed.Add(node))
			{
				mNodes.Add(node);
				if (node is HtmlElementNode)
					mElements.Add((HtmlElementNode)node);
			}
			HtmlElementNode element = node as HtmlElementNode;
			if (element != null)
			{
				foreach (HtmlNode child in element.ChildNodeCollection)
					List(child);
			}
		}

		/// <summary>Unlists the node and those descendants that still have it as their parent.</summary>
		internal void Unlist(HtmlNode node)
		{
			if (mListed.Remove(node))
			{
				mNodes.Remove(node);
				if (node is HtmlElementNode)
					mElements.Remove((HtmlElementNode)node);
			}
			HtmlElementNode element = node as HtmlElementNode;
			if (element != null)
			{
				foreach (HtmlNode child in element.ChildNodeCollection)
				{
					if (child.mParent == element)
						Unlist(child);
				}
			}
		}

		/// <summary>Writes the tree back to SourceUrl as XML, in the encoding it was read with.</summary>
		public void Save()
		{
			Save(mSourceUrl);
		}

		internal void Save(IUrl url)
		{
			bool unicode = mEncoding is UTF8Encoding || mEncoding is UnicodeEncoding || mEncoding is UTF32Encoding;
			StringBuilder markup = new StringBuilder();
			foreach (HtmlNode node in mTopNodes)
				node.WriteTo(markup, !unicode);
			string path = url.ToFileSystemPath();
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			File.WriteAllText(path, markup.ToString(), mEncoding);
		}

		/// <summary>
		/// The tree as an XmlDocument (whitespace kept, as significant whitespace). "xmlns" attributes
		/// set the namespaces; the MadCap prefix is bound to XmlDocumentWrapper.MadCapNamespace on the root.
		/// </summary>
		public XmlDocument ToXmlDocument()
		{
			XmlDocument xml = new XmlDocument();
			xml.PreserveWhitespace = true;
			xml.XmlResolver = null;
			xml.AppendChild(xml.CreateXmlDeclaration("1.0", "utf-8", null));
			Dictionary<string, string> undeclared = new Dictionary<string, string>();
			foreach (HtmlNode node in mTopNodes)
			{
				if (node is HtmlElementNode && xml.DocumentElement == null)
					xml.AppendChild(ToXml(xml, (HtmlElementNode)node, new Dictionary<string, string>(), undeclared));
				else if (node is HtmlCommentNode)
					xml.AppendChild(xml.CreateComment(((HtmlCommentNode)node).Comment));
			}
			if (xml.DocumentElement != null)
			{
				foreach (KeyValuePair<string, string> prefix in undeclared)
					xml.DocumentElement.SetAttribute("xmlns:" + prefix.Key, prefix.Value);
			}
			return xml;
		}

		static XmlElement ToXml(XmlDocument xml, HtmlElementNode element, Dictionary<string, string> scope, Dictionary<string, string> undeclared)
		{
			foreach (HtmlAttribute attribute in element.AttributeCollection)
			{
				if (attribute.Key == "xmlns" || attribute.Key.StartsWith("xmlns:") && attribute.Key != "xmlns:MadCap")
				{
					scope = new Dictionary<string, string>(scope);
					scope[attribute.Key == "xmlns" ? "" : attribute.Key.Substring(6)] = attribute.Value;
				}
			}
			string prefix;
			string name = Split(element.TagName, out prefix);
			XmlElement result = xml.CreateElement(prefix, name, NamespaceOf(prefix, scope, undeclared));
			foreach (HtmlAttribute attribute in element.AttributeCollection)
			{
				if (attribute.Key == "xmlns:MadCap")
					continue;
				XmlAttribute created;
				if (attribute.Key == "xmlns")
				{
					created = xml.CreateAttribute("xmlns", XmlnsNamespace);
				}
				else
				{
					string attributePrefix;
					string attributeName = Split(attribute.Key, out attributePrefix);
					string namespaceUri = attributePrefix == "xmlns" ? XmlnsNamespace : attributePrefix == "xml" ? XmlNamespace : attributePrefix.Length == 0 ? "" : NamespaceOf(attributePrefix, scope, undeclared);
					created = xml.CreateAttribute(attributePrefix, attributeName, namespaceUri);
				}
				created.Value = attribute.Value ?? "";
				result.Attributes.Append(created);
			}
			if (element.ParentNode == null)
				result.SetAttribute("xmlns:MadCap", XmlDocumentWrapper.MadCapNamespace);

			foreach (HtmlNode child in element.ChildNodeCollection)
			{
				if (child is HtmlElementNode)
					result.AppendChild(ToXml(xml, (HtmlElementNode)child, scope, undeclared));
				else if (child is HtmlTextNode)
					result.AppendChild(xml.CreateTextNode(((HtmlTextNode)child).InnerText));
				else if (child is HtmlWhiteSpaceNode)
					result.AppendChild(xml.CreateSignificantWhitespace(child.NodeText));
				else if (child is HtmlCommentNode)
					result.AppendChild(xml.CreateComment(((HtmlCommentNode)child).Comment));
			}
			if (!element.SelfClosing && !result.HasChildNodes)
				result.IsEmpty = false;
			return result;
		}

		static string Split(string qualifiedName, out string prefix)
		{
			int colon = qualifiedName.IndexOf(':');
			prefix = colon > 0 ? qualifiedName.Substring(0, colon) : "";
			return colon > 0 ? qualifiedName.Substring(colon + 1) : qualifiedName;
		}

		/// <summary>Declared in scope, else MadCap's, else a made-up URI declared on the root.</summary>
		static string NamespaceOf(string prefix, Dictionary<string, string> scope, Dictionary<string, string> undeclared)
		{
			string namespaceUri;
			if (scope.TryGetValue(prefix, out namespaceUri))
				return namespaceUri;
			if (prefix.Length == 0)
				return "";
			if (prefix == "MadCap")
				return XmlDocumentWrapper.MadCapNamespace;
			if (!undeclared.TryGetValue(prefix, out namespaceUri))
			{
				namespaceUri = "urn:x-prefix:" + prefix;
				undeclared.Add(prefix, namespaceUri);
			}
			return namespaceUri;
		}

		/// <summary>
		/// ResolveResource: every src, href and data value in the current tree, as new Urls; relative
		/// ones resolved against the document's folder, external ones (http:, mailto:) as written.
		/// </summary>
		public UrlList CollectLinks(CollectionMethod method)
		{
			UrlList links = new UrlList();
			foreach (HtmlNode node in mTopNodes)
				CollectLinks(node as HtmlElementNode, links);
			return links;
		}

		void CollectLinks(HtmlElementNode element, UrlList links)
		{
			if (element == null)
				return;
			foreach (HtmlAttribute attribute in element.AttributeCollection)
			{
				if ((attribute.Key.EqualsIgnoreCase("src") || attribute.Key.EqualsIgnoreCase("href") || attribute.Key.EqualsIgnoreCase("data")) && !string.IsNullOrWhiteSpace(attribute.Value))
					links.Add(new Url(attribute.Value.Trim()).ToAbsolute(mSourceUrl.ToFolder()));
			}
			foreach (HtmlNode child in element.ChildNodeCollection)
				CollectLinks(child as HtmlElementNode, links);
		}
	}
}
