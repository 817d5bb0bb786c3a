// Stand-in for the host's HTML node model (TELTATRO.HtmlKit), written from the converter's calls:
// elements, text, whitespace, comments and declarations, with the owning document's lists kept in step.
using System;
using System.Collections.Generic;
using System.Text;
using TELTATRO.CoreKit;

namespace TELTATRO.HtmlKit
{
	public enum CollectionMethod { ResolveResource }
	public enum HtmlCloneMethod { StandaloneNode }

	public abstract class HtmlNode
	{
		internal HtmlElementNode mParent;
		internal HtmlDocument mOwner;

		/// <summary>The element this node was last put under; removing the node does not clear it.</summary>
		public HtmlElementNode ParentNode
		{
			get { return mParent; }
		}

		/// <summary>The raw source text of a parsed text, whitespace, comment or declaration node; null otherwise.</summary>
		public virtual string NodeText
		{
			get { return null; }
		}

		/// <summary>StandaloneNode: a deep copy that belongs to no parent and no document.</summary>
		public HtmlNode CloneNode(HtmlCloneMethod method)
		{
			return Clone();
		}

		internal abstract HtmlNode Clone();

		/// <summary>Adds the node's decoded text; whitespace-only runs only when asked.</summary>
		internal virtual void AppendText(StringBuilder text, bool whiteSpace)
		{
		}

		/// <summary>Writes the node as XML markup; ascii writes every non-ASCII character as a reference.</summary>
		internal abstract void WriteTo(StringBuilder markup, bool ascii);

		internal static void Escape(StringBuilder markup, string text, bool attribute, bool ascii)
		{
			foreach (char c in text)
			{
				if (c == '&')
					markup.Append("&amp;");
				else if (c == '<')
					markup.Append("&lt;");
				else if (c == '>')
					markup.Append("&gt;");
				else if (c == '"' && attribute)
					markup.Append("&quot;");
				else if (attribute && (c == '\r' || c == '\n' || c == '\t'))
					markup.Append("&#").Append((int)c).Append(';');
				else if (ascii && c > 127)
					markup.Append("&#").Append((int)c).Append(';');
				else
					markup.Append(c);
			}
		}
	}

	public class HtmlNodeCollection : List<HtmlNode>
	{
	}

	public class HtmlAttributeCollection : List<HtmlAttribute>
	{
	}

	public class HtmlAttribute
	{
		public HtmlAttribute(string key, string value)
		{
			Key = key;
			Value = value;
		}

		/// <summary>The name as written.</summary>
		public string Key { get; private set; }

		/// <summary>The decoded value.</summary>
		public string Value { get; set; }
	}

	/// <summary>A run of text holding more than whitespace; InnerText is decoded.</summary>
	public class HtmlTextNode : HtmlNode
	{
		string mText = "";
		string mRaw;

		public HtmlTextNode()
		{
		}

		internal HtmlTextNode(string raw, string text)
		{
			mRaw = raw;
			mText = text;
		}

		public string InnerText
		{
			get { return mText; }
			set
			{
				mText = value ?? "";
				mRaw = null;
			}
		}

		public override string NodeText
		{
			get { return mRaw; }
		}

		internal override HtmlNode Clone()
		{
			return new HtmlTextNode(mRaw, mText);
		}

		internal override void AppendText(StringBuilder text, bool whiteSpace)
		{
			text.Append(mText);
		}

		internal override void WriteTo(StringBuilder markup, bool ascii)
		{
			Escape(markup, mText, false, ascii);
		}
	}

	/// <summary>A node kept as the source text it was parsed from.</summary>
	public abstract class HtmlRawNode : HtmlNode
	{
		protected readonly string mRaw;

		protected HtmlRawNode(string raw)
		{
			mRaw = raw;
		}

		public override string NodeText
		{
			get { return mRaw; }
		}

		internal override void WriteTo(StringBuilder markup, bool ascii)
		{
			markup.Append(mRaw);
		}
	}

