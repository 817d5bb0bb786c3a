/*
 * Checks a Doc-To-Help project import against the expected output files. TopicProject builds a
 * small project that holds every construct the converter handles, imports it once in its
 * constructor and hands tests the output folder. xUnit creates that fixture once for
 * TopicConversionTests and shares it across every test, so each test only reads files from Folder.
 * Read parses each file as XML before it returns the text, so any output that is not well-formed
 * fails the test, whatever the text assertions say.
 */
using System;
using System.IO;
using System.Xml;
using TELTATRO.XmlKit;
using Xunit;

namespace D2HImport.Tests
{
	/// <summary>A project with topics using each construct, a multi-topic file, snippets, a glossary and resources, imported once.</summary>
	public sealed class TopicProject : IDisposable
	{
		/// <summary>
		/// Each c1h element carries its settings in a d2hml attribute. The first test asserts that
		/// no "&lt;c1" or "d2hml" text is left after conversion.
		/// </summary>
		const string Intro = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head><title>Introduction</title></head>
<body>
<c1htopicproperties d2hml=""target=Web"" />
<h1>Introduction</h1>
<p>Welcome to <c1hvariable d2hml=""variable=ProductName"">Acme</c1hvariable>.<c1hindex d2hml=""keyword=Widgets,Blue"">blue&nbsp;widgets</c1hindex></p>
<c1hvariable d2hml=""variable=Legal Note"">Legal Note</c1hvariable>
<p>See <c1hjump d2hml=""topic=Setup"">Setting up</c1hjump> and <c1hpopup d2hml=""topic=Setup"">Details</c1hpopup>.</p>
<p>Click <c1hinlineexpand>more</c1hinlineexpand><c1hexpandtext>Hidden.</c1hexpandtext> <c1hinlinedropdown>Drop</c1hinlinedropdown><c1hdropdowntext>Dropped.</c1hdropdowntext></p>
<c1sectioncollapsed>Advanced</c1sectioncollapsed>
<p>Before <!--c1-comment-marker-1-->Reviewed <b>bold</b> text<!--c1-comment-marker-end-1--> after.</p>
<c1sectionend>Last line.</c1sectionend>
<p><c1hconditional d2hml=""target=Web;attribute=Platform:Windows"">Web only</c1hconditional> <c1hpopup d2hml=""tag=gloss_API"">API</c1hpopup> <c1hlinktag d2hml=""linktag=here"">Here</c1hlinktag> end.</p>
<c1hconditionalblock d2hml=""target=Web""><p class=""x"">Block.</p></c1hconditionalblock>
<p><c1hkeywordlink d2hml=""keyword=Setup+Install"">Related</c1hkeywordlink> <c1hgroup d2hml=""group=Basics"">basics</c1hgroup></p>
<!--c1-comment-1 Jane Doe|03-14-2020:09.05.30
Check this.
-->
<div data-role=""c1-widget"" data-name=""Note""><div data-name=""content""><p>Save often.</p></div></div>
<p><img src=""images/logo.png"" /> <a href=""#_Toc100"">Jump</a> <object data=""media/clip.mp4"" width=""320"" height=""240""></object> <object width=""640"" height=""480""><param name=""movie"" value=""intro.swf"" />Intro film</object></p>
<div data-role=""c1-widget"" data-name=""TopicContents""></div>
</body>
</html>";

		/// <summary>
		/// Plain HTML rather than XHTML, with an unclosed meta, br and img and with named entities.
		/// Read still demands well-formed XML from the converted Setup.htm, so the converter must
		/// close these tags and resolve &amp;copy;.
		/// </summary>
		const string Setup = @"<!DOCTYPE html>
<html><head><meta charset=""utf-8""><title>Setup</title></head>
<body><h1>Setup</h1>
<p>Back to <a href=""../Intro.htm"">the introduction</a>.<br><img src=""images/logo.png"" alt=""&quot;logo&quot;""></p>
<p>&copy; <c1hvariable d2hml=""variable=ProductName"">Acme</c1hvariable> &amp; friends.</p>
</body></html>";

