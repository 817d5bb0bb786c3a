/*
 * Gathers import settings through six wizard pages into the root dialog's property bag and then
 * runs an import into a new project. The constructor registers the pages and seeds default
 * options. Each UI update copies the current page's input into the root bag and enables OK only
 * when name, folder and source are all filled in. Clicking accept or finish validates and saves
 * the input, locks navigation, and calls ImportProject. ImportProject builds a D2HImporter from
 * the bag and runs it under a progress dialog, then either opens the new project or deletes its
 * folder.
 */
using System;
using System.Data;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

using TELTATRO.CoreKit;
using TELTATRO.LexiconKit;
using TELTATRO.HtmlKit;
using TELTATRO.AppKit;
using TELTATRO.XmlKit;
using TELTATRO.CssKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.HtmlMarkupValidatorKit;

namespace TELTATRO.CatapultD2HImportKit
{
	public class DocToHelpImportWizardDialog : WizardDialog
	{
		#region Fields...

		private Url mProjectFile;
		/// <summary>
		/// Stays null until ImportProject runs, which is why OnCancelDialog checks it before
		/// calling CleanUp.
		/// </summary>
		private D2HImporter mImporter;

		#endregion // Fields...

		#region Properties...

		public Url ProjectFile
		{
			get { return mProjectFile; }
		}

		public D2HImporter Importer
		{
			get { return mImporter; }
		}

		/// <summary>
		/// Stored in this dialog's own bag, which the constructor also makes the accept bag.
		/// </summary>
		public string ProjectFilter
		{
			get { return PropertyBag["attribute_ProjectFilter"] as string; }
			set { PropertyBag["attribute_ProjectFilter"] = value; }
		}

		#endregion // Properites...

		#region Initialization...

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings();
			Text = S.Get(34, "DocToHelpImportWizardDialog");
		}

		public DocToHelpImportWizardDialog()
		{		
			HelpSystemCSHID = "Import_Project_Wizard";			
			ShowCheckBox.Visible = false;
			AddPage(new DocToHelpImportStartDialogPage(), "StartD2H");
			AddPage(new DocToHelpImportProjectNameDialogPage(), "ProjectNameD2H");
			AddPage(new DocToHelpImportCSSDialogPage(), "ImportCSSD2H");
			AddPage(new DocToHelpImportOptionsDialogPage(), "SelectOptionsD2H");
			AddPage(new DocToHelpImportSelectLanguageDialogPage(), "SelectLanguageD2H");
			AddPage(new DocToHelpImportFinishDialogPage(), "FinishD2H");			
			WizardHeading = S.Get(31, "Import a project...");
			WizardSubheading = "";		
			Text = S.Get(32, "Import Project Wizard");
			// The bag is created after the pages and filled with defaults, so saving on accept
			// overwrites these values only where a page supplies its own.
			PropertyBag = new PropertyBag(DialogPropertyPath.Delimiter);
			PropertyBag["attribute_RelatedTopics"] = true;
			PropertyBag["attribute_LinksAsXrefs"] = true;
			PropertyBag["attribute_Resources"] = false;
			PropertyBag["attribute_ExistingStructure"] = true;
			PropertyBag["attribute_ResourcesFolder"] = false;
			PropertyBag["attribute_Language"] = "en-us";
			// Accept saves into this same bag rather than a separate copy.
			AcceptPropertyBag = PropertyBag;
		}		

