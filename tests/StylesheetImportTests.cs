/*
 * Checks how an import carries stylesheets into Content/Resources. In the first test the database
 * lists two css files: one with legacy classes and one that does not parse. A sheet and an image
 * they reference sit beside them. The second test reaches a sheet only through a topic's link
 * element and follows its @import and url() references. The third sets CSSFolders, so the .css
 * files of each listed folder are merged into one sheet named after the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TELTATRO.CoreKit;
using Xunit;

namespace D2HImport.Tests
{
	/// <summary>The stylesheet steps of an import, run through D2HImporter.ImportAsync.</summary>
	public class StylesheetImportTests
	{
		const string Legacy = "@import url(\"extra.css\");\r\n/* legacy classes */\r\nbody { font-family: Arial; background: url(paper.png); }\r\n"
			+ ".C1HExpandText { color: #0000FF; font-style: italic; }\r\n.C1HPopupText { background-color: #FFFFE0; }\r\n"
			+ "c1sectionexpanded { font-weight: bold; }\r\nC1SectionCollapsed{font-weight:bold;color:gray}\r\n"
			+ "@media print { .C1SectionEnd { display: none; } }\r\n.C1SectionEnd { margin-bottom: 6pt !important; }\r\n";

		static string Read(string folder, string path)
		{
			return File.ReadAllText(Path.Combine(folder, path));
		}

		[Fact]
		public void ProjectSheetsAreConvertedIntoTheStylesheetsFolder()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				project.Row("files", "id", 1, "name", "D2H.css", "type", 3, "singletopic", true)
					.Row("files", "id", 2, "name", "Broken.css", "type", 3, "singletopic", true)
					.File("D2H.css", Legacy)
					.File("extra.css", "p.Note { border: 1px solid #999; }\r\n")
					.File("Broken.css", "p.Note { color: red;\r\n");
				byte[] image = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 0x0D, 0x49, 0x48, 0x44, 0x52 };
				File.WriteAllBytes(Path.Combine(project.Source, "paper.png"), image);
				string folder = project.Import();

				// The legacy text stays as written and the MadCap equivalents are appended after
				// it. Selectors match regardless of case and declarations are re-spaced.
				// !important is kept, and the rule inside @media print gets no copy.
				Assert.Equal(Legacy.TrimEnd() + "\r\n"
					+ "MadCap|expandingBody.expandtext { color: #0000FF; font-style: italic; }\r\n"
					+ "MadCap|popupBody.popuptext { background-color: #FFFFE0; }\r\n"
					+ "MadCap|toggler.sectionexpanded { font-weight: bold; }\r\n"
					+ "MadCap|toggler.sectioncollapsed { font-weight: bold; color: gray; }\r\n"
					+ "div.togglertext { margin-bottom: 6pt !important; }\r\n",
					Read(folder, "Content/Resources/Stylesheets/D2H.css"));
				// A sheet reached through @import is copied unchanged.
				Assert.Equal("p.Note { border: 1px solid #999; }\r\n", Read(folder, "Content/Resources/Stylesheets/extra.css"));
				// A sheet with an unclosed brace is copied as written, with nothing appended.
				Assert.Equal("p.Note { color: red;\r\n", Read(folder, "Content/Resources/Stylesheets/Broken.css"));
				// The file referenced by url(paper.png) is copied byte for byte.
				Assert.Equal(image, File.ReadAllBytes(Path.Combine(folder, "Content/Resources/Stylesheets/paper.png")));
			}
		}

		[Fact]
		public void SheetLinkedFromATopicIsCopiedWithItsLinksMoved()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				project.Row("files", "id", 1, "name", "Intro.xml", "type", 10, "singletopic", true, "topic", 1)
					.Row("topics", "id", 1, "title", "Introduction", "file", 1, "url", "Intro.htm")
					.File("Intro.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<html xmlns=\"http://www.w3.org/1999/xhtml\">\n"
						+ "<head><title>Introduction</title><link href=\"styles/theme.css\" rel=\"stylesheet\" type=\"text/css\" /></head>\n"
						+ "<body><h1>Introduction</h1></body>\n</html>")
					.File("styles/theme.css", "@import \"fonts/fonts.css\";\n/* url(old.png) */\n"
						+ "body { background: url( 'img/paper.jpg' ) repeat; }\nh1 { background: url(http://example.com/a.png), url(data:image/png;base64,AA==); }\n"
						+ "p { cursor: url(\"../cursors/hand.cur\"); }\n")
					.File("styles/fonts/fonts.css", "@font-face { font-family: Body; src: url(body.woff); }\n")
					.File("styles/img/paper.jpg", "JPG").File("styles/fonts/body.woff", "WOFF").File("cursors/hand.cur", "CUR");
				string resources = Path.Combine(project.Import(), "Content", "Resources");

				// References follow the new layout. The imported sheet now sits beside theme.css,
				// images move to Images and other files to Resources. Quotes and spacing inside
				// url() are kept, and the url in the comment and the absolute and data URLs are
				// untouched. LF endings come out as CRLF.
				Assert.Equal("@import \"../StyleSheets/fonts.css\";\r\n/* url(old.png) */\r\n"
					+ "body { background: url( '../Images/paper.jpg' ) repeat; }\r\nh1 { background: url(http://example.com/a.png), url(data:image/png;base64,AA==); }\r\n"
					+ "p { cursor: url(\"../hand.cur\"); }\r\n", Read(resources, "StyleSheets/theme.css"));
				// fonts.css now lives in StyleSheets while body.woff moved to Resources, so its
				// url gains ../.
				Assert.Equal("@font-face { font-family: Body; src: url(../body.woff); }\r\n", Read(resources, "StyleSheets/fonts.css"));
				Assert.Equal("JPG", Read(resources, "Images/paper.jpg"));
				Assert.Equal("WOFF", Read(resources, "body.woff"));
			}
		}

		[Fact]
		public async Task CssFoldersAreMergedIntoOneSheetEach()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			{
				project.Row("files", "id", 1, "name", "Report.css", "type", 3, "singletopic", true)
					.File("Report.css", "p { margin: 0; }\r\n")
					.File("Word/Report/a.css", "H1 { COLOR: Navy; Font-Family: \"Arial Black\"; }\r\nH1 { Color: Red; }\r\n"
						+ "h2, p.BodyText { margin: 0PT; }\r\n")
					.File("Word/Report/b.css", "/* b */ p.BodyText { Margin: 2pt !important; }\r\n")
					.File("Word/Report/notes.txt", "H1 { color: green; }")
					.File("Word/Letter/c.css", "@media print { p { color: black; } }\r\nP.Address { TEXT-ALIGN: Right; }\r\n");
				var importer = project.Importer();
				// A single semicolon-separated string becomes a list of two folder URLs.
				importer.CSSFolders = new UrlList(new StringList(Path.Combine(project.Source, "Word", "Report") + ";"
					+ Path.Combine(project.Source, "Word", "Letter"), ';'));
				await importer.ImportAsync();
				string stylesheets = Path.Combine(project.Output, "Imported", "Content", "Resources", "Stylesheets");

				// The project's own Report.css is left alone, and the merged Report folder takes
				// Report_1.css because that name is taken.
				Assert.Equal("p { margin: 0; }\r\n", Read(stylesheets, "Report.css"));
				string[] report = Read(stylesheets, "Report_1.css").Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
				// In the merged sheet, property names and values are lowercased while selectors
				// keep their case. The later H1 color wins, and the group h2, p.BodyText is split.
				// b.css's margin with !important replaces 0PT, comments are dropped and notes.txt
				// is ignored. Only the set of lines is checked, so they are sorted.
				Assert.Equal(new[] { "H1 { color: red; font-family: \"arial black\"; }", "h2 { margin: 0pt; }", "p.BodyText { margin: 2pt !important; }" },
					report.OrderBy(x => x, StringComparer.Ordinal));
				// Letter.css keeps only P.Address, and the @media block is dropped.
				Assert.Equal("P.Address { text-align: right; }\r\n", Read(stylesheets, "Letter.css"));
			}
		}
	}
}