		/// <summary>
		/// Its file row has singletopic false and two topic rows with fragment URLs. The file is
		/// split at h1 and h2 into "Chapter One.htm" and "Section A.htm", and no Chapters.htm is
		/// written.
		/// </summary>
		const string Chapters = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head><title>Chapters</title></head>
<body>
<h1>Chapter One</h1>
<p>One with <c1hvariable d2hml=""variable=ProductName"">Acme</c1hvariable>.</p>
<h2>Section A</h2>
<p>See <c1hjump d2hml=""topic=Setup"">Setting up</c1hjump>.</p>
</body>
</html>";

		/// <summary>
		/// The h2 sits inside the list after its first item. The second test expects it wrapped in
		/// its own li, with the whole list placed in the Basics topic.
		/// </summary>
		const string Lists = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head><title>Lists</title></head>
<body><ul><li>Overview</li><h2>Basics</h2></ul>
<p>Basics text.</p>
</body>
</html>";

		/// <summary>
		/// The file row is flagged as a variable file, and each table row becomes one snippet named
		/// by its first cell. "Legal Note" is not in the variables table, so Intro's variable of
		/// that name is expected as a snippetBlock, not a variable.
		/// </summary>
		const string Snippets = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head><title>Snippets</title></head>
<body><table>
<tr><td>Legal Note</td><td><p>Copyright <c1hvariable d2hml=""variable=ProductName"">Acme</c1hvariable>&nbsp;2020.</p></td></tr>
<tr><td>Tip</td><td><p>Use <b>Save</b> &amp; <img src=""images/logo.png"" /> often.</p></td></tr>
</table></body>
</html>";

		/// <summary>
		/// Each GlossaryHeading paragraph starts a term, and the paragraph after it is the
		/// definition. The C1HSecondaryPart span is expected to be dropped, and the extender row
		/// marks file 5 as the glossary.
		/// </summary>
		const string Glossary = @"<?xml version=""1.0"" encoding=""utf-8""?>
<html xmlns=""http://www.w3.org/1999/xhtml"">
<head><title>Glossary</title></head>
<body>
<p class=""GlossaryHeading"">API</p>
<p>Application interface<span class=""C1HSecondaryPart""> (x)</span>.</p>
<p class=""GlossaryHeading"">SDK</p>
<p>Kit.</p>
</body>
</html>";

		/// <summary>
		/// The builder owns the fake project on disk. It lives as long as the fixture and is
		/// disposed in Dispose.
		/// </summary>
		readonly ProjectBuilder mProject = new ProjectBuilder();

