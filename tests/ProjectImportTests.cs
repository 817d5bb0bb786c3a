/*
 * Runs a full import of a sample project and checks the project files it writes. SampleProject
 * fills the database with four single-topic files, three targets, condition attributes, variables,
 * context ids and a TOC given out of order, and writes each topic from the Topic template. The
 * tests load the output with XmlDocument and read it back through Values. A second test checks
 * that a missing target folder surfaces as D2HImporterException.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using TELTATRO.CatapultD2HImportKit;
using Xunit;

namespace D2HImport.Tests
{
	public class ProjectImportTests
	{
		/// <summary>
		/// {0} takes the topic name, used as title, heading and paragraph text. The format has no
		/// other braces, so string.Format needs no escaping.
		/// </summary>
		const string Topic = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\n<head><title>{0}</title></head>\n<body>\n<h1>{0}</h1>\n<p>Text of {0}.</p>\n</body>\n</html>\n";

		/// <summary>Targets, conditions, variables, aliases and a nested TOC.</summary>
		static ProjectBuilder SampleProject()
		{
			ProjectBuilder project = new ProjectBuilder();
			string[] names = { "Intro", "Setup", "Install", "Configure" };
			for (int i = 0; i < names.Length; i++)
			{
				// File i+1 points at topic i+11 and back. For example, Setup is file 2 and topic
				// 12, with its content in Setup.xml and URL Setup.htm.
				project.Row("files", "id", i + 1, "name", names[i] + ".xml", "type", 10, "singletopic", true, "topic", i + 11);
				project.Row("topics", "id", i + 11, "title", names[i], "file", i + 1, "url", names[i] + ".htm");
				project.File(names[i] + ".xml", string.Format(Topic, names[i]));
			}
			return project
				.Row("targets", "id", 1, "name", "Web", "type", 1)
				.Row("targets", "id", 2, "name", "Print", "type", 3)
				.Row("targets", "id", 3, "name", "Internal Only!", "type", 99)
				.Row("attributes", "id", 1, "name", "Platform", "value", "Windows")
				.Row("attributes", "id", 2, "name", "Audience", "value", "Expert")
				.Row("attributes", "id", 3, "name", "Platform", "value", "Mac")
				.Row("variables", "id", 1, "name", "Product", "text", "Acme", "condition", null)
				.Row("variables", "id", 2, "name", "Built", "text", "", "condition", "", "properties", "event:2,mask:dd/MM/yyyy")
				.Row("variables", "id", 3, "name", "Edition", "text", "Online", "condition", "target=Web")
				.Row("variables", "id", 4, "name", "Medium", "text", "Paper", "condition", "x=1;target=Print+Web")
				.Row("map", "topic", 11, "value", 1000)
				.Row("map", "topic", 12, "value", 1001)
				.Row("map", "topic", 11, "value", 1002)
				// TOC rows out of order: Setup follows Intro; Install and Configure are Setup's children.
				.Row("toc", "id", 4, "topic", 14, "parent", 2, "previous", 3)
				.Row("toc", "id", 2, "topic", 12, "parent", 0, "previous", 1)
				.Row("toc", "id", 3, "topic", 13, "parent", 2, "previous", 0)
				.Row("toc", "id", 1, "topic", 11, "parent", 0, "previous", 0)
				// Rows whose predecessor is missing or lies elsewhere go to the end of their level.
				.Row("toc", "id", 5, "topic", 13, "parent", 0, "previous", 9)
				.Row("toc", "id", 6, "topic", 14, "parent", 1, "previous", 0)
				.Row("toc", "id", 7, "topic", 13, "parent", 1, "previous", 3);
		}

		static XmlDocument Load(string path)
		{
			XmlDocument document = new XmlDocument();
			document.Load(path);
			return document;
		}

		static string[] Values(XmlDocument document, string xpath)
		{
			// Attribute nodes answer with Value, while element nodes have a null Value, so their
			// InnerText is taken instead.
			return document.SelectNodes(xpath).Cast<XmlNode>().Select(x => x.Value ?? x.InnerText).ToArray();
		}

		[Fact]
		public void ImportWritesTheProjectFiles()
		{
			using (ProjectBuilder project = SampleProject())
			{
				// The name Guide names both the output folder and Guide.flprj.
				string folder = project.Import("Guide");
				string data = Path.Combine(folder, "Project");

				Assert.Equal("en-us", Load(Path.Combine(folder, "Guide.flprj")).DocumentElement.GetAttribute("xml:lang"));
				Assert.True(File.Exists(Path.Combine(data, "Skins", "Default.flskn")));
				Assert.True(File.Exists(Path.Combine(data, "Skins", "HTML5 - Top Navigation.flskn")));

				XmlDocument variables = Load(Path.Combine(data, "VariableSets", "Variables.flvar"));
				// Variables keep database order, and Built, with empty text, is typed from its
				// event and mask properties.
				Assert.Equal(new[] { "Product", "Built", "Edition", "Medium" }, Values(variables, "//Variable/@Name"));
				Assert.Equal(new[] { "DateTime", "dd/MM/yyyy" }, Values(variables, "//Variable[@Name='Built']/@Type | //Variable[@Name='Built']/@Format"));

				// The targets of types 1 and 3 become the Web and Print tags; the type 99 row does
				// not appear among them.
				Assert.Equal(new[] { "Web", "Print" }, Values(Load(Path.Combine(data, "ConditionTagSets", "Targets.flcts")), "//ConditionTag/@Name"));
				// The type 99 row, Internal Only!, becomes a plain condition tag, with the
				// exclamation mark dropped.
				Assert.Equal(new[] { "Internal Only" }, Values(Load(Path.Combine(data, "ConditionTagSets", "Conditions.flcts")), "//ConditionTag/@Name"));
				// Attribute rows are grouped by name into one tag set each, so Windows and Mac
				// share Platform.flcts. Their order is not checked.
				Assert.Equal(new[] { "Mac", "Windows" }, Values(Load(Path.Combine(data, "ConditionTagSets", "Platform.flcts")), "//ConditionTag/@Name").OrderBy(x => x));
				Assert.True(File.Exists(Path.Combine(data, "ConditionTagSets", "Audience.flcts")));

				XmlElement web = Load(Path.Combine(data, "Targets", "Web.fltar")).DocumentElement;
				Assert.Equal(new[] { "WebHelp2", "include[\"Targets.Web\"]", "/Project/TOCs/Web.fltoc", "/Project/Skins/HTML5 - Top Navigation.flskn" },
					new[] { web.GetAttribute("Type"), web.GetAttribute("ConditionTagExpression"), web.GetAttribute("MasterToc"), web.GetAttribute("Skin") });
				// Edition (target=Web) and Medium (x=1;target=Print+Web) both name Web, so the Web
				// target overrides them. Their names carry the Variables/ set prefix. Product and
				// Built name no target and are not listed.
				Assert.Equal(new[] { "Variables/Edition=Online", "Variables/Medium=Paper" }, web.SelectNodes("Variables/Variable").Cast<XmlElement>().Select(x => x.GetAttribute("Name") + "=" + x.InnerText));
				XmlElement print = Load(Path.Combine(data, "Targets", "Print.fltar")).DocumentElement;
				// Print is a PDF target and gets no skin.
				Assert.Equal(new[] { "PDF", "" }, new[] { print.GetAttribute("Type"), print.GetAttribute("Skin") });
				Assert.False(File.Exists(Path.Combine(data, "Targets", "Internal Only.fltar")));

				XmlDocument alias = Load(Path.Combine(data, "Advanced", "Alias.flali"));
				// Topic 11 has two context ids, so its second alias takes the suffix _1, and each
				// Link points into /Content at the topic's URL.
				Assert.Equal(new[] { "Intro=/Content/Intro.htm", "Setup=/Content/Setup.htm", "Intro_1=/Content/Intro.htm" },
					alias.SelectNodes("//Map").Cast<XmlElement>().Select(x => x.GetAttribute("Name") + "=" + x.GetAttribute("Link")));
				// One #define per CRLF-ended line pairs each alias with its id, in map row order.
				Assert.Equal("#define Intro 1000\r\n#define Setup 1001\r\n#define Intro_1 1002\r\n", File.ReadAllText(Path.Combine(data, "Advanced", "HeaderFile.h")));

				XmlDocument toc = Load(Path.Combine(data, "TOCs", "Web.fltoc"));
				// Top-level order follows previous: row 1 (previous 0) comes first and row 2
				// (previous 1) follows it. Row 5 names the missing previous 9 and goes last, so
				// Install appears at the top as well.
				Assert.Equal(new[] { "Intro", "Setup", "Install" }, Values(toc, "/*/TocEntry/@Title"));
				// Under Intro, row 6 (previous 0) leads. Row 7's previous 3 lies under Setup, so
				// its Install goes to the end.
				Assert.Equal(new[] { "Configure", "Install" }, Values(toc, "/*/TocEntry[@Title='Intro']/TocEntry/@Title"));
				// Under Setup, row 3 (previous 0) comes before row 4, whose previous is 3.
				Assert.Equal(new[] { "/Content/Install.htm", "/Content/Configure.htm" }, Values(toc, "/*/TocEntry[@Title='Setup']/TocEntry/@Link"));
				Assert.True(File.Exists(Path.Combine(data, "TOCs", "Print.fltoc")));
				// Topic files land in Content under their URL names, so Configure.xml becomes
				// Configure.htm.
				Assert.True(File.Exists(Path.Combine(folder, "Content", "Configure.htm")));
			}
		}

		[Fact]
		public void ImportWithoutTargetFolderThrowsTheImportersException()
		{
			using (ProjectBuilder project = SampleProject())
			{
				D2HImporter importer = project.Importer();
				importer.TargetFolder = null;

				// The exception comes out of ImportAsync unwrapped, because GetResult rethrows it
				// directly.
				Assert.Throws<D2HImporterException>(() => importer.ImportAsync().GetAwaiter().GetResult());
			}
		}
	}
}
