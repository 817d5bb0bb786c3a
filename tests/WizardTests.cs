/*
 * Drives the import wizard end to end through WizardDriver, acting as a user on each page. Each
 * test creates a fresh ProjectBuilder and WizardDriver, so settings, registry values and message
 * hooks never leak between tests. Dialog answers (Pick, Answer) and progress hooks (OnProgress)
 * must be set before Run, because the wizard opens its browse dialog and its progress dialog from
 * inside Run. The script passed to Run runs on the wizard's UI thread after the wizard is shown.
 * Assertions after Run inspect the recorded messages, the dialogs that were opened, the wizard's
 * Importer and the files on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TELTATRO.CatapultD2HImportKit;
using TELTATRO.CoreKit;
using Xunit;
using static D2HImport.Tests.WizardDriver;

namespace D2HImport.Tests
{
	/// <summary>The import wizard run from a host editor and driven as a user would, under Xvfb.</summary>
	public class WizardTests
	{
		[Fact]
		public void StartBrowsesForTheProjectAtOnceAndRemembersItsFolder()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				// The remembered folder should become the browse dialog's starting directory.
				Registry.Set("LastSourceFolder", project.Root);
				bool wizardShown = true;
				// The Answer records whether the wizard was already visible when the file dialog
				// opened. False proves that the browse dialog comes before the wizard is shown.
				driver.Answer = dialog =>
				{
					wizardShown = driver.Wizard.Visible;
					((OpenFileDialog)dialog).FileName = project.DatabasePath;
					return DialogResult.OK;
				};
				driver.Run(() =>
				{
					Assert.IsType<DocToHelpImportStartDialogPage>(driver.Current);
					Assert.Equal(project.DatabasePath, Get<TextBox>(driver.Current, "sync_attribute_Source").Text);
				});

				OpenFileDialog browser = (OpenFileDialog)driver.CommonDialogs.Single();
				Assert.False(wizardShown);
				Assert.Equal(project.Root, browser.InitialDirectory);
				Assert.EndsWith("|*.d2h", browser.Filter);
				// Once a file is chosen, the stored folder becomes the database's own folder with
				// a trailing slash, replacing the Root it started from.
				Assert.Equal(project.Source + "/", Registry.GetString("LastSourceFolder", null));
			}
		}
	
		[Fact]
		public void StartNextRefusesAMissingOrUnreadableProjectFile()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				// The file has the right extension but is not a database, so only reading it can
				// reject it.
				project.File("Notes.d2h", "not a database");
				// No Pick is set, so the default answer cancels the first browse and the source
				// box starts empty.
				driver.Run(() =>
				{
					TextBox source = Get<TextBox>(driver.Current, "sync_attribute_Source");
					// A blank path, a missing file and an unreadable file are each refused with
					// one message, and the wizard stays on the start page.
					foreach (string text in new[] { " ", Path.Combine(project.Source, "Missing.d2h"), Path.Combine(project.Source, "Notes.d2h") })
					{
						source.Text = text;
						driver.Press("mNext");
						Assert.IsType<DocToHelpImportStartDialogPage>(driver.Current);
					}
					source.Text = project.DatabasePath;
					driver.Press("mNext");
					Assert.IsType<DocToHelpImportProjectNameDialogPage>(driver.Current);
				});

				// Exactly one message per refused input. The joined text shows the actual messages
				// if the count is wrong.
				Assert.True(3 == driver.Messages.Count, string.Join("\n", driver.Messages));
				Assert.Contains("please enter a file", driver.Messages[0]);
				Assert.Contains("Missing.d2h\" does not exist", driver.Messages[1]);
				Assert.StartsWith("Unable to read Doc-To-Help database: ", driver.Messages[2]);
			}
		}

		[Fact]
		public void ProjectNamePageProposesAFreeNameAndRefusesBadInput()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				// An existing "NewProject" folder in Output forces the name page to pick a
				// different default once Output is the folder.
				Directory.CreateDirectory(Path.Combine(project.Output, "NewProject"));
				driver.Pick(project.DatabasePath);
				driver.Run(() =>
				{
					driver.Press("mNext");
					Assert.True(driver.Messages.Count == 0, string.Join("\n", driver.Messages));
					TextBox name = Get<TextBox>(driver.Current, "sync_attribute_Name");
					TextBox folder = Get<TextBox>(driver.Current, "sync_attribute_Folder");
					Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Projects"), folder.Text);
					Assert.Equal("NewProject", name.Text);

					// Back and Next show the page again: the name is made free in the new folder.
					folder.Text = project.Output;
					driver.Press("mBack");
					driver.Press("mNext");
					Assert.Equal("NewProject1", name.Text);

					// The inputs are a name with a colon, a relative folder, and a name whose
					// folder already exists. Each one is refused and the page stays.
					foreach (string[] input in new[] { new[] { "a:b", project.Output }, new[] { "Guide", "relative/folder" }, new[] { "NewProject", project.Output } })
					{
						name.Text = input[0];
						folder.Text = input[1];
						driver.Press("mNext");
						Assert.IsType<DocToHelpImportProjectNameDialogPage>(driver.Current);
					}
					// Surrounding spaces are trimmed, so "Guide" is what reaches the property bag.
					name.Text = " Guide ";
					driver.Press("mNext");
					Assert.IsType<DocToHelpImportCSSDialogPage>(driver.Current);
				});

				Assert.True(3 == driver.Messages.Count, string.Join("\n", driver.Messages));
				Assert.Contains("\"a:b\" is not a valid name", driver.Messages[0]);
				Assert.Contains("\"relative/folder\" is not a valid full folder path", driver.Messages[1]);
				Assert.StartsWith("The folder " + Path.Combine(project.Output, "NewProject") + "/ already exists.", driver.Messages[2]);
				Assert.Equal("Guide", driver.Wizard.PropertyBag.GetString("attribute_Name"));
				// The folder is remembered under a key made from the page's class and the
				// control's name.
				Assert.Equal(project.Output, Registry.GetString("DocToHelpImportProjectNameDialogPage.sync_attribute_Folder", null));
			}
		}
	
		/// <summary>Start page and name page filled in: the CSS page is shown.</summary>
		static void ToCssPage(WizardDriver driver, ProjectBuilder project)
		{
			driver.Press("mNext");
			Get<TextBox>(driver.Current, "sync_attribute_Name").Text = "Guide";
			Get<TextBox>(driver.Current, "sync_attribute_Folder").Text = project.Output;
			driver.Press("mNext");
		}

		[Fact]
		public void CssPageAddsAndRemovesFoldersAndHandsThemToTheImport()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				string[] folders = { Path.Combine(project.Root, "Word"), Path.Combine(project.Root, "Print") };
				driver.Pick(project.DatabasePath);
				DialogResult result = driver.Run(() =>
				{
					ToCssPage(driver, project);
					DataGridView grid = Get<DataGridView>(driver.Current, "mCSSFoldersList");
					// Cancelling the folder dialog must add no row.
					driver.Answer = dialog => DialogResult.Cancel;
					Get<Button>(driver.Current, "mPickFolder").PerformClick();
					foreach (string folder in folders)
					{
						driver.Pick(folder);
						Get<Button>(driver.Current, "mPickFolder").PerformClick();
					}
					Assert.Equal(2, grid.Rows.Count);
					grid.ClearSelection();
					grid.Rows[0].Selected = true;
					Get<Button>(driver.Current, "mRemove").PerformClick();
					Assert.Equal(1, grid.Rows.Count);
					driver.Press("mFinish");
				});

				// Only the second folder is left, and it is handed to the import with a trailing
				// slash.
				Assert.Equal(new[] { folders[1] + "/" }, driver.Wizard.Importer.CSSFolders.Select(x => x.ToString()));
				Assert.Equal(DialogResult.OK, result);
			}
		}
	
		[Fact]
		public void OptionsPageHandsTheLinkChoiceToTheImport()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				driver.Pick(project.DatabasePath);
				driver.Run(() =>
				{
					ToCssPage(driver, project);
					driver.Press("mNext");
					// Xrefs are the default choice.
					Assert.True(Get<RadioButton>(driver.Current, "sync_attribute_LinksAsXrefs").Checked);
					// Click raises OnClick through reflection, the same way as a user click.
					Click(Get<RadioButton>(driver.Current, "sync_attribute_LinksAsHyperlinks"));
					driver.Press("mNext");
					driver.Press("mFinish");
				});

				Assert.False(driver.Wizard.Importer.Options.LinksAsXrefs);
			}
		}

		[Fact]
		public void LanguagePageListsLanguagesAndHandsTheChosenCodeToTheImport()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				driver.Pick(project.DatabasePath);
				driver.Run(() =>
				{
					ToCssPage(driver, project);
					driver.Press("mNext");
					driver.Press("mNext");
					DataGridView grid = Get<DataGridView>(driver.Current, "sync_attribute_Language");
					// Each row's language code is kept in the first cell's Tag, not in its
					// displayed text.
					Func<string[]> shown = () => grid.Rows.Cast<DataGridViewRow>().Select(x => (string)x.Cells[0].Tag).ToArray();
					Func<string[]> bold = () => grid.Rows.Cast<DataGridViewRow>().Where(x => x.Cells[0].InheritedStyle.Font.Bold).Select(x => (string)x.Cells[0].Tag).ToArray();
					Assert.Equal("en-us", (string)grid.SelectedRows.Cast<DataGridViewRow>().Single().Cells[0].Tag);
					Assert.True(shown().Length > 20);
					// Exactly four languages are shown in bold, and en-us is selected at the
					// start.
					Assert.Equal(new[] { "de-de", "en-us", "fr-fr", "none" }, bold().OrderBy(x => x));

					grid.CurrentCell = grid.Rows[Array.IndexOf(shown(), "de-de")].Cells[0];
					// Hiding the other languages leaves only the bold four and keeps the current
					// selection on de-de.
					Click(Get<CheckBox>(driver.Current, "mHide"));
					Assert.Equal(new[] { "de-de", "en-us", "fr-fr", "none" }, shown().OrderBy(x => x));
					Assert.Equal("de-de", (string)grid.SelectedRows.Cast<DataGridViewRow>().Single().Cells[0].Tag);
					driver.Press("mNext");
					driver.Press("mFinish");
				});

				Assert.Equal("de-de", driver.Wizard.Importer.Language);
				// The chosen code is also written into the new project file.
				Assert.Contains("xml:lang=\"de-de\"", File.ReadAllText(Path.Combine(project.Output, "Guide", "Guide.flprj")));
			}
		}
	
		[Fact]
		public void FinishRunsTheImportWithProgressAndOpensTheNewProject()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				List<string> bars = new List<string>();
				string log = null;
				driver.Pick(project.DatabasePath);
				// The hook fires when the progress dialog opens, which is before the first step
				// has ended.
				driver.OnProgress(progress =>
				{
					ProgressBar bar1 = Get<ProgressBar>(progress, "mProgress"), bar2 = Get<ProgressBar>(progress, "mProgress2");
					// Each change of the log records both bars as "value/maximum" strings.
					Output(progress).TextChanged += (sender, e) => bars.Add(bar1.Value + "/" + bar1.Maximum + " " + bar2.Value + "/" + bar2.Maximum);
					// The log is captured when the message box at the end of the import appears,
					// while the progress dialog still holds it.
					driver.OnMessage = text => log = Output(progress).Text;
				});
				DialogResult result = driver.Run(() =>
				{
					ToCssPage(driver, project);
					driver.Press("mFinish");
				});

				Assert.Equal(DialogResult.OK, result);
				// On success the editor is asked to open exactly the new project file.
				Assert.Equal(new[] { Path.Combine(project.Output, "Guide", "Guide.flprj") }, driver.Editor.Opened);
				Assert.StartsWith("The project was successfully converted", driver.Messages.Single());
				Assert.Contains("Creating new project...", log);
				Assert.Contains("Importing available Word template CSS files...", log);
				Assert.Contains("1/8 3/3", bars);
				Assert.Equal("7/8 0/0", bars.Last());
			}
		}
	
		[Fact]
		public void CancelClosesTheWizardAndACancelledImportCleansUp()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				// Cancelling on the first page closes the wizard before any importer is created.
				Assert.Equal(DialogResult.Cancel, driver.Run(() => driver.Press("mCancel")));
				Assert.Null(driver.Wizard.Importer);

				// The added file has two topics, so the import reaches its document conversion
				// step.
				project.Row("files", "id", 1, "name", "Chapter.xml", "type", 10, "singletopic", false)
					.File("Chapter.xml", "<html><body><h1>One</h1><p>A&nbsp;b</p><h1>Two</h1></body></html>");
				string temp = Path.Combine(project.Source, "Flare_Temp"), log = null;
				bool tempWritten = false;
				driver.Pick(project.DatabasePath);
				driver.OnProgress(progress => Output(progress).TextChanged += (sender, e) =>
				{
					Button cancel = Get<Button>(progress, "mCancel");
					// Cancel is pressed when the log shows the conversion step has started.
					if (Output(progress).Text.TrimEnd().EndsWith("Converting and importing documents..."))
						cancel.PerformClick();
					if (Output(progress).Text.Contains("Aborted."))
					{
						log = Output(progress).Text;
						// The temp folder beside the database is checked while the abort is being
						// reported, which shows it existed during the import.
						tempWritten = Directory.Exists(temp);
						// Deferred so this handler returns before the dialog closes.
						progress.BeginInvoke(new Action(cancel.PerformClick));
					}
				});
				DialogResult result = driver.Run(() =>
				{
					ToCssPage(driver, project);
					driver.Press("mFinish");
				});

				Assert.Equal(DialogResult.Cancel, result);
				Assert.Contains("Aborted.", log);
				Assert.Empty(driver.Messages);
				Assert.True(tempWritten);
				// After a cancelled import, neither the temp folder nor a project folder is left
				// behind, and no message is shown.
				Assert.False(Directory.Exists(temp));
				Assert.False(Directory.Exists(Path.Combine(project.Output, "Guide")));
				Assert.Empty(driver.Editor.Opened);
			}
		}
	
		[Fact]
		public void SaveLogWritesTheLogOfAnImportWithWarningsToTheReportsFolder()
		{
			using (ProjectBuilder project = new ProjectBuilder())
			using (WizardDriver driver = new WizardDriver())
			{
				project.Row("files", "id", 1, "name", "Intro.xml", "type", 10, "singletopic", true, "topic", 1)
					.Row("topics", "id", 1, "title", "Introduction", "file", 1, "url", "Intro.htm")
					.File("Intro.xml", "<html><body><h1>Intro</h1><p><img src=\"images/missing.png\" /></p></body></html>");
				bool saveLogEnabled = false;
				driver.Pick(project.DatabasePath);
				driver.OnProgress(progress => driver.OnMessage = text =>
				{
					Button saveLog = Get<Button>(progress, "mSaveLog");
					if (text.Contains("some warnings were issued"))
						progress.BeginInvoke(new Action(() =>
						{
							saveLogEnabled = saveLog.Enabled;
							saveLog.PerformClick();
							// Saving disables the button, so the log can be saved only once.
							Assert.False(saveLog.Enabled);
							// Pressed after the import has ended, Cancel only closes the dialog:
							// the result stays OK and the project is still opened.
							Get<Button>(progress, "mCancel").PerformClick();
						}));
				});
				DialogResult result = driver.Run(() =>
				{
					ToCssPage(driver, project);
					driver.Press("mFinish");
				});

				Assert.True(saveLogEnabled);
				string report = Directory.GetFiles(Path.Combine(project.Output, "Guide", "Project", "Reports")).Single();
				Assert.StartsWith("Project.d2h - ", Path.GetFileName(report));
				Assert.EndsWith("." + LogFile.Extension, report);
				// Messages[0] is the warning message, and the save confirmation comes second.
				Assert.Contains("The new import log file \"" + Path.GetFileName(report) + "\" was saved", driver.Messages[1]);
				string text = File.ReadAllText(report);
				Assert.StartsWith("Import " + project.DatabasePath, text);
				Assert.Contains("Converting and importing documents...", text);
				Assert.Contains("Unable to locate resource", text);
				Assert.Equal(DialogResult.OK, result);
				Assert.Single(driver.Editor.Opened);
			}
		}
	}
}
