/*
 * Lets the user pick a .d2h source project file and confirms it can be opened as a database before
 * the wizard moves on. OnDialogInit opens the picker at once. A chosen file goes into the text
 * box, a private field and the wizard property bag, and its folder goes to the registry.
 * Activation picks the next page by whether this page's wizard is its own parent, and restores the
 * remembered file into the box. Validation checks that the file exists, then runs a database test;
 * any failure cancels the step.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.AppKit.AdvSplitter;
using TELTATRO.CoreKit;
using TELTATRO.CoreKit.FileSystem;
using TELTATRO.CoreKit.UA;
using TELTATRO.SharePointKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.HtmlKit;

namespace TELTATRO.CatapultD2HImportKit
{
    public class DocToHelpImportStartDialogPage : Dialog
    {
        #region Visual Designer Code
        /// <summary>
        /// The last file chosen in the picker, copied back into the text box whenever the page is
        /// activated.
        /// </summary>
        private string mSelectedProjectFile;
        private IContainer components;
        private GroupBox mGroupBox;
        private Button mFileBrowser;
        private TextBox sync_attribute_Source;
        private Label mProjectLabel;
        private Label mInfoText;

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            Text = S.Get(30, "DocToHelpImportStartDialogPage");
            mProjectLabel.Text = S.Get(29, "Project file:");
            mGroupBox.Text = S.Get(28, "Select Project to Import");
            mInfoText.Text = S.Get(13, "Flare converts HTML5 source files only from Doc-To-Help. If you authored in Word, convert your files to HTML5 in Doc-To-Help first.");
        }

        #endregion

        #region Constructor
        public DocToHelpImportStartDialogPage()
        {
            //Warning! This method will be removed if the dialog is edited using the visual designer!
            InitializeComponent();
        }
        #endregion

        #region Event Handlers

        protected override void OnDialogInit(EventArgs e)
        {
            // The base init runs first so the page is set up before the picker opens.
            base.OnDialogInit(e);
            // show the browse dialog at wizard startup
            OnControlClicked(mFileBrowser);
        }
        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);
        }
        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            if (!PreviewMode)
            {
                WizardDialog.ParentWizard.WizardSubheading = S.Get(25, "Pick project to import");

                // The next page depends on whether this page's wizard is the parent wizard:
                // "ProjectNameD2H" if so, otherwise "ImportCSSD2H".
                if (object.ReferenceEquals(WizardDialog.ParentWizard, WizardDialog))
                {
                    WizardDialog.ParentWizard.SetNextPage("ProjectNameD2H");
                }
                else
                {
                    WizardDialog.ParentWizard.SetNextPage("ImportCSSD2H");
                }

                // Only a non-empty remembered choice overwrites the box, so other text stays when
                // no file was picked here.
                if (!string.IsNullOrEmpty(mSelectedProjectFile))
                {
                    sync_attribute_Source.Text = mSelectedProjectFile;
                }
            }

        }

        protected override bool OnControlClicked(Control c)
        {
            if (object.ReferenceEquals(mFileBrowser, c))
            {
                using (FileExplorerFileDialog fileBrowser = new FileExplorerFileDialog())
                {                   
                    // The picker starts in the stored folder only if the setting exists and that
                    // folder is still on disk; otherwise the picker's own default applies.
                    string url = Registry.GetString("LastSourceFolder", null);
                    if (url != null && FileSystem.Shared.DoesDirectoryExist(new Url(url, UrlParseOptions.Default, UriKind.RelativeOrAbsolute)))
                    {
                        fileBrowser.InitialDirectory = url;
                    }
                    fileBrowser.Filter = S.Get(16, "Doc-To-Help Project Files (*.d2h)|*.d2h");
                    Control owner = null;
                    // While the page is not yet visible, as when the picker opens from
                    // OnDialogInit, the wizard's caller owns the picker instead of this page.
                    if (Visible)
                    {
                        owner = this;
                    }
                    else
                    {
                        owner = WizardDialog.Caller;
                    }

                    if (fileBrowser.Run(owner) == DialogResult.OK)
                    {
                        this.sync_attribute_Source.Text = fileBrowser.FileName;
                        this.mSelectedProjectFile = fileBrowser.FileName;

                        // force update, otherwise PropertyBag property saving does not happen until the next OnUpdateUI event
                        // e.g. click Browse, then press Next quickly
                        DialogPropertyPath propertyPath = GetMappedSyncName(sync_attribute_Source);
                        // Stores the box value under the property path mapped for that box.
                        WizardDialog.PropertyBag[propertyPath] = GetControl(sync_attribute_Source);

                        // Converts the chosen file with ToFolderPath and stores it under
                        // LastSourceFolder, which the next browse reads as its starting folder.
                        string registrySetting = new Url(fileBrowser.FileName, UrlParseOptions.Default, UriKind.RelativeOrAbsolute).ToFolderPath();
                        Registry.Set("LastSourceFolder", registrySetting);
                        RootDialog.UpdateUITree(mFileBrowser);
                    }
                }
                // The click counts as handled whether or not a file was chosen.
                return true;
            }
            return base.OnControlClicked(c);
        }
        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
            if (object.ReferenceEquals(c, sync_attribute_Source))
            {
                RootDialog.UpdateUI();
            }
        }
        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Going back defers to the base without checks. Closing returns with e.Cancel
            // unchanged.
            if (WizardDialog.ParentWizard.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }
            if (WizardDialog.ParentWizard.InClosing)
            {
                return;
            }

            // The file must exist before the database test is attempted.
            if (!ValidateExistingFile(sync_attribute_Source, S.Get(27, "Source project")))
            {
                e.Cancel = true;
                return;
            }

            // Validate that it is a DocToHelp project
            DatabaseWrapper dbTest;
            try
            {
                // The wrapper is built on the trimmed path and used only to test access. Any
                // exception from construction or the test lands in the catch below.
                dbTest = new DatabaseWrapper(new Url(sync_attribute_Source.Text.Trim(), UrlParseOptions.Default, UriKind.RelativeOrAbsolute).ToFileSystemPath());
                dbTest.TestDatabaseAcess();

            }
            catch (Exception ex)
            {
                // The missing-driver case is detected by a substring of the exception message. Any
                // other failure is reported with a localized prefix and the message, e.g. "prefix:
                // message".
                if (ex.Message.Contains("Microsoft.ACE.OLEDB."))
                {
                    // Give the user a download link if this driver is missing
                    if (UA.ConfirmYesNo(S.Get(93, "Access Database Engine missing. To import Doc-To-Help projects you need the Access Database Engine installed on your system. To download the Access Database Engine press 'Yes'.")))
                    {
                        // The download page opened depends on whether the process runs as 64-bit.
                        if (GlobalVariables.Is64BitApplication)
                        {
                            System.Diagnostics.Process.Start("http://www.vendor-downloads.example/third-party-downloads/data-connectivity-components-x64/");
                        }
                        else
                        {
                            System.Diagnostics.Process.Start("http://www.vendor-downloads.example/third-party-downloads/data-connectivity-components/");
                        }
                    }
                }
                else
                {
                    UA.ReportException(string.Format("{0}: {1}", S.Get(12, "Unable to read Doc-To-Help database"), ex.Message));
                }
                // Every failure path, including a declined download prompt, cancels the step.
                e.Cancel = true;
                return;
            }
            base.OnValidateInput(e);
        }


        #endregion

        #region Visual Designer Methods


        /// <summary>
        /// Disposes the designer components before the base disposal.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mGroupBox = new System.Windows.Forms.GroupBox();
            this.mFileBrowser = new System.Windows.Forms.Button();
            this.sync_attribute_Source = new System.Windows.Forms.TextBox();
            this.mProjectLabel = new System.Windows.Forms.Label();
            this.mInfoText = new System.Windows.Forms.Label();
            this.mGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mGroupBox
            // 
            this.mGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mGroupBox.Controls.Add(this.mFileBrowser);
            this.mGroupBox.Controls.Add(this.sync_attribute_Source);
            this.mGroupBox.Controls.Add(this.mProjectLabel);
            this.mGroupBox.Location = new System.Drawing.Point(12, 12);
            this.mGroupBox.Name = "mGroupBox";
            this.mGroupBox.Size = new System.Drawing.Size(488, 80);
            this.mGroupBox.TabIndex = 0;
            this.mGroupBox.TabStop = false;
            this.mGroupBox.Text = "Select Project to Import";
            // 
            // mFileBrowser
            // 
            this.mFileBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mFileBrowser.Location = new System.Drawing.Point(451, 33);
            this.mFileBrowser.Name = "mFileBrowser";
            this.mFileBrowser.Size = new System.Drawing.Size(31, 20);
            this.mFileBrowser.TabIndex = 2;
            this.mFileBrowser.Text = "...";
            this.mFileBrowser.UseVisualStyleBackColor = true;
            // 
            // sync_attribute_Source
            // 
            this.sync_attribute_Source.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_Source.Location = new System.Drawing.Point(106, 33);
            this.sync_attribute_Source.Name = "sync_attribute_Source";
            this.sync_attribute_Source.Size = new System.Drawing.Size(339, 20);
            this.sync_attribute_Source.TabIndex = 1;
            // 
            // mProjectLabel
            // 
            this.mProjectLabel.AutoSize = true;
            this.mProjectLabel.Location = new System.Drawing.Point(7, 36);
            this.mProjectLabel.Name = "mProjectLabel";
            this.mProjectLabel.Size = new System.Drawing.Size(59, 13);
            this.mProjectLabel.TabIndex = 0;
            this.mProjectLabel.Text = "Project file:";
            // 
            // mInfoText
            // 
            this.mInfoText.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mInfoText.Location = new System.Drawing.Point(13, 99);
            this.mInfoText.Name = "mInfoText";
            this.mInfoText.Size = new System.Drawing.Size(487, 26);
            this.mInfoText.TabIndex = 1;
            this.mInfoText.Text = "Flare converts HTML5 source files only from Doc-To-Help. If you authored in Word, convert your files to HTML5 in Doc-To-Help first.";
            // 
            // DocToHelpImportStartDialogPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(512, 362);
            this.Controls.Add(this.mInfoText);
            this.Controls.Add(this.mGroupBox);
            this.Name = "DocToHelpImportStartDialogPage";
            this.Text = "DocToHelpImportStartDialogPage";
            this.mGroupBox.ResumeLayout(false);
            this.mGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }

}