		public TopicProject()
		{
			// Each Row call names a table and then column/value pairs. The links rows tell the
			// converter where the jumps, the popup and the "#_Toc100" anchor lead. The map row
			// gives topic 2 the alias that later appears in Alias.flali.
			mProject
				.Row("files", "id", 1, "name", "Intro.xml", "type", 10, "singletopic", true, "topic", 1)
				.Row("files", "id", 2, "name", "Setup.xml", "type", 10, "singletopic", true, "topic", 2)
				.Row("files", "id", 3, "name", "Chapters.xml", "type", 10, "singletopic", false, "topic", 3)
				.Row("files", "id", 4, "name", "Snippets.xml", "type", 10, "singletopic", false, "variable", true)
				.Row("files", "id", 5, "name", "Glossary.xml", "type", 10, "singletopic", true, "topic", 6)
				.Row("files", "id", 6, "name", "Lists.xml", "type", 10, "singletopic", false, "topic", 7)
				.Row("topics", "id", 1, "title", "Introduction", "file", 1, "url", "Intro.htm")
				.Row("topics", "id", 2, "title", "Setup", "file", 2, "url", "Setup.htm")
				.Row("topics", "id", 3, "title", "Chapter One", "file", 3, "url", "Chapters.htm#one")
				.Row("topics", "id", 4, "title", "Section A", "file", 3, "url", "Chapters.htm#a")
				.Row("topics", "id", 6, "title", "Glossary", "file", 5, "url", "Glossary.htm")
				.Row("topics", "id", 7, "title", "Basics", "file", 6, "url", "Lists.htm#basics")
				.Row("variables", "id", 1, "name", "ProductName", "text", "Acme", "condition", "")
				.Row("groups", "id", 1, "name", "Basics").Row("assoc", "id", 1, "topic", 1, "group", 1)
				.Row("keywords", "id", 1, "name", "Getting started").Row("index", "id", 1, "topic", 1, "keyword", 1)
				.Row("targets", "id", 1, "name", "Web", "type", 1)
				.Row("attributes", "id", 1, "name", "Platform", "value", "Windows")
				.Row("extender", "id", 1, "table", "files", "name", "glossary", "number", 5)
				.Row("map", "topic", 2, "value", 100, "auto", 0, "custom", 0)
				.Row("links", "id", 1, "topic", 1, "text", "Setting up|topic=Setup", "goto", 2)
				.Row("links", "id", 2, "topic", 1, "text", "Details|topic=Setup", "goto", 2, "anchor", "details")
				.Row("links", "id", 3, "topic", 1, "text", "Jump", "goto", 2, "autolink", "_d2h__Toc100_1")
				.File("Intro.xml", Intro).File("Setup.xml", Setup).File("Chapters.xml", Chapters).File("Lists.xml", Lists)
				.File("Snippets.xml", Snippets).File("Glossary.xml", Glossary)
				.File("images/logo.png", "PNG").File("media/clip.mp4", "MP4");
			// Import runs only after every row and file has been added. Folder is set only here,
			// so it is the same for all tests.
			Folder = mProject.Import();
		}

		public string Folder { get; }

		/// <summary>The file's text, after checking that it is well-formed XML.</summary>
		public string Read(string path)
		{
			// The path is relative to the output folder and uses forward slashes, for example
			// "Content/Intro.htm".
			string text = File.ReadAllText(Path.Combine(Folder, path));
			// LoadXml throws if the text is not well-formed, which fails the test early. The
			// parsed document itself is thrown away.
			new XmlDocument().LoadXml(text);
			// Line endings are reduced to "\n" so that assertions with "\n" match on any platform.
			return text.Replace("\r\n", "\n");
		}

		public void Dispose()
		{
			mProject.Dispose();
		}
	}

	public class TopicConversionTests : IClassFixture<TopicProject>
	{
		readonly TopicProject mProject;

		public TopicConversionTests(TopicProject project)
		{
			mProject = project;
		}

