/*
 * Checks that DatabaseWrapper turns the rows of a project database into its Access objects. Each
 * test builds a throwaway SQLite database through ProjectBuilder, so the OleDb stub behind
 * DatabaseWrapper reads exactly what Row inserted. The first test fills every table and reads each
 * one back. The second checks how NULL columns come out and how links are filtered by resource.
 * The third checks that access fails on a file that is not a database or does not exist.
 */
using System;
using System.IO;
using System.Linq;
using TELTATRO.CatapultD2HImportKit;
using Xunit;

namespace D2HImport.Tests
{
	public class DatabaseWrapperTests
	{
		[Fact]
		public void ReadsEveryTableOfTheProjectDatabase()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				// A row only needs the columns a test reads, and unlisted columns stay NULL. The
				// extender rows cover a target setting and the MediaSourceFolder list, which has
				// an empty middle entry. The second files row is not single-topic and is flagged
				// variable, and it is expected to count as a snippet file.
				project
					.Row("extender", "id", 1, "table", "targets", "name", "Stylesheet", "value", "", "number", 3, "target", 0, "auto", true, "pkid", 7)
					.Row("extender", "id", 2, "table", "project", "name", "MediaSourceFolder", "value", "Media;;Images", "number", 0)
					.Row("files", "id", 3, "name", "Intro.xml", "type", 10, "singletopic", true, "title", "Introduction", "topic", 11, "variable", false, "order", 2)
					.Row("files", "id", 4, "name", "Snippets.xml", "type", 10, "singletopic", false, "variable", true)
					.Row("variables", "id", 1, "name", "Product", "text", "Acme", "condition", "")
					.Row("variables", "id", 2, "name", "Built", "text", "", "condition", "target=Web+Print", "properties", "event:2,mask:dd/MM/yyyy")
					.Row("groups", "id", 1, "name", "Basics").Row("groups", "id", 2, "name", "Advanced")
					.Row("properties", "id", 1, "name", "Author", "value", "Jane").Row("properties", "id", 2, "name", "Version", "value", "2")
					.Row("assoc", "id", 1, "topic", 11, "group", 2).Row("assoc", "id", 2, "topic", 12, "group", 1)
					.Row("targets", "id", 1, "name", "Web", "type", 1, "dir", "web", "dirty", true).Row("targets", "id", 2, "name", "Print", "type", 3)
					.Row("attributes", "id", 1, "name", "Platform", "value", "Windows", "style", 1, "script", 2, "number", 3)
					.Row("attributes", "id", 2, "name", "Platform", "value", "Mac")
					.Row("map", "topic", 11, "value", 1000, "auto", 1, "custom", 0).Row("map", "topic", 12, "value", 1001)
					.Row("toc", "id", 1, "topic", 11, "parent", 0, "previous", 0, "alias", "a", "book", true, "target", 2)
					.Row("toc", "id", 2, "topic", 12, "parent", 1, "previous", 0)
					.Row("topics", "id", 11, "title", "Introduction", "file", 3, "asciiname", "Intro", "url", "Intro.htm")
					.Row("topics", "id", 12, "title", "Setup", "file", 3, "url", "Setup.htm")
					.Row("links", "id", 1, "topic", 11, "text", "Setting up|topic=Setup", "goto", 12, "autolink", "_d2h__Toc1_3", "tag", "t", "anchor", "x", "document", 4, "originaltag", "Setup", "window", 1, "status", 2, "style", 3)
					.Row("links", "id", 2, "topic", 12, "text", "Home|topic=Intro", "goto", 11, "originaltag", "Intro")
					.Row("index", "id", 1, "topic", 11, "keyword", 5, "type", 1).Row("index", "id", 2, "topic", 12, "keyword", 6)
					.Row("keywords", "id", 5, "name", "Widgets", "parent", 0, "style", 1, "script", 2, "auto", 3, "autorelation", 4)
					.Row("keywords", "id", 6, "name", "Blue", "parent", 5);

				DatabaseWrapper db = new DatabaseWrapper(project.DatabasePath);

				Assert.True(db.TestDatabaseAcess());
				AccessExtender extender = db.GetExtenders()[0];
				// The auto and number columns come back typed, as true and 3, and number is
				// exposed as AccessFileNumber.
				Assert.Equal(new object[] { 1, "targets", "Stylesheet", "", 3, 0, true, 7 },
					new object[] { extender.ID, extender.Table, extender.Name, extender.Value, extender.AccessFileNumber, extender.Target, extender.Auto, extender.PkID });
				// The stored value Media;;Images splits on semicolons with the empty entry kept,
				// which gives three folders.
				Assert.Equal(new[] { "Media", "", "Images" }, db.GetMediaSourceFolders());
				// With no DocumentSourceFolder row, the wrapper falls back to a single Documents
				// folder.
				Assert.Equal(new[] { "Documents" }, db.GetDocumentSourceFolders());

				AccessFile file = db.GetProjectFiles()[0];
				// Order and topic are read from the files row, and IsXmlFile holds for this type
				// 10 Intro.xml row.
				Assert.Equal(new object[] { 3, "Intro.xml", 10, true, "Introduction", 11, 2, true }, new object[] { file.ID, file.Name, file.Type, file.SingleTopic, file.Title, file.TopicID, file.Order, file.IsXmlFile() });
				Assert.True(db.GetProjectFiles()[1].IsSnippetFile());