	/// <summary>A run of spaces, tabs and line breaks only; its InnerText is empty.</summary>
	public class HtmlWhiteSpaceNode : HtmlRawNode
	{
		internal HtmlWhiteSpaceNode(string raw) : base(raw)
		{
		}

		internal override HtmlNode Clone()
		{
			return new HtmlWhiteSpaceNode(mRaw);
		}

		internal override void AppendText(StringBuilder text, bool whiteSpace)
		{
			if (whiteSpace)
				text.Append(mRaw);
		}
	}

	/// <summary>A comment; NodeText is the whole "&lt;!--...--&gt;".</summary>
	public class HtmlCommentNode : HtmlRawNode
	{
		internal HtmlCommentNode(string raw) : base(raw)
		{
		}

		/// <summary>The text between the comment delimiters.</summary>
		internal string Comment
		{
			get { return mRaw.Substring(4, Math.Max(0, mRaw.Length - 7)); }
		}

		internal override HtmlNode Clone()
		{
			return new HtmlCommentNode(mRaw);
		}
	}

	/// <summary>The XML declaration, a DOCTYPE, a processing instruction or a CDATA section, kept as written.</summary>
	public class HtmlDeclarationNode : HtmlRawNode
	{
		internal HtmlDeclarationNode(string raw) : base(raw)
		{
		}

		internal override HtmlNode Clone()
		{
			return new HtmlDeclarationNode(mRaw);
		}
	}

	/// <summary>
	/// An element. Tag and attribute names are kept as written. Putting a node under an element of a
	/// document lists it in that document (at the end of its lists); removing it unlists it.
	/// </summary>
	public class HtmlElementNode : HtmlNode
	{
		static readonly HashSet<string> VoidElements = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
		{
			"area", "base", "br", "col", "embed", "hr", "img", "input", "link", "meta", "param", "source", "track", "wbr"
		};

		HtmlNodeCollection mChildren = new HtmlNodeCollection();
		readonly HtmlAttributeCollection mAttributes = new HtmlAttributeCollection();
		internal bool? mEndTag;  // parsed: whether the source closed it with an end tag

		public string TagName { get; set; }

		/// <summary>The decoded text of all descendants, comments left out.</summary>
		public string InnerText
		{
			get
			{
				StringBuilder text = new StringBuilder();
				AppendText(text, mOwner != null && mOwner.UseNodeTextOnEmptyInnerText);
				return text.ToString();
			}
		}

		/// <summary>The children as an XML fragment.</summary>
		public string InnerXml()
		{
			StringBuilder markup = new StringBuilder();
			foreach (HtmlNode child in mChildren)
				child.WriteTo(markup, false);
			return markup.ToString();
		}

		/// <summary>Setting adopts the given children; the document's lists stay as they are.</summary>
		public HtmlNodeCollection ChildNodeCollection
		{
			get { return mChildren; }
			set
			{
				mChildren = value;
				foreach (HtmlNode child in value)
					child.mParent = this;
			}
		}

		public int ChildCount
		{
			get { return mChildren.Count; }
		}

		public HtmlAttributeCollection AttributeCollection
		{
			get { return mAttributes; }
		}

		public int AttributeCount
		{
			get { return mAttributes.Count; }
		}

		/// <summary>The decoded value, or null when the element has no such attribute.</summary>
		public string GetAttributeValueNoCase(string name)
		{
			HtmlAttribute attribute = mAttributes.Find(x => x.Key.EqualsIgnoreCase(name));
			return attribute == null ? null : attribute.Value;
		}

		/// <summary>Sets an existing attribute in place, else appends one named as given.</summary>
		public void SetAttributeValueNoCase(string name, string value)
		{
			HtmlAttribute attribute = mAttributes.Find(x => x.Key.EqualsIgnoreCase(name));
			if (attribute != null)
				attribute.Value = value;
			else
				mAttributes.Add(new HtmlAttribute(name, value));
		}

		public void RemoveAttributeNoCase(string name)
		{
			mAttributes.RemoveAll(x => x.Key.EqualsIgnoreCase(name));
		}

