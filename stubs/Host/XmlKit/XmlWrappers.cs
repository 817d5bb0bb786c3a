// Stand-in for the host framework's System.Xml helpers (TELTATRO.XmlKit), written from the
// plug-in's calls. Files are written as UTF-8 with an XML declaration, creating their folders.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using TELTATRO.CoreKit;

namespace TELTATRO.XmlKit
{
	public static class XmlDocumentWrapper
	{
		/// <summary>The namespace bound to the "MadCap" prefix of topic markup.</summary>
		public const string MadCapNamespace = "urn:teltatro:catapult:madcap";

		/// <summary>From the byte order mark, else the XML declaration or meta charset, else UTF-8.</summary>
		public static Encoding GetEncoding(IUrl url)
		{
			byte[] head = new byte[1024];
			int count;
			using (FileStream stream = File.OpenRead(url.ToFileSystemPath()))
				count = stream.Read(head, 0, head.Length);
			if (count >= 3 && head[0] == 0xEF && head[1] == 0xBB && head[2] == 0xBF)
				return Encoding.UTF8;
			if (count >= 2 && head[0] == 0xFF && head[1] == 0xFE)
				return Encoding.Unicode;
			if (count >= 2 && head[0] == 0xFE && head[1] == 0xFF)
				return Encoding.BigEndianUnicode;
			Match declared = Regex.Match(Encoding.ASCII.GetString(head, 0, count), @"(?:encoding|charset)\s*=\s*[""']?([A-Za-z0-9_\-]+)", RegexOptions.IgnoreCase);
			if (declared.Success)
			{
				try
				{
					return Encoding.GetEncoding(declared.Groups[1].Value);
				}
				catch (ArgumentException)
				{
				}
			}
			return Encoding.UTF8;
		}

		public static void Save(XmlDocument document, IUrl url)
		{
			Write(document, url, false);
		}

		/// <summary>As Save; project files are indented, topics and snippets (root html) are not.</summary>
		public static void SaveAsXhtml(XmlDocument document, IUrl url)
		{
			Write(document, url, !document.PreserveWhitespace && document.DocumentElement != null && document.DocumentElement.LocalName != "html");
		}

		static void Write(XmlDocument document, IUrl url, bool indent)
		{
			string path = url.ToFileSystemPath();
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
			XmlWriterSettings settings = new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = indent };
			using (XmlWriter writer = XmlWriter.Create(path, settings))
			{
				if (!(document.FirstChild is XmlDeclaration))
					writer.WriteStartDocument();
				document.Save(writer);
			}
		}

		public static XmlElement CreateElement(XmlDocument document, string name)
		{
			return document.CreateElement(name);
		}

		/// <summary>
		/// A copy whose unprefixed elements are in no namespace (a default namespace declared on the
		/// root or on an element inside, as split topics carry); prefixed ones keep theirs.
		/// </summary>
		public static XmlDocument RemoveNamespace(XmlDocument document)
		{
			XmlDocument result = new XmlDocument();
			result.PreserveWhitespace = true;
			foreach (XmlNode node in document.ChildNodes)
				result.AppendChild(CopyWithout(result, node));
			return result;
		}

		static XmlNode CopyWithout(XmlDocument target, XmlNode node)
		{
			XmlElement element = node as XmlElement;
			if (element == null)
				return target.ImportNode(node, true);
			string namespaceUri = element.Prefix.Length == 0 ? "" : element.NamespaceURI;
			XmlElement copy = target.CreateElement(element.Prefix, element.LocalName, namespaceUri);
			foreach (XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Name != "xmlns")
					copy.Attributes.Append((XmlAttribute)target.ImportNode(attribute, true));
			}
			foreach (XmlNode child in element.ChildNodes)
				copy.AppendChild(CopyWithout(target, child));
			if (!element.HasChildNodes)
				copy.IsEmpty = element.IsEmpty;
			return copy;
		}

		/// <summary>An empty topic: html with head and (when asked) body, the MadCap prefix declared.</summary>
		public static XmlDocument CreateEmptyMadCapXhtmlTopic(bool withBody)
		{
			XmlDocument document = new XmlDocument();
			document.PreserveWhitespace = true;
			document.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><html xmlns:MadCap=\"" + MadCapNamespace + "\"><head></head>" + (withBody ? "<body></body>" : "") + "</html>");
			return document;
		}
	}

	public static class XmlNodeWrapper
	{
		public static void SetAttribute(XmlNode node, string name, string value)
		{
			((XmlElement)node).SetAttribute(name, value);
		}
	}

	public static class XmlExtensions
	{
		public static string GetAttributeString(this XmlNode node, string name)
		{
			XmlAttribute attribute = node.Attributes == null ? null : node.Attributes[name];
			return attribute == null ? null : attribute.Value;
		}

		/// <summary>The first descendant element of that local name (any case), or null.</summary>
		public static XmlNode LookupDecendant(this XmlNode node, string name)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				if (child is XmlElement && child.LocalName.EqualsIgnoreCase(name))
					return child;
				XmlNode found = child.LookupDecendant(name);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>Appends a new element; an unprefixed name takes the parent's namespace.</summary>
		public static XmlNode AddChild(this XmlNode node, string name)
		{
			XmlDocument document = node as XmlDocument ?? node.OwnerDocument;
			int colon = name.IndexOf(':');
			string namespaceUri = colon > 0 ? node.GetNamespaceOfPrefix(name.Substring(0, colon)) : node.NamespaceURI;
			return node.AppendChild(document.CreateElement(name, namespaceUri));
		}

		public static void RemoveNode(this XmlNode node)
		{
			if (node.ParentNode != null)
				node.ParentNode.RemoveChild(node);
		}

		/// <summary>Removes the child elements named tagName whose attribute has the given value.</summary>
		public static void RemoveChildWithAttribute(this XmlNode node, string tagName, string attributeName, string attributeValue)
		{
			for (int i = node.ChildNodes.Count - 1; i >= 0; i--)
			{
				XmlNode child = node.ChildNodes[i];
				if (child is XmlElement && child.LocalName.EqualsIgnoreCase(tagName) && child.GetAttributeString(attributeName) == attributeValue)
					node.RemoveChild(child);
			}
		}

		public static void SetAttribute(this XmlNode node, string name, string value)
		{
			((XmlElement)node).SetAttribute(name, value);
		}

		public static void SetAttribute(this XmlNode node, string name, bool value)
		{
			((XmlElement)node).SetAttribute(name, XmlConvert.ToString(value));
		}

		public static void SetAttribute(this XmlNode node, string name, int value)
		{
			((XmlElement)node).SetAttribute(name, value.ToString(CultureInfo.InvariantCulture));
		}

		/// <summary>Sets the attribute; a null value leaves it out.</summary>
		public static void SetAttributeString(this XmlNode node, string name, string value)
		{
			if (value != null)
				((XmlElement)node).SetAttribute(name, value);
		}

		public static void LoadPreservingWhitespace(this XmlDocument document, IUrl url)
		{
			document.PreserveWhitespace = true;
			document.XmlResolver = null;
			document.Load(url.ToFileSystemPath());
		}
	}
}