				AccessVariable built = db.GetVariables()[1];
				// The properties text event:2,mask:dd/MM/yyyy yields the DateTime type with the
				// mask as its format, and the condition string passes through as stored.
				Assert.Equal(new[] { "Built", "target=Web+Print", "DateTime", "dd/MM/yyyy" }, new[] { built.Name, built.Condition, built.DateTimeType, built.DateTimeFormat });
				Assert.Equal(new[] { "Basics", "Advanced" }, db.GetGroups().Select(x => x.Name));
				Assert.Equal(new[] { "Author=Jane", "Version=2" }, db.GetProperties().Select(x => x.Name + "=" + x.Value));
				Assert.Equal(new[] { "11:2", "12:1" }, db.GetAssociations().Select(x => x.TopicID + ":" + x.GroupID));
				Assert.Equal(new[] { "1 Web 1", "2 Print 3" }, db.GetTargetTypes().Select(x => x.ID + " " + x.Name + " " + x.Type));
				Assert.Equal(new[] { "Platform=Windows", "Platform=Mac" }, db.GetAttributes().Select(x => x.Name + "=" + x.Value));
				// The second map row has no auto value and reads as 0.
				Assert.Equal(new[] { "11:1000:1", "12:1001:0" }, db.GetContextIDs().Select(x => x.Topic + ":" + x.ContextID + ":" + x.Auto));
				// Row 2 has no target or book value and reads as 0 and False, while row 1 keeps
				// target 2 and book true.
				Assert.Equal(new[] { "1:11:0:0:2:True", "2:12:1:0:0:False" }, db.GetTOCItems().Select(x => x.ID + ":" + x.TopicID + ":" + x.Parent + ":" + x.Previous + ":" + x.TargetID + ":" + x.Book));
				Assert.Equal(new[] { "Introduction:3:Intro.htm", "Setup:3:Setup.htm" }, db.GetTopics().Select(x => x.Title + ":" + x.TopicFileID + ":" + x.Url));
				AccessLink link = db.GetLinks()[0];
				// Each link column lands in its own property: goto in Goto, autolink in Autolink,
				// originaltag in OriginalTag and tag in Tag.
				Assert.Equal(new object[] { 11, "Setting up|topic=Setup", 12, "_d2h__Toc1_3", "x", 4, "Setup", 1, 2, 3, "t" },
					new object[] { link.TopicID, link.Text, link.Goto, link.Autolink, link.Anchor, link.Document, link.OriginalTag, link.Window, link.Status, link.Style, link.Tag });
				Assert.Equal(new[] { "11:5", "12:6" }, db.GetIndices().Select(x => x.TopicID + ":" + x.KeywordID));
				Assert.Equal(new[] { "Widgets:0", "Blue:5" }, db.GetKeywords().Select(x => x.Name + ":" + x.Parent));
			}
		}

		[Fact]
		public void NullColumnsKeepTheirDefaultsAndLinksFilterByResource()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				project
					.Row("targets", "id", 1, "name", null, "type", null, "dirty", null)
					.Row("extender", "id", 1, "name", "DocumentSourceFolder", "value", null)
					.Row("links", "id", 1, "text", "A|topic=A", "originaltag", "A")
					.Row("links", "id", 2, "text", "B|topic=B", "originaltag", "B")
					.Row("links", "id", 3, "text", null, "originaltag", "A");
				DatabaseWrapper db = new DatabaseWrapper(project.DatabasePath);

				AccessTargetType target = db.GetTargetTypes().Single();
				// A NULL name stays null, while a NULL type becomes 0.
				Assert.Equal(new object[] { 1, null, 0 }, new object[] { target.ID, target.Name, target.Type });
				// A DocumentSourceFolder row whose value is NULL gives one empty folder, not the
				// Documents default used when the row is absent.
				Assert.Equal(new[] { "" }, db.GetDocumentSourceFolders());
				// Link 3 has no text yet still matches A, so a matching original tag is enough to
				// select a link; link 2, tagged B, is left out.
				Assert.Equal(new[] { 1, 3 }, db.GetLinksToResource("A").Select(x => x.ID));
				Assert.Null(db.GetLinksToResource("A")[1].Text);
				// A null resource applies no filter and returns every link.
				Assert.Equal(new[] { 1, 2, 3 }, db.GetLinksToResource(null).Select(x => x.ID));
				Assert.Empty(db.GetLinksToResource("C"));
			}
		}

		[Fact]
		public void TestDatabaseAcessFailsOnAFileThatIsNoDatabase()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				string text = Path.Combine(project.Source, "notes.d2h");
				File.WriteAllText(text, "These are notes, not a project database.");

				// The exception type is left open; any failure to read the file as a database
				// passes.
				Assert.ThrowsAny<Exception>(() => new DatabaseWrapper(text).TestDatabaseAcess());
				Assert.ThrowsAny<Exception>(() => new DatabaseWrapper(Path.Combine(project.Source, "missing.d2h")).TestDatabaseAcess());
				// The stub checks File.Exists before opening and tells SQLite FailIfMissing, so
				// the failed attempt leaves no empty database behind.
				Assert.False(File.Exists(Path.Combine(project.Source, "missing.d2h")));
			}
		}
	}
}