		/// <summary>Appends the child; it stays in its old parent's collection.</summary>
		public void AddChild(HtmlNode child)
		{
			InsertChild(mChildren.Count, child);
		}

		/// <summary>Appends without listing the child in a document: for subtrees not yet placed.</summary>
		public void AddStandaloneChild(HtmlNode child)
		{
			mChildren.Add(child);
			child.mParent = this;
		}

		public HtmlElementNode AddNewChild(int position, string tagName)
		{
			HtmlElementNode element = new HtmlElementNode();
			element.TagName = tagName;
			InsertChild(position, element);
			return element;
		}

		/// <summary>Inserts the child at the position; it stays in its old parent's collection.</summary>
		public void InsertChild(int position, HtmlNode child)
		{
			mChildren.Insert(position, child);
			child.mParent = this;
			if (mOwner != null)
				mOwner.List(child);
		}

		/// <summary>Removes the child by reference, if present; its ParentNode is kept.</summary>
		public void RemoveChild(HtmlNode child)
		{
			int position = mChildren.IndexOf(child);
			if (position < 0)
				return;
			mChildren.RemoveAt(position);
			if (child.mParent == this && mOwner != null)
				mOwner.Unlist(child);
		}

		/// <summary>Puts newChild in oldChild's place (the old node first, as the converter calls it).</summary>
		public void ReplaceChild(HtmlNode oldChild, HtmlNode newChild)
		{
			int position = mChildren.IndexOf(oldChild);
			if (position < 0)
				return;
			InsertChild(position, newChild);
			RemoveChild(oldChild);
		}

		/// <summary>The index of the child by reference, or -1.</summary>
		public int GetChildPosition(HtmlNode child)
		{
			return mChildren.IndexOf(child);
		}

		/// <summary>Moves all children of from to the end of to, in order.</summary>
		public static void MoveChildren(HtmlElementNode from, HtmlElementNode to)
		{
			foreach (HtmlNode child in from.mChildren.ToArray())
				to.AddChild(child);
			from.mChildren.Clear();
		}

		/// <summary>As MoveChildren, into a subtree not yet placed in a document.</summary>
		public static void MoveStandaloneChildren(HtmlElementNode from, HtmlElementNode to)
		{
			foreach (HtmlNode child in from.mChildren)
				to.AddStandaloneChild(child);
			from.mChildren.Clear();
		}

		/// <summary>Written as "&lt;x /&gt;": empty void elements, and empty ones without an end tag in the source (made ones: prefixed names).</summary>
		internal bool SelfClosing
		{
			get { return mChildren.Count == 0 && (VoidElements.Contains(TagName) || !(mEndTag ?? !TagName.Contains(":"))); }
		}

		internal override HtmlNode Clone()
		{
			HtmlElementNode copy = new HtmlElementNode();
			copy.TagName = TagName;
			copy.mEndTag = mEndTag;
			foreach (HtmlAttribute attribute in mAttributes)
				copy.mAttributes.Add(new HtmlAttribute(attribute.Key, attribute.Value));
			foreach (HtmlNode child in mChildren)
				copy.AddStandaloneChild(child.Clone());
			return copy;
		}

		internal override void AppendText(StringBuilder text, bool whiteSpace)
		{
			foreach (HtmlNode child in mChildren)
				child.AppendText(text, whiteSpace);
		}

		internal override void WriteTo(StringBuilder markup, bool ascii)
		{
			markup.Append('<').Append(TagName);
			foreach (HtmlAttribute attribute in mAttributes)
			{
				markup.Append(' ').Append(attribute.Key).Append("=\"");
				Escape(markup, attribute.Value ?? "", true, ascii);
				markup.Append('"');
			}
			if (SelfClosing)
			{
				markup.Append(" />");
				return;
			}
			markup.Append('>');
			foreach (HtmlNode child in mChildren)
				child.WriteTo(markup, ascii);
			markup.Append("</").Append(TagName).Append('>');
		}
	}
}
