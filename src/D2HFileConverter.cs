/*
 * Rewrites topic and glossary documents that use c1h-prefixed tags and d2hml attributes into
 * MadCap-tagged markup, working on the document trees in place. The lookup lists, ConditionsMap,
 * Options and Project must be set before any conversion, because the converters read them without
 * null checks. ConvertTopic walks the elements from last to first and sends each recognised tag to
 * a converter. That converter builds a replacement node and swaps it in through ReplaceNode, and
 * ConvertAnnotations then turns c1-comment comment nodes into MadCap:annotation elements.
 * UpdateLinks separately rewrites src and href values against a URL map and quotes font-family
 * values. SplitMultipleTopics cuts a body into several topic files at headings and saves each
 * through SaveNewTopicFile, which registers the file with the importer and marks the matching
 * topic as processed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELTATRO.CoreKit;
using TELTATRO.HtmlKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.XmlKit;
using System.Xml;
using System.Text.RegularExpressions;

namespace TELTATRO.CatapultD2HImportKit
{
	#region D2HFileConverter

	/// <summary>
	/// Represents the D2HFileConverter.
	/// </summary>
	public class D2HFileConverter
	{
		// properties
		private Url mProjectSourceFolder;
		/// <summary>
		/// Root folder for split topic files. SaveNewTopicFile appends a base name to it to build
		/// the output path and calls AddFile on it to get the saved document's URL.
		/// </summary>
		public Url ProjectSourceFolder
		{
			get
			{
				return mProjectSourceFolder;
			}
			set
			{
				mProjectSourceFolder = value;
			}
		}

		private CatapultProject mProject;
		/// <summary>
		/// Supplies the image, multimedia, content and snippet folders that UpdateLinks uses. Every
		/// CatapultTopicFile created in SplitMultipleTopics is also bound to it.
		/// </summary>
		public CatapultProject Project
		{
			get
			{
				return mProject;
			}
			set
			{
				mProject = value;
			}
		}

		private D2HImporter mImporter;
		/// <summary>
		/// Used only by SaveNewTopicFile, to make output names unique and to record each saved
		/// document in its Documents list.
		/// </summary>
		public D2HImporter Importer
		{
			get
			{
				return mImporter;
			}
			set
			{
				mImporter = value;
			}
		}

		private D2HImporterOptions mOptions;
		/// <summary>
		/// Only LinksAsXrefs is read here. It decides whether a c1hjump becomes a MadCap:xref or a
		/// plain anchor.
		/// </summary>
		public D2HImporterOptions Options
		{
			get
			{
				return mOptions;
			}
			set
			{
				mOptions = value;
			}
		}

		private List<AccessFile> mSourceFiles;
		/// <summary>
		/// CreateRelatedTopics sorts this list in place by Order, so callers holding the same list
		/// see the new order.
		/// </summary>
		public List<AccessFile> SourceFiles
		{
			get
			{
				return mSourceFiles;
			}
			set
			{
				mSourceFiles = value;
			}
		}

		private List<AccessVariable> mVariables;
		/// <summary>
		/// VariableExists matches these names case-insensitively, while CheckVariable fetches a
		/// variable with an exact-case comparison.
		/// </summary>
		public List<AccessVariable> Variables
		{
			get
			{
				return mVariables;
			}
			set
			{
				mVariables = value;
			}
		}

		private List<AccessGroup> mGroups;
		/// <summary>
		/// Looked up by ID from each association's GroupID to get the concept term placed at the
		/// top of a topic body.
		/// </summary>
		public List<AccessGroup> Groups
		{
			get
			{
				return mGroups;
			}
			set
			{
				mGroups = value;
			}
		}

		private List<AccessAssociation> mAssociations;
		/// <summary>
		/// Links topics to groups. Each entry whose TopicID equals the resolved topic adds one
		/// MadCap:concept.
		/// </summary>
		public List<AccessAssociation> Associations
		{
			get
			{
				return mAssociations;
			}
			set
			{
				mAssociations = value;
			}
		}

		private List<AccessTopic> mTopics;
		/// <summary>
		/// Read by ConvertTopic, ConvertLink and the autolink branch to resolve topic URLs.
		/// SaveNewTopicFile writes Processed and Url back into these entries.
		/// </summary>
		public List<AccessTopic> Topics
		{
			get
			{
				return mTopics;
			}
			set
			{
				mTopics = value;
			}
		}

		private List<AccessLink> mLinks;
		/// <summary>
		/// Searched by display text in ConvertLink and by the tail of Autolink for "#_" anchors.
		/// Goto holds the target topic's ID.
		/// </summary>
		public List<AccessLink> Links
		{
			get
			{
				return mLinks;
			}
			set
			{
				mLinks = value;
			}
		}

		private List<AccessIndex> mIndices;
		/// <summary>
		/// Links topics to keywords. Each entry for the resolved topic adds one MadCap:keyword
		/// whose term is taken from mKeywords.
		/// </summary>
		public List<AccessIndex> Indices
		{
			get
			{
				return mIndices;
			}
			set
			{
				mIndices = value;
			}
		}

		private List<AccessKeyword> mKeywords;
		/// <summary>
		/// Looked up by ID from each index entry's KeywordID.
		/// </summary>
		public List<AccessKeyword> Keywords
		{
			get
			{
				return mKeywords;
			}
			set
			{
				mKeywords = value;
			}
		}

		private Dictionary<string, Dictionary<string, string>> mConditionsMap;
		/// <summary>
		/// Keyed by "Targets", "Conditions" or an attribute name, and each inner map is keyed by a
		/// source value. ParseAttributes needs both the "Targets" and "Conditions" entries, because
		/// it loops over them without a null check.
		/// </summary>
		public Dictionary<string, Dictionary<string, string>> ConditionsMap
		{
			get
			{
				return mConditionsMap;
			}
			set
			{
				mConditionsMap = value;
			}
		}

		// methods
		#region Convert Documents

		/// <summary>
		/// This method converts the glossary file into a MadCap glossary
		/// </summary>
		/// <param name="glossaryDocument"></param>
		/// <param name="file"></param>
		public void ConvertGlossary(HtmlDocument glossaryDocument, AccessFile file)
		{
			// Title text is captured into a new h1, and the body's children are replaced by a
			// single glossary proxy. The heading is inserted only after the loop, once both pieces
			// have been found.
			HtmlElementNode body = null;
			HtmlElementNode h1 = null;
			HtmlTextNode h1Title = null;
			for (int i = glossaryDocument.Elements.Count - 1; i >= 0; i--)
			{
				HtmlElementNode eNode = glossaryDocument.Elements[i];
				if (eNode.TagName.EqualsIgnoreCase("title"))
				{
					h1 = new HtmlElementNode();
					h1.TagName = "h1";
					h1Title = new HtmlTextNode();
					h1Title.InnerText = eNode.InnerText;
				}
				else if (eNode.TagName.EqualsIgnoreCase("body"))
				{
					body = eNode;
					eNode.ChildNodeCollection.Clear();
					HtmlElementNode proxyNode = new HtmlElementNode();
					proxyNode.TagName = "MadCap:glossaryProxy";
					eNode.AddChild(proxyNode);
				}
			}
			// If the document has no title, the body keeps only the proxy. Otherwise the h1 is
			// inserted at index 0, ahead of the proxy.
			if (body != null && h1 != null && h1Title != null)
			{
				body.InsertChild(0, h1);
				h1.AddChild(h1Title);
			}
		}

		/// <summary>
		/// This method converts the xml document to one that includes
		/// MadCap link topic tags, xrefs, concepts, keywords, 
		/// variables, popups, and links.
		/// </summary>
		/// <param name="topicDocument"></param>
		/// <param name="file"></param>
		public void ConvertTopic(HtmlDocument topicDocument, AccessFile file)
		{
			// Store topicproperties xml tags
			List<string> topicPropList = new List<string>();

			// Loop through the nodes
			for (int i = topicDocument.Elements.Count - 1; i >= 0; i--)
			{
				// Because the loop runs from the last element back to the first, elements with
				// higher indices have already been handled by the time this one is reached.
				HtmlElementNode eNode = topicDocument.Elements[i];
				if (eNode.TagName.EqualsIgnoreCase("body"))
				{
					// With a null file the body gets no concept or keyword markers, but the rest
					// of the conversion still runs.
					if (file != null)
					{
						List<AccessTopic> list = mTopics.FindAll(x => x.TopicFileID == file.ID);
						AccessTopic topic = null;
						// When several topics share this file, the file's own TopicID picks the
						// topic. Otherwise the first topic that points at the file is used.
						if (list != null && list.Count > 1)
						{
							topic = mTopics.Find(x => x.ID == file.TopicID);
						}
						else
						{
							topic = mTopics.Find(x => x.TopicFileID == file.ID);
						}
						if (topic != null)
						{
							// Every marker is inserted at index 0 of the body, so the markers end
							// up in reverse order. Keywords, added after concepts, sit before
							// them.
							List<AccessAssociation> assocs = mAssociations.FindAll(x => x.TopicID == topic.ID);
							if (assocs != null)
							{
								foreach (AccessAssociation assoc in assocs)
								{
									AccessGroup group = mGroups.Find(x => x.ID == assoc.GroupID);
									if (group != null)
									{
										HtmlElementNode conceptNode = new HtmlElementNode();
										conceptNode.TagName = "MadCap:concept";
										conceptNode.SetAttributeValueNoCase("term", group.Name);
										eNode.InsertChild(0, conceptNode);
									}
								}
							}

							List<AccessIndex> indexes = mIndices.FindAll(x => x.TopicID == topic.ID);
							if (indexes != null)
							{
								foreach (AccessIndex index in indexes)
								{
									AccessKeyword keyword = mKeywords.Find(x => x.ID == index.KeywordID);
									if (keyword != null)
									{
										HtmlElementNode keywordNode = new HtmlElementNode();
										keywordNode.TagName = "MadCap:keyword";
										keywordNode.SetAttributeValueNoCase("term", keyword.Name);
										eNode.InsertChild(0, keywordNode);
									}
								}
							}
						}
					}
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hvariable"))
				{
					// A key that names a known variable becomes a MadCap:variable. Any other key
					// is treated as the name of a snippet file.
					if (!ConvertVariable(eNode))
					{
						ConvertSnippet(eNode);
					}
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hpopup"))
				{
					string key = null;
					// The d2hml key comparison is case-sensitive here. When no such attribute
					// exists, the inner text serves as the key.
					foreach (HtmlAttribute attribute in eNode.AttributeCollection)
					{
						if (attribute.Key == "d2hml")
						{
							key = attribute.Value;
							break;
						}
					}
					if (String.IsNullOrEmpty(key))
					{
						key = eNode.InnerText;
					}
					// Topic, document and tag references become popup xrefs, except glossary tags.
					// For example, "topic=Intro" gives an xref with target _popup, while
					// "tag=gloss_API" gives a glossary term.
					if ((key.ContainsIgnoreCase("topic=") || key.ContainsIgnoreCase("document=") ||
						key.ContainsIgnoreCase("tag=")) && !key.ContainsIgnoreCase("tag=gloss_"))
					{
						ConvertXRefs(eNode, true);
					}
					else
					{
						ConvertGlossaryTerms(eNode);
					}
				}
				else if (eNode.TagName.ContainsIgnoreCase("c1hinline"))
				{
					// if the inline text is a hyperlink we need to store the hyperlink in the next node
					HtmlElementNode nextNode = null;
					// The scan starts at the current index and pairs the first following element
					// of the matching body tag. If none is found, nextNode stays null and only the
					// head is built. An inline tag outside the three known kinds finds nothing,
					// and ConvertInlineText leaves it unchanged.
					for (int j = i; j < topicDocument.Elements.Count; j++)
					{
						if (eNode.TagName.EqualsIgnoreCase("c1hinlineexpand") && topicDocument.Elements[j].TagName.EqualsIgnoreCase("c1hexpandtext"))
						{
							nextNode = topicDocument.Elements[j];
							break;
						}
						else if (eNode.TagName.EqualsIgnoreCase("c1hinlinedropdown") && topicDocument.Elements[j].TagName.EqualsIgnoreCase("c1hdropdowntext"))
						{
							nextNode = topicDocument.Elements[j];
							break;
						}
						else if (eNode.TagName.EqualsIgnoreCase("c1hinlinepopup") && topicDocument.Elements[j].TagName.EqualsIgnoreCase("c1hpopuptext"))
						{
							nextNode = topicDocument.Elements[j];
							break;
						}
					}
					ConvertInlineText(eNode, nextNode);
				}
				else if (eNode.TagName.ContainsIgnoreCase("c1hindex"))
				{
					// The match uses Contains, so variant tag names also land here. The real tag
					// name is passed on because only the exact "c1hindex" keeps its visible text.
					ConvertKeyword(eNode, eNode.TagName);
				}
				else if (eNode.TagName.ContainsIgnoreCase("c1hkeywordlink"))
				{
					ConvertKeywordLink(eNode);
				}
				else if (eNode.TagName.ContainsIgnoreCase("c1hlinktag"))
				{
					ConvertLinkTags(eNode, eNode.TagName);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hgroup") || eNode.TagName.EqualsIgnoreCase("c1hgroupinvisible"))
				{
					ConvertConcept(eNode, eNode.TagName);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hgrouplink"))
				{
					ConvertConceptALink(eNode);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hconditional"))
				{
					ConvertConditionalInlineText(eNode);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1hconditionalblock"))
				{
					ConvertConditionalText(eNode);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1htopicproperties"))
				{
					// Keep track of the topicproperties nodes so that we can append it to the html element
					HtmlElementNode htmlNode = null;
					// If several html elements exist, the last one found receives the conditions.
					for (int j = 0; j < topicDocument.Elements.Count; j++)
					{
						if (topicDocument.Elements[j].TagName.EqualsIgnoreCase("html"))
						{
							htmlNode = topicDocument.Elements[j];
						}
					}
					if (htmlNode != null)
					{
						// topicPropList collects across the whole call. Each properties node
						// therefore rewrites the html conditions attribute with every condition
						// string seen so far. A properties node is left in place when no html
						// element exists.
						topicPropList.Add(ParseAttributes(eNode));
						ConvertConditionalTopic(htmlNode, eNode, topicPropList);
					}
				}
				else if (eNode.TagName.EqualsIgnoreCase("div") && eNode.GetAttributeValueNoCase("data-role").EqualsIgnoreCase("c1-widget"))
				{
					// nextNode is simply the next element in the list. The other two searches run
					// from this widget to the end of the document, so they are not limited to the
					// widget's own children.
					HtmlElementNode nextNode = null;
					HtmlElementNode grandChildNode = null;
					List<HtmlElementNode> listOfContentNodes = new List<HtmlElementNode>();
					// A widget div that is the last element has no next element.
					if (i + 1 < topicDocument.Elements.Count)
					{
						nextNode = topicDocument.Elements[i + 1];
					}
					for (int j = i; j < topicDocument.Elements.Count; j++)
					{
						string name = topicDocument.Elements[j].GetAttributeValueNoCase("data-name");
						if (name.EqualsIgnoreCase("images") || name.EqualsIgnoreCase("content"))
						{
							grandChildNode = topicDocument.Elements[j];
							break;
						}
					}
					for (int j = i; j < topicDocument.Elements.Count; j++)
					{
						string name = topicDocument.Elements[j].GetAttributeValueNoCase("data-name");
						if (name != null && name.ContainsIgnoreCase("content#"))
						{
							listOfContentNodes.Add(topicDocument.Elements[j]);
						}
					}
					ConvertWidgets(eNode, nextNode, grandChildNode, listOfContentNodes);
				}
				else if (eNode.TagName.EqualsIgnoreCase("c1sectionexpanded") || eNode.TagName.EqualsIgnoreCase("c1sectioncollapsed"))
				{
					// The hotspot has to be built first. ConvertTogglerText then uses the same
					// inner text as the target name, which pairs the two.
					ConvertTogglerHotspot(eNode);
					ConvertTogglerText(topicDocument, i, eNode);
				}
				else
				{
					if (eNode.TagName.EqualsIgnoreCase("a"))
					{
						// for links which map to actual glossary definitions, the d2hml attribute is a ref to the tag= and those are handled when
						// all the glossary keyword links get converted for the glossary popup concepts
						// this is not for href string links to html pages/topics;
						HtmlAttribute hrefAttribute = eNode.AttributeCollection.Find(x => x.Key.EqualsIgnoreCase("href"));
						// Only hrefs of the form "#_name" are autolinks. Any other anchor is left
						// unchanged.
						if (hrefAttribute != null && hrefAttribute.Value.StartsWith("#_"))
						{
							string autoLink = hrefAttribute.Value.Remove(0, 2);
							// Autolinks are matched on their end "_d2h__<anchor>_<fileID>", so the
							// same anchor name in another file, such as ID 12 for ID 1, is not picked up.
							AccessLink link = mLinks.Find(x => { if (String.IsNullOrWhiteSpace(x.Autolink)) { return false; } return x.Autolink.EndsWith("_d2h__" + autoLink + "_" + file.ID.ToString()); });
							if (link != null)
							{
								// Goto holds the ID of the topic the link points to. If no topic
								// has that ID, the anchor stays as it is.
								AccessTopic topic = mTopics.Find(x => x.ID == link.Goto);
								if (topic != null)
								{
									// hrefAttribute.Value still starts with "#_", so the anchor is appended
									// unchanged to the topic URL.
									string url = topic.Url + hrefAttribute.Value;
									if (!string.IsNullOrEmpty(url))
									{
										HtmlElementNode newNode = new HtmlElementNode();
										newNode.TagName = "a";
										newNode.SetAttributeValueNoCase("href", url);
										// The new anchor takes the old one's place in the parent,
										// and the old element's children are then moved across to
										// it.
										eNode.ParentNode.ReplaceChild(eNode, newNode);
										for (int j = 0; j < eNode.ChildNodeCollection.Count; j++)
										{
											newNode.AddChild(eNode.ChildNodeCollection[j]);
										}
									}
								}
							}
						}
					}
					if (eNode.TagName.EqualsIgnoreCase("c1hjump"))
					{
						if (mOptions.LinksAsXrefs)
						{
							ConvertXRefs(eNode, false);
						}
						else
						{
							HtmlAttribute d2hmlAttribute = eNode.AttributeCollection.Find(x => x.Key.EqualsIgnoreCase("d2hml"));
							// The plain inner text is tried first. When a d2hml attribute exists,
							// "text|d2hml" replaces that result, since that form is what link Text
							// entries are compared against. If nothing resolves, the c1hjump is
							// left unchanged.
							string link = ConvertLink(eNode.InnerText);
							if (d2hmlAttribute != null)
							{
								link = ConvertLink(eNode.InnerText + "|" + d2hmlAttribute.Value);
							}
							if (!string.IsNullOrEmpty(link))
							{
								HtmlElementNode newNode = new HtmlElementNode();
								newNode.TagName = "a";
								newNode.SetAttributeValueNoCase("href", link);
								eNode.ParentNode.ReplaceChild(eNode, newNode);
								// Spans are removed before the text is read, so span content is
								// not part of the anchor text. The anchor gets only a text node,
								// and the original child markup is dropped.
								RemoveSpan(eNode);
								HtmlTextNode textNode = new HtmlTextNode();
								textNode.InnerText = eNode.InnerText;
								newNode.AddChild(textNode);
							}
						}
					}
					else if (eNode.TagName.EqualsIgnoreCase("object") || eNode.TagName.EqualsIgnoreCase("iframe"))
					{
						ConvertMedia(eNode);
					}
					else if (eNode.TagName.EqualsIgnoreCase("area"))
					{
						HtmlAttribute d2hmlAttribute = eNode.AttributeCollection.Find(x => x.Key.EqualsIgnoreCase("d2hml"));
						if (d2hmlAttribute != null)
						{
							// An area has no display text, so the lookup key starts with an empty
							// part before the "|". The d2hml attribute is removed only once a link
							// has resolved.
							string link = ConvertLink("|" + d2hmlAttribute.Value);
							if (!string.IsNullOrEmpty(link))
							{
								eNode.SetAttributeValueNoCase("href", link);
								eNode.RemoveAttributeNoCase(d2hmlAttribute.Key);
							}
						}
					}
				}
			}
			// Annotations are handled last, over Nodes rather than Elements, so that comment nodes
			// are visited.
			ConvertAnnotations(topicDocument, file);
		}

		/// <summary>
		/// This method returns the converted link from the d2hml attribute.
		/// </summary>
		/// <param name="attribute"></param>
		/// <returns></returns>
		private string ConvertLink(string attribute)
		{
			// Non-breaking spaces are normalised on both sides before an exact, culture-sensitive
			// comparison, and the first matching link wins.
			string replaced = CleanString(attribute);
			AccessLink linkItem = mLinks.Find(x => CleanString(x.Text).Equals(replaced, StringComparison.CurrentCulture));
			if (linkItem != null)
			{
				AccessTopic topic = mTopics.Find(x => x.ID == linkItem.Goto);
				if (topic != null)
				{
					string url = topic.Url;
					// An explicit Anchor takes precedence. Otherwise an Autolink is appended
					// unless it starts with "_" or "gloss_". For example, an Autolink of "setup"
					// on a topic whose URL is "intro.htm" gives "intro.htm#setup".
					if (!String.IsNullOrEmpty(linkItem.Anchor))
					{
						url += "#" + linkItem.Anchor;
					}
					else if (!String.IsNullOrEmpty(linkItem.Autolink) && (!linkItem.Autolink.StartsWith("_") && !linkItem.Autolink.StartsWith("gloss_")))
					{
						url += "#" + linkItem.Autolink;
					}
					return url;
				}
			}
			// Returns null both when no link text matches and when the link's target topic is
			// missing. Callers treat null as "leave the element unchanged".
			return null;
		}

		/// <summary>
		/// This method cleans the string by converting char &nbsp to a regular space.
		/// </summary>
		/// <param name="str"></param>
		/// <returns></returns>
		public static string CleanString(string str)
		{
			// Replace all char &nbsp with regular space
			if (str == null)
			{
				// A null input is returned as null, so callers can pass link Text values that may
				// be unset.
				return str;
			}
			return str.Replace('\u00A0', ' ');
		}
		#endregion

		#region Convert Keywords and Terms

		/// <summary>
		/// This method retrieves the full string in the d2hml attribute.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="splitString"></param>
		/// <returns></returns>
		private static string GetAttributeKey(HtmlElementNode e, string splitString)
		{
			// When d2hml exists, its value is split on splitString. A single part becomes the key,
			// and several parts return the whole value. For example, "variable=Product" gives
			// "Product", while "Text|variable=Product" gives the full string. The attribute name
			// is matched case-sensitively, and if several d2hml attributes give single parts, the
			// last one wins.
			string key = "";
			if (e.AttributeCollection.Exists(x => x.Key == "d2hml"))
			{
				for (int i = 0; i < e.AttributeCollection.Count; i++)
				{
					if (e.AttributeCollection[i].Key == "d2hml")
					{
						string[] parsedAttr = e.AttributeCollection[i].Value.Split(new string[] { splitString }, StringSplitOptions.RemoveEmptyEntries);
						if (parsedAttr.Length == 1)
						{
							key = parsedAttr[0];
						}
						else
						{
							return e.AttributeCollection[i].Value;
						}
					}
				}
			}
			else
			{
				// Without a d2hml attribute the key is taken from the inner text. For "Text|keyword=Foo"
				// the text splits into two parts and the key becomes "Foo".
				key = e.InnerText.Replace('\u00A0', ' ');
				// The split runs on the raw inner text, so a key taken from a split part keeps any
				// non-breaking spaces. Only the unsplit key has them replaced.
				if (e.InnerText.Contains("|" + splitString))
				{
					string[] parsedAttr = e.InnerText.Split(new string[] { "|" + splitString }, StringSplitOptions.RemoveEmptyEntries);
					if (parsedAttr.Length == 1)
					{
						key = parsedAttr[0];
					}
					else if (parsedAttr.Length == 2)
					{
						key = parsedAttr[1];
					}
				}
			}
			return key;
		}

		/// <summary>
		/// This method retrieves the full string in the d2hml attribute.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="splitString"></param>
		/// <returns></returns>
		private static string GetAttributeKey(XmlNode e, string splitString)
		{
			// Applies the same rules to an XmlNode, read through GetAttributeString. An empty
			// d2hml value falls through to the inner-text path.
			string key = "";
			string d2hValue = e.GetAttributeString("d2hml");
			if (!String.IsNullOrEmpty(d2hValue))
			{
				string[] parsedAttr = d2hValue.Split(new string[] { splitString }, StringSplitOptions.RemoveEmptyEntries);
				if (parsedAttr.Length == 1)
				{
					key = parsedAttr[0];
				}
				else
				{
					return d2hValue;
				}
			}
			else
			{
				key = e.InnerText.Replace('\u00A0', ' ');
				if (e.InnerText.Contains("|" + splitString))
				{
					string[] parsedAttr = e.InnerText.Split(new string[] { "|" + splitString }, StringSplitOptions.RemoveEmptyEntries);
					if (parsedAttr.Length == 1)
					{
						key = parsedAttr[0];
					}
					else if (parsedAttr.Length == 2)
					{
						key = parsedAttr[1];
					}
				}
			}
			return key;
		}

		/// <summary>
		/// This method determines if the d2hVariable value
		/// matches one of the variables.
		/// </summary>
		/// <param name="word"></param>
		/// <returns></returns>
		private bool VariableExists(string word)
		{
			// Linear, case-insensitive search over every variable name, stopping at the first
			// match.
			for (int i = 0; i < mVariables.Count; i++)
			{
				if (mVariables[i].Name.EqualsIgnoreCase(word))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// This method replaces the c1hvariable tags with MadCap:variable tags.
		/// </summary>
		/// <param name="e"></param>
		public bool ConvertVariable(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:variable";

			string key = GetAttributeKey(e, "variable=");
			// Returns without touching the tree, so ConvertTopic can fall back to ConvertSnippet
			// for the same element.
			if (!VariableExists(key))
			{
				return false;
			}
			// A key of "Product" gives the name "Variables.Product". The original element's
			// children are not carried over.
			newNode.SetAttributeValueNoCase("name", "Variables." + key);

			ReplaceNode(e, newNode);
			return true;
		}

		/// <summary>
		/// This method replaces the c1hvariable tags with MadCap:snippetBlock tags.
		/// </summary>
		/// <param name="e"></param>
		public void ConvertSnippet(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:snippetBlock";

			string key = GetAttributeKey(e, "variable=");
			// Only letters, digits and whitespace are kept. For example, "Step-1 (A)" becomes
			// "Step1 A", giving the path "Resources/Snippets/Step1 A.flsnp".
			key = new string(key.Where(c => char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)).ToArray());
			newNode.SetAttributeValueNoCase("src", "Resources/Snippets/" + key + ".flsnp");

			ReplaceNode(e, newNode);
		}

		/// <summary>
		/// This method replaces the c1hpopup tags with MadCap:glossaryTerm tags.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertGlossaryTerms(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:glossaryTerm";

			// For d2hml "tag=gloss_Widget;displayasbutton=true", the split leaves one part.
			// Removing the button flag and the trailing ';' then yields "Widget".
			string key = GetAttributeKey(e, "tag=gloss_");
			key = key.Replace("displayasbutton=true", "");
			key = key.TrimEnd(';');

			// The term element's text is the cleaned key, not the element's original inner text.
			ReplaceNode(e, newNode);
			HtmlTextNode text = new HtmlTextNode();
			text.InnerText = key;
			newNode.AddChild(text);
		}

		/// <summary>
		/// This method replaces the c1hindex tags with
		/// MadCap:keyword tags.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="tagName"></param>
		private void ConvertKeyword(HtmlElementNode e, string tagName)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:keyword";

			string key = GetAttributeKey(e, "keyword=");
			// For example, "Setup,Install+Config" becomes "Setup:Install;Config". Unlike the link
			// converters, a trailing ';' is kept.
			key = key.Replace('+', ';');
			key = key.Replace(',', ':');
			key = key.Replace("window=main", "");
			key = key.Replace("window=proc", "");
			key = key.Replace("displayasbutton=true", "");

			newNode.SetAttributeValueNoCase("term", key);

			// Spans are removed while e is still in the tree. After ReplaceNode, e is detached but
			// keeps its remaining children, which the text copy below relies on.
			RemoveSpan(e);
			ReplaceNode(e, newNode);
			// The keyword marker has no content of its own. For the exact "c1hindex" tag, the
			// visible text is re-inserted as a text node directly after the marker.
			if (tagName == "c1hindex" && !String.IsNullOrEmpty(e.InnerText))
			{
				HtmlTextNode text = new HtmlTextNode();
				text.InnerText = e.InnerText;
				int pos = newNode.ParentNode.GetChildPosition(newNode);
				newNode.ParentNode.InsertChild(pos + 1, text);
			}
		}

		/// <summary>
		/// This method replaces the c1hkeywordlink tags with 
		/// MadCap:keywordLink tags.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertKeywordLink(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:keywordLink";

			string key = GetAttributeKey(e, "keyword=");
			key = key.Replace('+', ';');
			key = key.Replace(',', ':');
			key = key.Replace("window=main", "");
			key = key.Replace("window=proc", "");
			key = key.Replace("displayasbutton=true", "");
			key = key.TrimEnd(';');

			RemoveSpan(e);
			// The label is read after span removal, so the link shows only the remaining text of
			// the original element.
			newNode.SetAttributeValueNoCase("style", "mc-label: '" + e.InnerText + "'");
			newNode.SetAttributeValueNoCase("term", key);

			ReplaceNode(e, newNode);
		}

		/// <summary>
		/// This method replaces the c1hgroup tags with
		/// MadCap:concept tags for a group.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="tagName"></param>
		private void ConvertConcept(HtmlElementNode e, string tagName)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:concept";

			string key = GetAttributeKey(e, "group=");
			// Commas are kept in group terms, unlike keyword terms, and only '+' separates
			// entries.
			key = key.Replace('+', ';');
			key = key.Replace("window=main", "");
			key = key.Replace("window=proc", "");
			key = key.Replace("displayasbutton=true", "");

			newNode.SetAttributeValueNoCase("term", key);

			RemoveSpan(e);
			ReplaceNode(e, newNode);
			// "c1hgroup" keeps its visible text after the marker, while "c1hgroupinvisible" drops
			// it.
			if (tagName == "c1hgroup")
			{
				HtmlTextNode text = new HtmlTextNode();
				text.InnerText = e.InnerText;
				int pos = newNode.ParentNode.GetChildPosition(newNode);
				newNode.ParentNode.InsertChild(pos + 1, text);
			}
		}

		/// <summary>
		/// This method replaces the c1hgrouplink tags with
		/// MadCap:conceptLink tags.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertConceptALink(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:conceptLink";

			// Cleans the term the same way as ConvertConcept and also trims a trailing ';'. The
			// label again comes from the span-free inner text.
			string key = GetAttributeKey(e, "group=");
			key = key.Replace('+', ';');
			key = key.Replace("window=main", "");
			key = key.Replace("window=proc", "");
			key = key.Replace("displayasbutton=true", "");
			key = key.TrimEnd(';');

			RemoveSpan(e);
			newNode.SetAttributeValueNoCase("style", "mc-label: '" + e.InnerText + "'");
			newNode.SetAttributeValueNoCase("term", key);

			ReplaceNode(e, newNode);
		}
		#endregion

		#region Convert Text

		/// <summary>
		/// Checks the node tag name and calls the appropriate method.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="nextNode"></param>
		private void ConvertInlineText(HtmlElementNode e, HtmlElementNode nextNode)
		{
			// The head tag name alone selects the MadCap structure. An unknown inline tag leaves
			// the tree unchanged.
			if (e.TagName.EqualsIgnoreCase("c1hinlineexpand"))
			{
				ConvertExpandingText(e, nextNode);
			}
			else if (e.TagName.EqualsIgnoreCase("c1hinlinedropdown"))
			{
				ConvertDropDownText(e, nextNode);
			}
			else if (e.TagName.EqualsIgnoreCase("c1hinlinepopup"))
			{
				ConvertPopUpText(e, nextNode);
			}
		}

		/// <summary>
		/// This method replaces the c1hinlineexpand tags with a MadCap:expanding tag.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="nextNode"></param>
		private void ConvertExpandingText(HtmlElementNode e, HtmlElementNode nextNode)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			// The expanding element has a head and a body. The body carries the class
			// "expandtext", and UpdateNodes fills both parts.
			newNode.TagName = "MadCap:expanding";
			HtmlElementNode headNode = new HtmlElementNode();
			headNode.TagName = "MadCap:expandingHead";
			HtmlElementNode bodyNode = new HtmlElementNode();
			bodyNode.TagName = "MadCap:expandingBody";
			bodyNode.SetAttributeValueNoCase("class", "expandtext");

			UpdateNodes(e, nextNode, newNode, headNode, bodyNode);
		}

		/// <summary>
		/// This method replaces the c1hinlinedropdown tags with a MadCap:dropDown tag.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="nextNode"></param>
		private void ConvertDropDownText(HtmlElementNode e, HtmlElementNode nextNode)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:dropDown";
			HtmlElementNode headNode = new HtmlElementNode();
			headNode.TagName = "MadCap:dropDownHead";
			HtmlElementNode standaloneHead = new HtmlElementNode();
			standaloneHead.TagName = "MadCap:dropDownHotSpot";
			// The hotspot is nested in the head, and UpdateNodes moves the head text into this
			// hotspot rather than into the head itself.
			headNode.AddStandaloneChild(standaloneHead);
			HtmlElementNode bodyNode = new HtmlElementNode();
			bodyNode.TagName = "MadCap:dropDownBody";
			UpdateNodes(e, nextNode, newNode, headNode, bodyNode);
		}

		/// <summary>
		/// This method replaces the c1hinlinepopup tags with a MadCap:popup tag.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="nextNode"></param>
		private void ConvertPopUpText(HtmlElementNode e, HtmlElementNode nextNode)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			// Same head and body layout as the expanding element, with the body class "popuptext".
			newNode.TagName = "MadCap:popup";
			HtmlElementNode headNode = new HtmlElementNode();
			headNode.TagName = "MadCap:popupHead";
			HtmlElementNode bodyNode = new HtmlElementNode();
			bodyNode.TagName = "MadCap:popupBody";
			bodyNode.SetAttributeValueNoCase("class", "popuptext");
			UpdateNodes(e, nextNode, newNode, headNode, bodyNode);
		}

		/// <summary>
		/// This method replaces the old node with the new node and
		/// removes (or moves) the associated nodes.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="nextNode"></param>
		/// <param name="newNode"></param>
		/// <param name="headNode"></param>
		/// <param name="bodyNode"></param>
		private static void UpdateNodes(HtmlElementNode e, HtmlElementNode nextNode, HtmlElementNode newNode, HtmlElementNode headNode, HtmlElementNode bodyNode)
		{
			// Steps, in order: swap in the new element, detach the body-source node, attach head
			// and body, then move the content. The moves run after detaching, so the original
			// nodes are emptied out of the tree.
			ReplaceNode(e, newNode);
			if (nextNode != null)
			{
				nextNode.ParentNode.RemoveChild(nextNode);
			}
			newNode.AddChild(headNode);
			newNode.AddChild(bodyNode);
			// For a drop-down, the last child of the head is the hotspot added by
			// ConvertDropDownText, and that hotspot becomes the destination for e's content.
			if (headNode.TagName.Equals("MadCap:dropDownHead") && headNode.ChildNodeCollection.Count > 0)
			{
				headNode = headNode.ChildNodeCollection[headNode.ChildNodeCollection.Count - 1] as HtmlElementNode;
			}
			// The as-cast yields null if the head's last child is not an element. In that case e's
			// children are not moved.
			if (headNode != null)
			{
				// move e nodes to head
				HtmlElementNode.MoveChildren(e, headNode);
			}
			if (nextNode != null)
			{
				// move nextNode to body
				HtmlElementNode.MoveChildren(nextNode, bodyNode);
			}
		}

		/// <summary>
		/// This method replaces the old node with the new node in the parent node.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="newNode"></param>
		private static void ReplaceNode(HtmlElementNode e, HtmlElementNode newNode)
		{
			// Inserting at e's own index and then removing e leaves the new node exactly where e
			// was. The caller still holds e, detached, with its children.
			int pos = e.ParentNode.GetChildPosition(e);
			e.ParentNode.InsertChild(pos, newNode);
			e.ParentNode.RemoveChild(e);
		}

		/// <summary>
		/// This method creates the related topics if applicable.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="file"></param>
		private void CreateRelatedTopics(HtmlElementNode e, AccessFile file)
		{
			// Appends a paragraph holding a MadCap:relatedTopics list, and removes it again if no
			// topic qualifies.
			HtmlElementNode pNode = new HtmlElementNode();
			pNode.TagName = "p";
			e.AddChild(pNode);

			HtmlElementNode relTopicNode = new HtmlElementNode();
			relTopicNode.TagName = "MadCap:relatedTopics";
			pNode.AddChild(relTopicNode);

			List<AccessFile> fileList = mSourceFiles;
			List<AccessFile> listOfRelSplitFiles = new List<AccessFile>();
			// Sorting mutates the shared SourceFiles list.
			fileList.Sort((x, y) => x.Order.CompareTo(y.Order));
			for (int i = 0; i < fileList.Count; i++)
			{
				int order = fileList[i].Order;
				int level = fileList[i].Level;
				// A file qualifies if it is an XML file, comes later in Order, and sits exactly
				// one level deeper. For example, with file Order 5 at Level 1 and later files
				// Order 6 and 7 at Level 2 and Order 8 at Level 1, files 6 and 7 are added. The
				// loop then stops, because file 8 is a Level-1 XML file.
				if (fileList[i].IsXmlFile() && order > file.Order && level == file.Level + 1)
				{
					listOfRelSplitFiles.Add(fileList[i]);
					HtmlElementNode relTopicsHref = new HtmlElementNode();
					relTopicsHref.TagName = "MadCap:relatedTopic";
					relTopicsHref.SetAttributeValueNoCase("src", new Url(fileList[i].Name).NameWithoutExtension + ".xml");
					relTopicNode.AddChild(relTopicsHref);
					if (i + 1 < fileList.Count && fileList[i + 1].IsXmlFile() && fileList[i + 1].Order > file.Order && fileList[i + 1].Level == 1)
					{
						break;
					}
				}
			}
			if (listOfRelSplitFiles.Count == 0)
			{
				e.RemoveChild(pNode);
			}
		}

		/// <summary>
		/// This method converts the c1hconditional tags to conditionalText tags.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertConditionalInlineText(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:conditionalText";
			// An empty condition string unwraps the element through IgnoreNode. Otherwise only the
			// inner text is kept inside the conditional span, so child markup is flattened.
			string value = ParseAttributes(e);
			if (!String.IsNullOrEmpty(value))
			{
				newNode.SetAttributeValueNoCase("MadCap:conditions", value);
				ReplaceNode(e, newNode);
				HtmlTextNode text = new HtmlTextNode();
				text.InnerText = e.InnerText;
				newNode.AddChild(text);
			}
			else
			{
				IgnoreNode(e);
			}
		}

		/// <summary>
		/// This method converts the c1hconditionalblock tags.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertConditionalText(HtmlElementNode e)
		{
			string value = ParseAttributes(e);
			if (!String.IsNullOrEmpty(value))
			{
				// Each non-whitespace element child is recreated as a sibling in e's place with
				// the same tag and children, plus the conditions attribute. Non-element children
				// such as text nodes are not carried over, and e is then removed.
				int pos = e.ParentNode.GetChildPosition(e);
				foreach (HtmlNode node in e.ChildNodeCollection)
				{
					if (!(node is HtmlWhiteSpaceNode))
					{
						HtmlElementNode element = node as HtmlElementNode;
						if (element != null)
						{
							HtmlElementNode conditionalNode = e.ParentNode.AddNewChild(pos++, element.TagName);
							conditionalNode.ChildNodeCollection = element.ChildNodeCollection;
							conditionalNode.SetAttributeValueNoCase("MadCap:conditions", value);
						}
					}
				}
				e.ParentNode.RemoveChild(e);
			}
			else
			{
				IgnoreNode(e);
			}
		}

		/// <summary>
		/// This method parses the d2hml attribute.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		private string ParseAttributes(HtmlElementNode e)
		{
			// Splitting on ';' usually gives several parts, so the whole d2hml value comes back.
			// Everything up to the first '|' is then cut off.
			string key = GetAttributeKey(e, ";");

			// get rid of compiler, release, hasPlatform (check to see if they exist)
			if (key.Contains("|"))
			{
				int index = key.IndexOf("|");
				key = key.Remove(0, index + 1);
			}
			string[] keyItems = key.Split(';');
			string attributes = "";
			string target = "";
			// Platform items are skipped. If several attribute= or target= items appear, the last
			// of each kind wins.
			foreach (string item in keyItems)
			{
				if (!item.StartsWithIgnoreCase("platform="))
				{
					if (item.StartsWithIgnoreCase("attribute="))
					{
						attributes = item.Replace("attribute=", "");
					}
					else if (item.StartsWithIgnoreCase("target="))
					{
						target = item.Replace("target=", "");
					}
				}
			}
			char[] delimiterChars = { ',' };
			Dictionary<string, string> targetDictionary;
			mConditionsMap.TryGetValue("Targets", out targetDictionary);
			Dictionary<string, string> conditionDictionary;
			mConditionsMap.TryGetValue("Conditions", out conditionDictionary);

			// parse targets
			target = target.Replace('+', ',');
			target = target.TrimEnd(';');
			string[] targets = target.Split(delimiterChars);
			target = ""; // reset to be used again
			foreach (string val in targets)
			{
				string cleanName = new string(val.Where(c => char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)).ToArray());
				// A name equal to a Targets key adds "Targets.<key>". On the first pair that does
				// not match, a Conditions lookup may add "Conditions.<name>" and end the scan. For
				// example, targets "Web+Print" with Targets {Web} and Conditions {Print} give
				// "Targets.Web,Conditions.Print,".
				foreach (KeyValuePair<string, string> pair in targetDictionary)
				{
					if (cleanName.EqualsIgnoreCase(pair.Key))
					{
						target += "Targets." + pair.Key + ",";
					}
					else
					{
						string val1 = null;
						if (conditionDictionary.TryGetValue(cleanName, out val1))
						{
							target += "Conditions." + cleanName + ",";
							break;
						}
					}
				}
			}

			// parse single attributes
			attributes = attributes.Replace('+', ',');
			attributes = attributes.TrimEnd(';');
			string[] attributeItems = attributes.Split(delimiterChars);
			attributes = "";
			foreach (string val in attributeItems)
			{
				// Each item is "name:value" and needs a ':' part whenever its name is a map key.
				// For example, "Audience:admin" with ConditionsMap["Audience"] = {admin → Admins}
				// adds "Audience.Admins,". The first matching value wins.
				string[] attrVals = val.Split(':');
				Dictionary<string, string> valDictionary;
				if (mConditionsMap.TryGetValue(attrVals[0], out valDictionary))
				{
					foreach (KeyValuePair<string, string> pair in valDictionary)
					{
						if (attrVals[1].EqualsIgnoreCase(pair.Key))
						{
							attributes += attrVals[0] + "." + pair.Value + ",";
							break;
						}
					}
				}
			}

			// return all attributes
			key = (target + attributes).Replace(';', ',');
			key = key.TrimEnd(',');
			return key;
		}

		/// <summary>
		/// This method only converts the children of the node.
		/// </summary>
		/// <param name="e"></param>
		private static void IgnoreNode(HtmlElementNode e)
		{
			// Non-whitespace children are inserted in order at e's former index, then e is
			// removed, which lifts its content one level up.
			int pos = e.ParentNode.GetChildPosition(e);
			foreach (HtmlNode node in e.ChildNodeCollection)
			{
				if (!(node is HtmlWhiteSpaceNode))
				{
					e.ParentNode.InsertChild(pos++, node);
				}
			}
			e.ParentNode.RemoveChild(e);
		}

		/// <summary>
		/// This method removes all the span child nodes of the node.
		/// </summary>
		/// <param name="e"></param>
		private static void RemoveSpan(HtmlElementNode e)
		{
			// The queue is filled once from the direct children. Only direct "span" children,
			// compared case-sensitively, are removed, and removing them does not disturb the
			// iteration.
			Queue<HtmlNode> q = new Queue<HtmlNode>(e.ChildNodeCollection);
			while (q.Count > 0)
			{
				HtmlElementNode elementNode = q.Dequeue() as HtmlElementNode;
				if (elementNode != null && elementNode.TagName.Equals("span"))
				{
					elementNode.ParentNode.RemoveChild(elementNode);
				}
			}
		}

		/// <summary>
		/// This method converts the c1htopicproperties tags.
		/// </summary>
		/// <param name="htmlNode">Html node</param>
		/// <param name="e">topic properites node</param>
		/// <param name="conditionList">conditions list</param>
		private void ConvertConditionalTopic(HtmlElementNode htmlNode, HtmlElementNode e, List<string> conditionList)
		{
			// Overwrites the attribute with every condition collected so far in this ConvertTopic
			// call, then drops the properties element.
			htmlNode.SetAttributeValueNoCase("MadCap:conditions", string.Join(",", conditionList.ToArray()));
			e.ParentNode.RemoveChild(e);
		}
		#endregion

		#region Convert Widgets
		private void ConvertWidgets(HtmlElementNode e, HtmlElementNode childNode, HtmlElementNode grandChildNode, List<HtmlElementNode> listOfContentNodes)
		{
			// The checks are independent. A data-name outside these values leaves the widget div
			// untouched.
			if (e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("Carousel") || e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("Gallery")
				|| e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("LightBox"))
			{
				ConvertCarouselWidget(e, grandChildNode);
			}
			if (e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("TopicContents"))
			{
				ConvertTopicContents(e, childNode);
			}
			if (e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("CodeHighlighter") || e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("Note"))
			{
				// ConvertWidgetContent requires a non-null grandChildNode, meaning an element
				// named images or content must follow the widget.
				ConvertWidgetContent(e, grandChildNode);
			}
			if (e.GetAttributeValueNoCase("data-name").EqualsIgnoreCase("Tabs"))
			{
				ConvertTabsWidget(e, listOfContentNodes);
			}
		}

		/// <summary>
		/// This method converts the content of the picture elements in a carousel widget.
		/// 
		/// replaces c1carousel with MadCap:slideshow tag and c1carouselitem with MadCap:slide tag
		/// </summary>
		/// <param name="e"></param>
		/// <param name="grandChildNode"></param>
		private void ConvertCarouselWidget(HtmlElementNode e, HtmlElementNode grandChildNode)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:slideshow";
			ReplaceNode(e, newNode);

			if (grandChildNode != null)
			{
				// content attribute may contain the title and all the images/their captions
				string[] splitStrings = grandChildNode.InnerText.Split(new string[] { "},{" }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string str in splitStrings)
				{
					string[] split = str.Split(new string[] { "\",\"" }, StringSplitOptions.RemoveEmptyEntries);
					string[] firstField = split[0].Split(new string[] { "\":\"" }, StringSplitOptions.RemoveEmptyEntries);
					string[] secondField = null;
					if (split.Length > 1)
					{
						secondField = split[1].Split(new string[] { "\":\"" }, StringSplitOptions.RemoveEmptyEntries);
					}
					string[] titleString = null;
					string[] imageString = null;
					if (firstField != null)
					{
						// Field names are matched by substring, so a leading "[{" before the first
						// name still matches. Every entry yields a slide and an img, which stay
						// without a title or src if neither field is recognised.
						if (firstField[0].Contains("comment"))
						{
							titleString = firstField;
						}
						else if (firstField[0].Contains("image"))
						{
							imageString = firstField;
						}
					}
					if (secondField != null)
					{
						if (secondField[0].Contains("comment"))
						{
							titleString = secondField;
						}
						else if (secondField[0].Contains("image"))
						{
							imageString = secondField;
						}
					}

					// create the slide node
					HtmlElementNode slideNode = new HtmlElementNode();
					slideNode.TagName = "MadCap:slide";
					if (titleString != null)
					{
						char[] charsToTrim = { '"', '}', ']' };
						titleString[1] = titleString[1].TrimEnd(charsToTrim);
						slideNode.SetAttributeValueNoCase("title", titleString[1]);
					}
					newNode.AddChild(slideNode);

					// set the src path of the image node
					HtmlElementNode imageNode = new HtmlElementNode();
					imageNode.TagName = "img";
					if (imageString != null)
					{
						char[] charsToTrim = { '"', '}', ']' };
						imageString[1] = imageString[1].TrimEnd(charsToTrim);
						imageNode.SetAttributeValueNoCase("src", imageString[1]);
					}
					slideNode.AddChild(imageNode);
				}
			}
		}

		/// <summary>
		/// This method converts the toc widget using the Mini TOC Proxy tags.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="childNode"></param>
		private void ConvertTopicContents(HtmlElementNode e, HtmlElementNode childNode)
		{
			// The widget and its contents are replaced by an empty mini-TOC proxy. No child
			// content is kept.
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:miniTocProxy";
			ReplaceNode(e, newNode);
		}

		/// <summary>
		/// This method converts nodes whose class names are codeHighlighter or note.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="grandChildNode"></param>
		private void ConvertWidgetContent(HtmlElementNode e, HtmlElementNode grandChildNode)
		{
			// The content element is stripped of all attributes and moved into the widget's place,
			// and the rest of the widget is dropped.
			grandChildNode.AttributeCollection.Clear();
			ReplaceNode(e, grandChildNode);
		}

		/// <summary>
		/// This method converts the Tabs widget into a div tag.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="listOfContentNodes"></param>
		private void ConvertTabsWidget(HtmlElementNode e, List<HtmlElementNode> listOfContentNodes)
		{
			// Every "content#" element found after the widget is moved into one plain div, in
			// document order, with its attributes cleared.
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "div";
			ReplaceNode(e, newNode);
			for (int i = 0; i < listOfContentNodes.Count; i++)
			{
				listOfContentNodes[i].AttributeCollection.Clear();
				newNode.AddChild(listOfContentNodes[i]);
			}
		}
		#endregion

		#region Convert Toggler
		/// <summary>
		/// This method converts c1sectionexpanded and c1sectioncollapsed tags into togglers.
		/// </summary>
		/// <param name="e"></param>
		private void ConvertTogglerHotspot(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "p";
			HtmlElementNode toggler = new HtmlElementNode();
			toggler.TagName = "MadCap:toggler";
			// The inner text becomes the target name. ConvertTogglerText gives its div the same
			// name so the two are linked.
			toggler.SetAttributeValueNoCase("targets", e.InnerText);
			if (e.TagName.EqualsIgnoreCase("c1sectionexpanded"))
			{
				toggler.SetAttributeValueNoCase("class", "sectionexpanded");
			}
			else if (e.TagName.EqualsIgnoreCase("c1sectioncollapsed"))
			{
				toggler.SetAttributeValueNoCase("class", "sectioncollapsed");
			}
			ReplaceNode(e, newNode);
			newNode.AddChild(toggler);

			HtmlTextNode textNode = new HtmlTextNode();
			// e has already been replaced, but it still holds its children, so its inner text is
			// still readable.
			textNode.InnerText = e.InnerText;
			toggler.AddChild(textNode);
		}

		/// <summary>
		/// This method moves the section content up to c1sectionend into a toggler target div.
		/// </summary>
		/// <param name="topicDocument"></param>
		/// <param name="startIndex"></param>
		/// <param name="e"></param>
		private void ConvertTogglerText(HtmlDocument topicDocument, int startIndex, HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "div";
			newNode.SetAttributeValueNoCase("MadCap:targetName", e.InnerText);
			newNode.SetAttributeValueNoCase("class", "togglertext");
			List<HtmlNode> ancestorList = new List<HtmlNode>();
			HtmlElementNode current = null;
			int size = topicDocument.Elements.Count;
			bool sectionEndFound = false;
			// Scans forward from the section element, which becomes the first collected node. The
			// scan stops at the first MadCap element without moving anything, or at c1sectionend.
			// Each element that is not a descendant of the last collected node is cloned into the
			// target div.
			for (int j = startIndex; j < size; j++)
			{
				current = topicDocument.Elements[j];
				if (ancestorList.Count == 0)
				{
					ancestorList.Add(current);
				}

				if (current.TagName.StartsWithIgnoreCase("MadCap:"))
				{
					break;
				}
				else if (current.TagName.EqualsIgnoreCase("c1sectionend"))
				{
					// The section end's own content moves into a trailing paragraph, and the
					// target div then takes the section end's place in the tree.
					HtmlElementNode pNode = new HtmlElementNode();
					pNode.TagName = "p";
					HtmlElementNode.MoveStandaloneChildren(current, pNode);
					newNode.AddStandaloneChild(pNode);
					ReplaceNode(current, newNode);
					sectionEndFound = true;
					break;
				}
				else
				{
					if (ancestorList.Count > 0 && !IsAncestor(current, ancestorList[ancestorList.Count - 1]))
					{
						HtmlElementNode target = current.CloneNode(HtmlCloneMethod.StandaloneNode) as HtmlElementNode;
						if (target != null)
						{
							ancestorList.Add(current);
							newNode.AddStandaloneChild(target);
						}
					}
				}
			}

			// remove the original nodes once the section end has been found
			if (sectionEndFound)
			{
				foreach (HtmlElementNode elem in ancestorList)
				{
					elem.ParentNode.RemoveChild(elem);
				}
			}
		}

		/// <summary>
		/// This method determines if ancestor is an ancestor of node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="ancestor"></param>
		/// <returns></returns>
		private bool IsAncestor(HtmlElementNode node, HtmlNode ancestor)
		{
			// Walks up the parent chain and gives up at body, so an ancestor above body is never
			// reported.
			if (node == null || node.ParentNode == null)
			{
				return false;
			}
			if (node.ParentNode == ancestor)
			{
				return true;
			}
			else if (node.ParentNode.TagName.EqualsIgnoreCase("body"))
			{
				return false;
			}
			else
			{
				return IsAncestor(node.ParentNode, ancestor);
			}
		}
		#endregion

		#region Convert Links

		/// <summary>
		/// This method converts the link tags with MadCap xref tags.
		/// </summary>
		/// <param name="e">node</param>
		/// <param name="popup">is popup</param>
		private void ConvertXRefs(HtmlElementNode e, bool popup)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "MadCap:xref";

			// A d2hml attribute gives the key "text|value". Otherwise the inner text alone is the
			// key, matching how link Text entries are compared.
			string key = null;
			foreach (HtmlAttribute attribute in e.AttributeCollection)
			{
				if (attribute.Key.EqualsIgnoreCase("d2hml"))
				{
					key = e.InnerText + "|" + attribute.Value;
					break;
				}
			}
			if (String.IsNullOrEmpty(key))
			{
				key = e.InnerText;
			}
			string link = ConvertLink(key);
			// When the link does not resolve, the element is left unchanged.
			if (!string.IsNullOrEmpty(link))
			{
				newNode.SetAttributeValueNoCase("href", link);
				if (popup)
				{
					newNode.SetAttributeValueNoCase("target", "_popup");
				}
				// Spans are removed before the text is captured, and the xref gets only that text
				// node, so the original child markup is dropped.
				RemoveSpan(e);
				HtmlTextNode text = new HtmlTextNode();
				text.InnerText = e.InnerText;
				ReplaceNode(e, newNode);
				newNode.AddChild(text);
			}
		}

		/// <summary>
		/// This method converts the linktag node by replacing it with an a tag.
		/// </summary>
		/// <param name="e"></param>
		/// <param name="tagName"></param>
		public void ConvertLinkTags(HtmlElementNode e, string tagName)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "a";
			// The element becomes a named anchor whose name is the linktag key, with '+' turned
			// into ';'.
			string key = GetAttributeKey(e, "linktag=");
			key = key.Replace('+', ';');
			newNode.SetAttributeValueNoCase("name", key);
			RemoveSpan(e);

			ReplaceNode(e, newNode);
			// Only the exact "c1hlinktag" re-adds its visible text after the anchor. Other tag
			// variants leave the anchor empty.
			if (tagName == "c1hlinktag")
			{
				HtmlTextNode textNode = new HtmlTextNode();
				textNode.InnerText = e.InnerText;
				newNode.ParentNode.InsertChild(newNode.ParentNode.GetChildPosition(newNode) + 1, textNode);
			}
		}

		public void ConvertMedia(HtmlElementNode e)
		{
			HtmlElementNode newNode = new HtmlElementNode();
			newNode.TagName = "object";
			HtmlElementNode element = e;
			// The source comes from the data attribute, else from src, else from the first embed
			// child. When an embed is used, width and height are read from the embed too.
			string src = element.GetAttributeValueNoCase("data");
			if (string.IsNullOrEmpty(src))
			{
				src = e.GetAttributeValueNoCase("src");
			}
			if (string.IsNullOrEmpty(src) && element.ChildCount > 0)
			{
				foreach (HtmlNode child in element.ChildNodeCollection)
				{
					HtmlElementNode embed = child as HtmlElementNode;
					if (embed != null && embed.TagName == "embed")
					{
						element = embed;
						src = element.GetAttributeValueNoCase("src");
						break;
					}
				}
			}
			string width = element.GetAttributeValueNoCase("width");
			string height = element.GetAttributeValueNoCase("height");
			string style = "";
			if (!string.IsNullOrEmpty(src))
			{
				newNode.SetAttributeValueNoCase("src", src);
			}
			// Width "400" and height "300" give "width: 400;height: 300;". The style is set even
			// when it is empty, and e's children are dropped.
			if (!string.IsNullOrEmpty(width))
			{
				style += "width: " + width + ";";
			}
			if (!string.IsNullOrEmpty(height))
			{
				style += "height: " + height + ";";
			}
			newNode.SetAttributeValueNoCase("style", style);
			ReplaceNode(e, newNode);
		}

		#endregion

		#region Convert Links in topics

		/// <summary>
		/// This method updates the src, color, and font-family of elements.
		/// </summary>
		/// <param name="map"></param>
		/// <param name="topicDocument"></param>
		/// <param name="isSnippet"></param>
		public void UpdateLinks(Dictionary<IUrl, KeyValuePair<IUrl, IUrl>> map, HtmlDocument topicDocument, bool isSnippet)
		{
			// Elements are read from last to first. Each src or href value is rewritten, and any
			// style attribute is normalised.
			for (int i = topicDocument.Elements.Count - 1; i >= 0; i--)
			{
				// update all src attributes with the correct relative path
				HtmlElementNode eNode = topicDocument.Elements[i];

				for (int j = 0; j < eNode.AttributeCount; j++)
				{
					if (eNode.AttributeCollection[j].Key.EqualsIgnoreCase("src") || eNode.AttributeCollection[j].Key.EqualsIgnoreCase("href"))
					{
						Url sourceUrl = new Url(eNode.AttributeCollection[j].Value);
						// Snippet references are left as they are.
						if (sourceUrl.HasExtensionIn(FileExtensions.Snippet))
							continue;
						if (!String.IsNullOrEmpty(sourceUrl.Name))
						{
							Url value = null;
							// Images and multimedia map into their project folders, while xml and
							// htm files map to ".htm" in the content folder. Any other extension
							// leaves value null and the attribute unchanged.
							if (sourceUrl.HasExtensionIn(FileExtensions.Image))
							{
								value = new Url(mProject.ImagesFolder + sourceUrl.Name);
							}
							else if (sourceUrl.HasExtensionIn(FileExtensions.Multimedia))
							{
								value = new Url(mProject.MultimediaFolder + sourceUrl.Name);
							}
							else if (sourceUrl.HasExtensionIn("xml") || sourceUrl.HasExtensionIn("htm"))
							{
								value = new Url(mProject.ContentFolder + sourceUrl.GetFileName() + ".htm");
							}
							// Only targets inside the content folder are rewritten. An images or
							// multimedia folder outside it leaves the attribute unchanged.
							if (value != null && mProject.ContentFolder.IsPrefixOf(value))
							{
								// Every matching map entry overwrites the value, so the last match
								// wins.
								foreach (KeyValuePair<IUrl, KeyValuePair<IUrl, IUrl>> item in map)
								{
									KeyValuePair<IUrl, IUrl> obj = item.Value;
									Url url = new Url(obj.Value);
									// An entry with a null key matches on its value URL. An entry
									// with a key matches on the target's file name.
									if (obj.Key == null) // url between pdf and htm files
									{
										if (url.Equals(value))
										{
											eNode.AttributeCollection[j].Value = url.ToRootFrom(mProject.ContentFolder).ToFileSystemPath().TrimStart('/');
											if (isSnippet)
											{
												// Inside a snippet, the path is made relative to the
												// snippet folder rather than rooted at the content
												// folder.
												eNode.AttributeCollection[j].Value = url.ToRelative(mProject.SnippetFolder).ToFileSystemPath().TrimStart('/');
											}
										}
									}
									else // url from html to html
									{
										Url baseUrl = new Url(obj.Key);
										if (baseUrl != null && baseUrl.Equals(value.Name))
										{
											eNode.AttributeCollection[j].Value = url.ToRootFrom(mProject.ContentFolder).ToFileSystemPath().TrimStart('/');
											if (isSnippet)
											{
												eNode.AttributeCollection[j].Value = url.ToRelative(mProject.SnippetFolder).ToFileSystemPath().TrimStart('/');
											}
											// The fragment is re-appended only on this branch. The
											// null-key branch drops any "#anchor".
											if (!String.IsNullOrEmpty(sourceUrl.Fragment))
											{
												eNode.AttributeCollection[j].Value += sourceUrl.Fragment;
											}
										}
									}
								}
							}
						}
					}

					// convert font-family attr to correct style
					if (eNode.AttributeCollection[j].Key.EqualsIgnoreCase("style") && eNode.AttributeCollection[j].Value != null && !eNode.TagName.ContainsIgnoreCase("MadCap"))
					{
						// The whole style is lowercased, font names included, even when it has no
						// font-family. MadCap elements are skipped.
						eNode.SetAttributeValueNoCase("style", eNode.GetAttributeValueNoCase("style").ToLower());
						string style = eNode.GetAttributeValueNoCase("style");
						string[] splitStyle = style.Split(';');
						if (style.ContainsIgnoreCase("font-family:"))
						{
							for (int k = 0; k < splitStyle.Length; k++)
							{
								if (splitStyle[k].ContainsIgnoreCase("font-family:"))
								{
									string[] fontValue = splitStyle[k].Split(':');
									if (fontValue.Length == 2)
									{
										// "font-family: Arial" becomes "font-family: 'arial'". A
										// declaration containing another colon splits into more
										// than two parts and is left alone.
										splitStyle[k] = fontValue[0] + ": '" + fontValue[1].Trim() + "'";
									}
								}
							}
							style = string.Join(";", splitStyle);
							eNode.SetAttributeValueNoCase("style", style);
						}
					}
				}
			}
		}
		#endregion

		#region Convert Comments

		/// <summary>
		/// This method converts comments into MadCap:annotations.
		/// </summary>
		/// <param name="topicDocument"></param>
		/// <param name="file"></param>
		private void ConvertAnnotations(HtmlDocument topicDocument, AccessFile file)
		{
			Dictionary<string, HtmlNode> startMarkerDictionary = new Dictionary<string, HtmlNode>();
			Dictionary<string, HtmlNode> endMarkerDictionary = new Dictionary<string, HtmlNode>();
			Dictionary<string, List<HtmlElementNode>> resultConversationsList = new Dictionary<string, List<HtmlElementNode>>();
			HtmlElementNode previousAnnotation = null;
			// Walks Nodes from last to first, so when several start or end markers share an ID,
			// the one kept in each dictionary is the one nearest the end of the document. Comment
			// nodes are removed while walking, which leaves the earlier indices untouched.
			for (int i = topicDocument.Nodes.Count - 1; i >= 0; i--)
			{
				if (topicDocument.Nodes[i].NodeText != null)
				{
					HtmlNode node = topicDocument.Nodes[i];
					// The reply form is tried first. Each group gives the comment ID, author and
					// date, and the header line must end with a carriage return.
					Match match = Regex.Match(node.NodeText, "<!--c1-comment-(\\d+)-reply\\s(.*)\\|(.*)\\r");
					if (!match.Success)
					{
						match = Regex.Match(node.NodeText, "<!--c1-comment-(\\d+)\\s(.*)\\|(.*)\\r");
					}
					if (match.Success)
					{
						string commentID = match.Groups[1].ToString();
						string author = match.Groups[2].ToString();
						string date = match.Groups[3].ToString();
						HtmlElementNode annotationNode = new HtmlElementNode();
						annotationNode.TagName = "MadCap:annotation";

						// The date part is read as month-day-year, then hour.minute.second after
						// the ':'. Any other shape falls back to the current time. The value must
						// contain a ':', and each part must be numeric for Convert.ToInt32.
						string[] split = date.Split(':');
						string[] datesplit = split[0].Split('-');
						string[] timesplit = split[1].Split('.');
						DateTime createDate = DateTime.Now;
						if (datesplit.Length == 3 && timesplit.Length == 3)
						{
							createDate = new DateTime(Convert.ToInt32(datesplit[2]), Convert.ToInt32(datesplit[0]), Convert.ToInt32(datesplit[1]), Convert.ToInt32(timesplit[0]), Convert.ToInt32(timesplit[1]), Convert.ToInt32(timesplit[2]));
						}

						// The comment text is the line after the header, ending before the closing
						// marker. Without it, nothing is recorded and the comment node stays in
						// place.
						Match textMatch = Regex.Match(node.NodeText, ".*\\r\\n\\s*(.*)\\r\\s*-->");
						if (textMatch.Success)
						{
							annotationNode.SetAttributeValueNoCase("MadCap:createDate", createDate.ToString("o"));
							if (!String.IsNullOrEmpty(author))
							{
								annotationNode.SetAttributeValueNoCase("MadCap:creator", author);
								// The first two characters, or the whole name when it is shorter.
								annotationNode.SetAttributeValueNoCase("MadCap:initials", author.Substring(0, Math.Min(2, author.Length)).ToUpper());
							}

							annotationNode.SetAttributeValueNoCase("MadCap:comment", textMatch.Groups[1].ToString());
							// Annotations are grouped by comment ID. Because the walk runs
							// backwards, each list ends up in reverse document order until it is
							// reversed below.
							if (!resultConversationsList.Keys.Contains(commentID))
							{
								List<HtmlElementNode> newList = new List<HtmlElementNode>();
								newList.Add(annotationNode);
								resultConversationsList.Add(commentID, newList);
							}
							else
							{
								List<HtmlElementNode> temp;
								if (resultConversationsList.TryGetValue(commentID, out temp))
								{
									temp.Add(annotationNode);
								}
							}
							node.ParentNode.RemoveChild(node);
						}
					}
					else
					{
						// The start pattern needs digits right after "marker-", so end markers
						// never match it and fall through to the second test.
						Match startMatch = Regex.Match(node.NodeText, "<!--c1-comment-marker-(\\d+)-->");
						if (startMatch.Success && !startMarkerDictionary.Keys.Contains(startMatch.Groups[1].ToString()))
						{
							startMarkerDictionary.Add(startMatch.Groups[1].ToString(), node);
						}
						else
						{
							Match endMatch = Regex.Match(node.NodeText, "<!--c1-comment-marker-end-(\\d+)-->");
							if (endMatch.Success && !endMarkerDictionary.Keys.Contains(endMatch.Groups[1].ToString()))
							{
								endMarkerDictionary.Add(endMatch.Groups[1].ToString(), node);
							}
						}
					}
				}
			}
			foreach (KeyValuePair<string, HtmlNode> pair in startMarkerDictionary)
			{
				string key = pair.Key;
				HtmlNode startMarkerNode = pair.Value;

				HtmlNode endMarkerNode = null;
				// Positions are read before any annotation is inserted, so inserting at
				// startPosition puts the annotation just before the start marker. The marker itself
				// moves one place to the right.
				int startPosition = startMarkerNode.ParentNode.GetChildPosition(startMarkerNode);
				List<HtmlElementNode> annotations;
				if (startMarkerNode != null && resultConversationsList.TryGetValue(key, out annotations))
				{
					// After reversing, the list is in document order. The first annotation goes
					// before the start marker, and each later one is nested inside the previous
					// one, so replies form a chain.
					annotations.Reverse();
					foreach (HtmlElementNode annotationElement in annotations)
					{
						if (previousAnnotation == null)
						{
							startMarkerNode.ParentNode.InsertChild(startPosition, annotationElement);
						}
						else
						{
							previousAnnotation.AddChild(annotationElement);
						}
						previousAnnotation = annotationElement;
					}
					// The end marker is handled only for IDs that have annotations. Start markers
					// without annotations are left in the tree.
					if (endMarkerDictionary.TryGetValue(key, out endMarkerNode))
					{
						int endPosition = endMarkerNode.ParentNode.GetChildPosition(endMarkerNode);
						// Moves the siblings that lie between the two markers into the innermost
						// annotation. This assumes both markers share a parent. Removing a child
						// shifts the later children left, so i and endPosition step back with it.
						for (int i = startPosition + 1; i < endPosition; i++)
						{
							// Only text and element nodes are moved. Comments and other node kinds
							// between the markers stay in the parent.
							if (endMarkerNode.ParentNode.ChildNodeCollection[i] is HtmlTextNode ||
								endMarkerNode.ParentNode.ChildNodeCollection[i] is HtmlElementNode)
							{
								previousAnnotation.AddChild(endMarkerNode.ParentNode.ChildNodeCollection[i]);
								endMarkerNode.ParentNode.RemoveChild(endMarkerNode.ParentNode.ChildNodeCollection[i]);
								i--; endPosition--;
							}
						}
						endMarkerNode.ParentNode.RemoveChild(endMarkerNode);
					}
					startMarkerNode.ParentNode.RemoveChild(startMarkerNode);
					previousAnnotation = null;
				}
			}
		}

		/// <summary>
		/// This method splits the files with multiple topics.
		/// </summary>
		/// <param name="topicDocument"></param>
		/// <param name="file"></param>
		/// <returns></returns>
		public List<AccessFile> SplitMultipleTopics(HtmlDocument topicDocument, AccessFile file)
		{
			List<AccessFile> newFileList = new List<AccessFile>();

			// The split works on an XmlDocument copy of the HTML document. It returns null when
			// there is no body.
			XmlNode body = topicDocument.ToXmlDocument().DocumentElement.LookupDecendant("body");
			if (body == null)
				return null;

			// Check if there's a div tag with WordSection1 attrubute right after body
			for (int i = 0; i < body.ChildNodes.Count; i++)
			{
				XmlNode nextNode = body.ChildNodes[i];
				if (nextNode.Name.EqualsIgnoreCase("div"))
				{
					foreach (var item in nextNode.Attributes)
					{
						if (((XmlAttribute)item).Value.EqualsIgnoreCase("WordSection1"))
						{
							body = nextNode;
						}
					}
				}
			}
			// Flag meanings: isFirstNewNode means the first topic has not been opened yet, isData
			// records content seen before any heading, containsH1 lets a heading that follows such
			// content join the current topic, and divTag marks a div that contains a heading.
			bool isFirstNewNode = true;
			bool isFirstChild = true;
			bool isData = false;
			bool containsH1 = false;
			bool divTag = false;
			CatapultTopicFile splitTopicFile = null;
			XmlDocument splitTopicDocument = null;
			XmlNode childBody = null;
			string name = null;
			for (int i = 0; i < body.ChildNodes.Count; i++)
			{
				XmlNode nextNode = body.ChildNodes[i];
				if (isFirstNewNode)
				{
					splitTopicFile = new CatapultTopicFile(mProject);
					splitTopicDocument = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic(true);
					splitTopicFile.Document = splitTopicDocument;

					childBody = splitTopicFile.AcquireBody();

					// A div holding a heading is treated as a heading itself, and the flag is
					// reset once it has been used.
					divTag = CheckDiv(divTag, nextNode);

					if (nextNode.Name.EqualsIgnoreCase("h1") || nextNode.Name.EqualsIgnoreCase("h2") ||
						nextNode.Name.EqualsIgnoreCase("h3") || nextNode.Name.EqualsIgnoreCase("h4") ||
						nextNode.Name.EqualsIgnoreCase("h5") || divTag)
					{
						divTag = false;
						name = CheckVariable(nextNode);
						AppendNewNode(splitTopicDocument, childBody, nextNode);
					}
					else if (nextNode.Name.EqualsIgnoreCase("ul") || nextNode.Name.EqualsIgnoreCase("ol"))
					{
						// Each non-whitespace list child is copied into a new li. The first child
						// names the topic if it is a heading, and otherwise marks leading data.
						if (nextNode.ChildNodes.Count > 0)
						{
							XmlNode childNode = childBody.AddChild(nextNode.Name);
							foreach (XmlNode childNode1 in nextNode.ChildNodes)
							{
								if (!(childNode1 is XmlSignificantWhitespace))
								{
									XmlNode childNode2 = childNode.AddChild("li");
									if (isFirstChild)
									{
										if (childNode1.Name.EqualsIgnoreCase("h1") || childNode1.Name.EqualsIgnoreCase("h2") ||
											childNode1.Name.EqualsIgnoreCase("h3") || childNode1.Name.EqualsIgnoreCase("h4") ||
											childNode1.Name.EqualsIgnoreCase("h5"))
										{
											name = CheckVariable(childNode1);
											AppendNewNode(splitTopicDocument, childNode2, childNode1);
										}
										else
										{
											isData = true;
											AppendNewNode(splitTopicDocument, childNode2, childNode1);
										}
										isFirstChild = false;
									}
									else if (childNode1.Name.EqualsIgnoreCase("h1") || childNode1.Name.EqualsIgnoreCase("h2") ||
											 childNode1.Name.EqualsIgnoreCase("h3") || childNode1.Name.EqualsIgnoreCase("h4") ||
											 childNode1.Name.EqualsIgnoreCase("h5"))
									{
										// After leading data the heading joins the current topic, as
										// it does outside a list.
										if (isData)
										{
											isData = false;
										}
										else
										{
											if (childNode != null && childNode2 != null && childNode2.ChildNodes.Count == 0)
											{
												childNode.RemoveChild(childNode2);
											}
											if (childNode != null && childNode.ChildNodes.Count == 0)
											{
												childBody.RemoveChild(childNode);
											}
											// A later heading in the list closes the current
											// topic, first dropping the empty li and list. It then
											// opens a new topic with a fresh list.
											SaveNewTopicFile(file, newFileList, splitTopicFile, name);
											splitTopicFile = new CatapultTopicFile(mProject);
											splitTopicDocument = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic(true);
											splitTopicFile.Document = splitTopicDocument;

											childBody = splitTopicFile.AcquireBody();

											childNode = childBody.AddChild(nextNode.Name);
											childNode2 = childNode.AddChild("li");
										}
										name = CheckVariable(childNode1);
										AppendNewNode(splitTopicDocument, childNode2, childNode1);
									}
								}
							}
						}
					}
					else
					{
						// Leading non-heading content sets isData, so the first heading that
						// follows is kept in this same topic.
						isData = true;
						AppendNewNode(splitTopicDocument, childBody, nextNode);
					}
					isFirstNewNode = false;
				}
				else
				{
					divTag = CheckDiv(divTag, nextNode);

					// For example, with children p, h1 "A", p, h2 "B", p: "A" joins the first
					// topic because of the leading p. "B" saves that topic as "A" and opens a new
					// one, and the last child then saves it as "B".
					if (nextNode.Name.EqualsIgnoreCase("h1") || nextNode.Name.EqualsIgnoreCase("h2") ||
						nextNode.Name.EqualsIgnoreCase("h3") || nextNode.Name.EqualsIgnoreCase("h4") ||
						nextNode.Name.EqualsIgnoreCase("h5") || divTag)
					{
						divTag = false;
						if (isData)
						{
							containsH1 = true;
						}
						if (!containsH1)
						{
							SaveNewTopicFile(file, newFileList, splitTopicFile, name);

							splitTopicFile = new CatapultTopicFile(mProject);
							splitTopicDocument = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic(true);
							splitTopicFile.Document = splitTopicDocument;

							childBody = splitTopicFile.AcquireBody();
						}
						name = CheckVariable(nextNode);
						AppendNewNode(splitTopicDocument, childBody, nextNode);
						if (containsH1)
						{
							isData = false;
							containsH1 = false;
						}
					}
					else if (nextNode.Name.EqualsIgnoreCase("ul") || nextNode.Name.EqualsIgnoreCase("ol"))
					{
						if (nextNode.ChildNodes.Count > 0)
						{
							XmlNode childNode = childBody.AddChild(nextNode.Name);
							foreach (XmlNode childNode1 in nextNode.ChildNodes)
							{
								// Nested lists are flattened by one level. Each child of each
								// original item gets its own new li, and headings there follow the
								// same save-or-join rules as top-level headings.
								if (childNode1.ChildNodes.Count > 0)
								{
									foreach (XmlNode childNode2 in childNode1.ChildNodes)
									{
										if (!(childNode2 is XmlSignificantWhitespace))
										{
											XmlNode childNode3 = childNode.AddChild("li");

											if (childNode2.Name.EqualsIgnoreCase("h1") || childNode2.Name.EqualsIgnoreCase("h2") ||
												childNode2.Name.EqualsIgnoreCase("h3") || childNode2.Name.EqualsIgnoreCase("h4") ||
												childNode2.Name.EqualsIgnoreCase("h5"))
											{
												if (isData)
												{
													containsH1 = true;
												}
												if (!containsH1)
												{
													if (childNode != null && childNode3 != null && childNode3.ChildNodes.Count == 0)
													{
														childNode.RemoveChild(childNode3);
													}
													if (childNode != null && childNode.ChildNodes.Count == 0)
													{
														childBody.RemoveChild(childNode);
													}
													SaveNewTopicFile(file, newFileList, splitTopicFile, name);
													splitTopicFile = new CatapultTopicFile(mProject);
													splitTopicDocument = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic(true);
													splitTopicFile.Document = splitTopicDocument;

													childBody = splitTopicFile.AcquireBody();

													childNode = childBody.AddChild(nextNode.Name);
													childNode3 = childNode.AddChild("li");
												}
												name = CheckVariable(childNode2);
												AppendNewNode(splitTopicDocument, childNode3, childNode2);
												if (containsH1)
												{
													isData = false;
													containsH1 = false;
												}
											}
											else if (childNode2.Name.EqualsIgnoreCase("ul") || childNode2.Name.EqualsIgnoreCase("ol"))
											{
												// A nested list is appended directly to the new
												// list, replacing the empty li created for it.
												childNode3.ParentNode.RemoveChild(childNode3);
												AppendNewNode(splitTopicDocument, childNode, childNode2);
											}
											else
											{
												AppendNewNode(splitTopicDocument, childNode3, childNode2);
											}
										}
									}
								}
							}
						}
					}
					else
					{
						AppendNewNode(splitTopicDocument, childBody, nextNode);
					}
					// The last topic is saved only at the final child and only once a heading has
					// named it. A body with a single child therefore yields an empty list.
					if (i == body.ChildNodes.Count - 1 && !String.IsNullOrEmpty(name))
					{
						SaveNewTopicFile(file, newFileList, splitTopicFile, name);
					}
				}
			}
			return newFileList;
		}

		/// <summary>
		/// This method checks if the div tag contains h node tags.
		/// </summary>
		/// <param name="div"></param>
		/// <param name="e"></param>
		/// <returns></returns>
		private static bool CheckDiv(bool div, XmlNode e)
		{
			// Returns true for a div with a direct heading child, and otherwise returns the
			// incoming flag unchanged, so a true value persists until the caller resets it.
			if (e.Name.EqualsIgnoreCase("div"))
			{
				foreach (XmlNode childNode in e.ChildNodes)
				{
					if (childNode.Name.EqualsIgnoreCase("h1") || childNode.Name.EqualsIgnoreCase("h2") || 
						childNode.Name.EqualsIgnoreCase("h3") || childNode.Name.EqualsIgnoreCase("h4") ||
						childNode.Name.EqualsIgnoreCase("h5"))
					{
						div = true;
						break;
					}
				}
			}
			return div;
		}

		/// <summary>
		/// This method checks if the c1hvariable values match the variables.
		/// </summary>
		/// <param name="e"></param>
		/// <returns></returns>
		private string CheckVariable(XmlNode e)
		{
			bool variableExists = false;
			// Works on a deep clone so the source heading is not changed. The returned text is
			// used as the split topic's title.
			XmlNode eNode = e.CloneNode(true);
			foreach (XmlNode childNode in eNode.ChildNodes)
			{
				if (childNode.Name.EqualsIgnoreCase("c1hvariable"))
				{
					string key = GetAttributeKey(childNode, "variable=");
					if (VariableExists(key))
					{
						// The existence check ignores case, but this lookup is exact. A name that
						// differs only in case leaves the variable's text unreplaced.
						AccessVariable variable = mVariables.Find(x => x.Name.Equals(key));
						if (variable != null)
						{
							variableExists = true;
							childNode.InnerText = variable.Text;
						}
					}
				}
			}
			if (variableExists)
			{
				RemoveAllSpanChildren(eNode);
				return eNode.InnerText;
			}
			else
			{
				eNode = e.CloneNode(true);
				RemoveAllSpanChildren(eNode);
				return eNode.InnerText;
			}
		}

		/// <summary>
		/// This method imports a node inside of the MadCap topic body.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="topicBody"></param>
		/// <param name="e"></param>
		private static void AppendNewNode(XmlDocument document, XmlNode topicBody, XmlNode e)
		{
			// ImportNode deep-copies the node into the target document, because an XmlNode from
			// another document cannot be appended directly.
			XmlNode importedNode = topicBody.OwnerDocument.ImportNode(e, true);
			topicBody.AppendChild(importedNode);
		}

		/// <summary>
		/// This method saves the new split file after converting it to HTML.
		/// </summary>
		/// <param name="file"></param>
		/// <param name="list"></param>
		/// <param name="topicFile"></param>
		/// <param name="name"></param>
		private void SaveNewTopicFile(AccessFile file, List<AccessFile> list, CatapultTopicFile topicFile, string name)
		{
			char[] charsToTrim = { '\n', ' '};
			string title = name.Trim().TrimStart(charsToTrim).TrimEnd(charsToTrim);
			// Keeps letters, digits and whitespace, then collapses every run of characters outside
			// ASCII letters and digits into one space. For example, "Café Menu" becomes "Caf
			// Menu".
			string basename = new string(title.Where(c => char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)).ToArray());
			basename = Regex.Replace(basename, @"[^0-9a-zA-Z]+", " ");
			// The new entry copies the source file's fields and ID and is marked as a single,
			// embedded topic. Its TopicID may be replaced below.
			AccessFile newAccessFile = new AccessFile();
			newAccessFile.Dirty = file.Dirty;
			newAccessFile.Dirty2 = file.Dirty2;
			newAccessFile.HasEmbeddedTopics = 1;
			newAccessFile.HasPageRefs = file.HasPageRefs;
			newAccessFile.Hh_split = file.Hh_split;
			newAccessFile.Hh_textpop = file.Hh_textpop;
			newAccessFile.ID = file.ID;
			newAccessFile.SingleTopic = true;
			newAccessFile.Split = file.Split;
			newAccessFile.Style = file.Style;
			newAccessFile.Title = title;
			newAccessFile.TopicID = file.TopicID;
			newAccessFile.Type = file.Type;
			newAccessFile.Valid = file.Valid;
			newAccessFile.Variable = file.Variable;
			newAccessFile.IsEmbeddedTopic = true;
			Url outputUrl = new Url(mProjectSourceFolder + basename.Trim() + ".htm");
			// The importer supplies a unique name, so two splits with the same title do not
			// overwrite each other.
			outputUrl = mImporter.GetUniqueFilename(outputUrl);
			newAccessFile.Basename = outputUrl.NameWithoutExtension;
			newAccessFile.Name = outputUrl.Name;
			IUrl docUrl = mProjectSourceFolder.AddFile(outputUrl.Name);

			XmlDocumentWrapper.SaveAsXhtml(topicFile.Document, docUrl);

			// Takes the first unprocessed topic with this title in the source file and marks it
			// processed, so repeated titles map to successive topics.
			AccessTopic topic = mTopics.Find(x => x.Title == newAccessFile.Title && x.TopicFileID == file.ID && !x.Processed);
			if (topic != null)
			{
				newAccessFile.TopicID = topic.ID;
				topic.Processed = true;
				topic.Url = outputUrl.Name;
			}

			// Adds the document to the importer's list of documents and the file to the caller's
			// list of split files.
			mImporter.Documents.Add(docUrl);
			list.Add(newAccessFile);
		}

		/// <summary>
		/// This method removes any span children with class C1HSecondaryPart.
		/// </summary>
		/// <param name="eNode"></param>
		public static void RemoveAllSpanChildren(XmlNode eNode)
		{
			// Depth-first: each child's subtree is cleaned before removal of matching spans is
			// requested on that child.
			for (int i = 0; i < eNode.ChildNodes.Count; i++)
			{
				if (eNode.ChildNodes[i].HasChildNodes)
				{
					RemoveAllSpanChildren(eNode.ChildNodes[i]);
				}
				eNode.ChildNodes[i].RemoveChildWithAttribute("span", "class", "C1HSecondaryPart");
			}
		}
		#endregion
	}
	#endregion
}