		[Fact]
		public void SingleTopicIsConvertedIntoContent()
		{
			string topic = mProject.Read("Content/Intro.htm");

			// The target from c1htopicproperties becomes a condition on the html element, which is
			// also where the namespace prefix is declared.
			Assert.Contains("<html MadCap:conditions=\"Targets.Web\" xmlns:MadCap=\"" + XmlDocumentWrapper.MadCapNamespace + "\">", topic);
			// The topic's index keyword and its group, taken from the index/keywords and
			// assoc/groups rows, are put first in body.
			Assert.Contains("<body><MadCap:keyword term=\"Getting started\" /><MadCap:concept term=\"Basics\" />", topic);
			// A comma in an index keyword becomes the sub-level colon ("Widgets,Blue" to
			// "Widgets:Blue"), and &nbsp; becomes the U+00A0 character.
			Assert.Contains("<p>Welcome to <MadCap:variable name=\"Variables.ProductName\" />.<MadCap:keyword term=\"Widgets:Blue\" />blue\u00A0widgets</p>", topic);
			Assert.Contains("<MadCap:snippetBlock src=\"Resources/Snippets/Legal Note.flsnp\" />", topic);
			// Both targets come from the links rows. The popup's row has an anchor, so its href
			// gets "#details" and it opens as a popup.
			Assert.Contains("<p>See <MadCap:xref href=\"Setup.htm\">Setting up</MadCap:xref> and <MadCap:xref href=\"Setup.htm#details\" target=\"_popup\">Details</MadCap:xref>.</p>", topic);
			// Each head element is paired with the text element right after it and both are merged
			// into one control: expand text becomes an expanding block, dropdown text a dropDown.
			Assert.Contains("<p>Click <MadCap:expanding><MadCap:expandingHead>more</MadCap:expandingHead><MadCap:expandingBody class=\"expandtext\">Hidden.</MadCap:expandingBody></MadCap:expanding> "
				+ "<MadCap:dropDown><MadCap:dropDownHead><MadCap:dropDownHotSpot>Drop</MadCap:dropDownHotSpot></MadCap:dropDownHead><MadCap:dropDownBody>Dropped.</MadCap:dropDownBody></MadCap:dropDown></p>", topic);
			// Everything from the collapsed section up to c1sectionend goes into a div that the
			// toggler names, and the end marker's text becomes the last paragraph. The comment
			// markers become an annotation whose creator, date and text come from the comment
			// block further down.
			Assert.Contains("<p><MadCap:toggler targets=\"Advanced\" class=\"sectioncollapsed\">Advanced</MadCap:toggler></p>\n\n"
				+ "<div MadCap:targetName=\"Advanced\" class=\"togglertext\"><p>Before <MadCap:annotation MadCap:createDate=\"2020-03-14T09:05:30.0000000\" MadCap:creator=\"Jane Doe\" "
				+ "MadCap:initials=\"JA\" MadCap:comment=\"Check this.\">Reviewed <b>bold</b> text</MadCap:annotation> after.</p><p>Last line.</p></div>", topic);
			// Both a target and an attribute turn into conditions, written as
			// "Targets.Web,Platform.Windows". A popup whose tag starts with "gloss_" becomes a
			// glossaryTerm, and a link tag becomes an empty named anchor before its text.
			Assert.Contains("<p><MadCap:conditionalText MadCap:conditions=\"Targets.Web,Platform.Windows\">Web only</MadCap:conditionalText> "
				+ "<MadCap:glossaryTerm>API</MadCap:glossaryTerm> <a name=\"here\"></a>Here end.</p>", topic);
			// The conditional block's wrapper is removed and its condition moves onto the child
			// paragraph. The expected paragraph has no class attribute.
			Assert.Contains("<p MadCap:conditions=\"Targets.Web\">Block.</p>", topic);
			// "+" between keywords becomes ";", and the link text moves into the style label. A
			// group element leaves a concept and keeps its text.
			Assert.Contains("<p><MadCap:keywordLink style=\"mc-label: 'Related'\" term=\"Setup;Install\" /> <MadCap:concept term=\"Basics\" />basics</p>", topic);
			// The comment block is removed, so only the blank lines stand between the paragraph
			// and the Note widget, which becomes a plain div around its content.
			Assert.Contains("basics</p>\n\n<div><p>Save often.</p></div>", topic);
			// The "#_Toc100" anchor is resolved through the autolink row to Setup.htm. Object
			// sizes move into style, the param and fallback text are dropped, and the
			// TopicContents widget becomes a miniTocProxy.
			Assert.Contains("<a href=\"Setup.htm#_Toc100\">Jump</a> <object src=\"Resources/Multimedia/clip.mp4\" style=\"width: 320;height: 240;\"></object> <object style=\"width: 640;height: 480;\"></object></p>\n<MadCap:miniTocProxy />", topic);
			Assert.DoesNotContain("<c1", topic);
			Assert.DoesNotContain("d2hml", topic);
		}