		public void ImportProject()
		{		
			// Values come from the root dialog's bag, which OnUpdateUI keeps in step with what the
			// pages show.
			string source = this.RootDialog.PropertyBag.GetString("attribute_Source");
			string name = this.RootDialog.PropertyBag.GetString("attribute_Name");			
			string projectFolder = this.RootDialog.PropertyBag.GetString("attribute_Folder");

			// CSS Resources
			UrlList cssFolderList = this.RootDialog.PropertyBag["mCSSFoldersList"] as UrlList;

			// Options...
			bool relatedTopicsMacros = this.RootDialog.PropertyBag.GetBoolean("attribute_RelatedTopics", true);
			// The fallback of true matches the default seeded in the constructor.
			bool linksAsXrefs = this.RootDialog.PropertyBag.GetBoolean("attribute_LinksAsXrefs", true);

			// Language
			string lang = this.RootDialog.PropertyBag.GetString("attribute_Language");

			Url projectSourceUrl = new Url(source, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			D2HImporterOptions options = new D2HImporterOptions();
			options.RelatedTopics = relatedTopicsMacros;
			options.LinksAsXrefs = linksAsXrefs;

			mImporter = new D2HImporter(projectSourceUrl, options);
			// The {0} placeholder appears twice, so both the template folder name and the file
			// name end in the project extension.
			mImporter.TemplateProjectUrl = new Url(string.Format("applanguage:Templates\\Projects\\Empty.{0}\\Empty.{0}", CatapultProject.Extension), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			mImporter.ProjectSourceUrl = projectSourceUrl;
			// The source folder is the folder holding the source file, not a separate user choice.
			mImporter.ProjectSourceFolder = new Url(projectSourceUrl.ToFolderPath(), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			mImporter.TargetFolder = new Url(projectFolder, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			// The project gets its own subfolder named after it, e.g. folder C:\Proj and name
			// Guide give C:\Proj\Guide\Guide. followed by the extension.
			mImporter.TargetUrl = new Url(projectFolder + @"\" + name + @"\" + name + "." + CatapultProject.Extension, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			mImporter.CSSFolders = cssFolderList;
			mImporter.Language = lang;
            
            DocToHelpImportProgressDialog progress = new DocToHelpImportProgressDialog();
			progress.Importer = mImporter;

			// Failed is read only after Run returns, and the using block disposes the progress
			// dialog first.
			using (progress)
			{
				progress.Run(this.ParentWizard);
			}

			if (!mImporter.Failed)
			{
				// The new project is opened in the editor found from the parent wizard.
				this.ParentWizard.FindCallerEditor().Open(mImporter.TargetUrl);

				this.ParentWizard.DialogResult = DialogResult.OK;
				// Lets pending window messages be handled once the result has been set.
				Application.DoEvents();
			}
			else
			{
				Log("Output", S.Get(33, "Deleting project folder..."));
				// Only the project's own subfolder (folder\name) is deleted, not the parent folder
				// the user picked.
				Url targetFolder = new Url(mImporter.TargetUrl.ToFolderPath(), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
				if(FileSystem.Shared.DoesDirectoryExist(targetFolder))
				{
					FileSystem.Shared.DeleteFolder(targetFolder);
				}
				this.ParentWizard.DialogResult = DialogResult.Cancel;
				Application.DoEvents();               
            }
		}

		protected override void OnAcceptInput(EventArgs e)
		{
			base.OnAcceptInput(e);
		}

		protected override bool OnControlClicked(Control c)
		{
			if(c == AcceptButton)
			{						
				// Returning true marks the click as handled even when validation fails, so the
				// base class does nothing more with it.
				if (!ValidateInput()) return true;

				// Commit the page's input into the application
				SaveToPropertyBag(AcceptPropertyBag);

				// Clear the page history so when we arrive at the finish page
				// the Back button will be disabled
				ClearPageHistory();

				// Remove the next button
				SetNextPage(null);

				// Remove the finish action
				FinishAction = null;

				// Refreshes the buttons after navigation has been cut down.
				OnUpdateUI(null);

				// ImportProject must come after SaveToPropertyBag, since it reads its settings
				// from the bags.
				ImportProject();

				return true;
			}

			return base.OnControlClicked(c);
		}

		protected override void OnDialogInit(EventArgs e)
		{						
			base.OnDialogInit(e);
		}

		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
			
			// This runs on every UI update, so the check below always sees the latest page values.
			this.SaveToPropertyBag(this.RootDialog.PropertyBag);

			string name = this.RootDialog.PropertyBag.GetString("attribute_Name");
			string folder = this.RootDialog.PropertyBag.GetString("attribute_Folder");
			string url = this.RootDialog.PropertyBag.GetString("attribute_Source");

			// For example, a name and a folder with an empty source give false and keep OK
			// disabled.
			bool enableOkButton = !string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(folder) && !string.IsNullOrEmpty(url);

			EnableOkButton(enableOkButton);
		}

        public override void UpdateUI(Control c)
        {
            OnUpdateUI(c);
        }

		public async override System.Threading.Tasks.Task RunFinishAsync(Control c)
		{
			// Nothing is awaited, so the task completes once the accept path has finished.
			OnControlClicked(c);
		}

		protected override void OnCancelDialog(CancelEventArgs e)
		{			
			// Null when the user cancels before any import was started.
			if (mImporter != null)
			{
				mImporter.CleanUp();
			}

			base.OnCancelDialog (e);
		}

		#endregion // Initialization...

		#region IDisposable Members...

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}

			base.Dispose(disposing);
		}

		#endregion // IDisposable Members...

		#region VS Generated Code...

		// Required Designer variable.
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// This method is required for Windows Forms designer support.
		/// Do not change the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Text = "DocToHelpImportWizardDialog";
        }

		#endregion // VS Generated Code...
	}

	/// <summary>
	/// Carries only a message.
	/// </summary>
	public class D2HImporterException : Exception
	{
		public D2HImporterException(string msg) : base (msg)
		{
		}
	}
}