		[Fact]
		public void MultiTopicFileIsSplitIntoConvertedTopics()
		{
			// File names come from the topic titles, not from the source file name.
			string one = mProject.Read("Content/Chapter One.htm");
			string a = mProject.Read("Content/Section A.htm");

			Assert.Contains("<body>\n<h1>Chapter One</h1>\n<p>One with <MadCap:variable name=\"Variables.ProductName\" />.</p>\n</body>", one);
			// The second topic starts at its own heading with no leading newline, while the first
			// topic keeps the body's original newline.
			Assert.Contains("<body><h2>Section A</h2>\n<p>See <MadCap:xref href=\"Setup.htm\">Setting up</MadCap:xref>.</p>\n</body>", a);
			Assert.False(File.Exists(Path.Combine(mProject.Folder, "Content/Chapters.htm")));
			// A heading after the first item of a leading list joins that topic and names it.
			Assert.Contains("<li>Overview</li><li><h2>Basics</h2></li></ul>\n<p>Basics text.</p>", mProject.Read("Content/Basics.htm"));
		}

		[Fact]
		public void SnippetFileBecomesOneSnippetPerRow()
		{
			// Snippets are written under Content/Resources/Snippets, so the Tip snippet's image
			// path climbs one level to reach the Images folder.
			Assert.Contains("<body><p>Copyright <MadCap:variable name=\"Variables.ProductName\" /> 2020.</p></body>", mProject.Read("Content/Resources/Snippets/Legal Note.flsnp"));
			Assert.Contains("<body><p>Use <b>Save</b> &amp; <img src=\"../Images/logo.png\" /> often.</p></body>", mProject.Read("Content/Resources/Snippets/Tip.flsnp"));
		}

		[Fact]
		public void GlossaryFileGivesTermsAndAProxyPage()
		{
			XmlDocument glossary = new XmlDocument();
			glossary.LoadXml(mProject.Read("Project/Glossaries/Glossary.flglo"));
			// The file is expected to hold one entry element per term, whose first child is the
			// term and whose second child is the definition.
			XmlNodeList entries = glossary.DocumentElement.ChildNodes;

			// The definition keeps a leading space and loses the secondary-part span's " (x)".
			Assert.Equal(new[] { "API", " Application interface." }, new[] { entries[0].ChildNodes[0].InnerText, entries[0].ChildNodes[1].InnerText });
			Assert.Equal(new[] { "SDK", " Kit." }, new[] { entries[1].ChildNodes[0].InnerText, entries[1].ChildNodes[1].InnerText });
			Assert.Equal(2, entries.Count);
			// The glossary's own topic page keeps only its title as h1, followed by a proxy
			// element.
			Assert.Contains("<body><h1>Glossary</h1><MadCap:glossaryProxy /></body>", mProject.Read("Content/Glossary.htm"));
		}

		[Fact]
		public void LinkedResourcesAreCopied()
		{
			// Resources are sorted by kind into Images and Multimedia. Each copied file still
			// holds the short text the builder wrote.
			Assert.Equal("PNG", File.ReadAllText(Path.Combine(mProject.Folder, "Content/Resources/Images/logo.png")));
			Assert.Equal("MP4", File.ReadAllText(Path.Combine(mProject.Folder, "Content/Resources/Multimedia/clip.mp4")));
		}

		[Fact]
		public void LinksPointAtTheConvertedFiles()
		{
			string setup = mProject.Read("Content/Setup.htm");

			// "../Intro.htm" is rewritten to the converted topic's name. The br and img become
			// self-closed, and &quot; stays escaped inside the attribute.
			Assert.Contains("<p>Back to <a href=\"Intro.htm\">the introduction</a>.<br /><img src=\"Resources/Images/logo.png\" alt=\"&quot;logo&quot;\" /></p>", setup);
			// &copy; ends up as the literal character, while &amp; stays escaped.
			Assert.Contains("<p>© <MadCap:variable name=\"Variables.ProductName\" /> &amp; friends.</p>", setup);
			Assert.Contains("<img src=\"Resources/Images/logo.png\" />", mProject.Read("Content/Intro.htm"));
			// The map row for topic 2 becomes an alias entry named after the topic's title.
			Assert.Contains("<Map Name=\"Setup\" Link=\"/Content/Setup.htm\" />", mProject.Read("Project/Advanced/Alias.flali"));
		}
	}
}
