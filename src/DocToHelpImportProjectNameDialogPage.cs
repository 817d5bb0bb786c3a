/*
 * Collects a name and a parent folder for the new project, and will not let the wizard advance
 * while the combined folder already exists on disk. Both text boxes carry the savevalue property.
 * GetDefaultValue supplies their starting text: the documents projects path and a localized
 * default name. When shown, an existing Folder\Name is replaced with a generated unique name; when
 * activated, Next is routed to "ImportCSSD2H". Validation trims both boxes, checks name, then
 * folder, then the target directory, and cancels the step at the first failure.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.AppKit.AdvSplitter;
using TELTATRO.CoreKit;
using TELTATRO.CoreKit.FileSystem;
using TELTATRO.CoreKit.UA;
using TELTATRO.LexiconKit;
using TELTATRO.HtmlKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultD2HImportKit
{
    public class DocToHelpImportProjectNameDialogPage : Dialog
    {
        #region Visual Designer Code

        private IContainer components;
        private GroupBox mGroupBox;
        private Label mProjectFolderLabel;
        private Label mProjectNameLabel;
        /// <summary>
        /// Parent folder box. The directory checks use this folder with the name box's text
        /// appended.
        /// </summary>
        private TextBox sync_attribute_Folder;
        private TextBox sync_attribute_Name;
        Button mFileBrowser;

        public override void InitLocalizedStrings()
        {
            base.InitLocalizedStrings();
            Text = S.Get(19, "DocToHelpImportProjectNameDialogPage");
            mProjectFolderLabel.Text = S.Get(18, "Project folder:");
            mProjectNameLabel.Text = S.Get(17, "Project name:");
            mGroupBox.Text = S.Get(81, "Enter Flare Project Name and Folder");
        }


        #endregion

        #region Constructor
        public DocToHelpImportProjectNameDialogPage()
        {
            //Warning! This method will be removed if the dialog is edited using the visual designer!
            InitializeComponent();
            // Sets the savevalue property on both text boxes; the Dialog base acts on it.
            SetControlProperty(sync_attribute_Folder, "savevalue", true);
            SetControlProperty(sync_attribute_Name, "savevalue", true);
        }
        #endregion

        #region Event Handlers

        /// <summary>
        /// Each text box gets its own default, and every other control falls back to the base.
        /// </summary>
        public override object GetDefaultValue(Control c)
        {
            if (object.ReferenceEquals(c, sync_attribute_Folder))
            {
                // The documents path is converted to a Url so AppendFile can add the shared
                // projects segment, then back to a file-system string for the text box.
                Url url = Url.UserDocumentsPath.ToUrl();
                url.AppendFile(SharedStrings.MyProjects);
                return url.ToFileSystemPath();
            }
            else if (object.ReferenceEquals(c, sync_attribute_Name))
            {
                return S.Get(75, "NewProject");
            }
            else
            {
                return base.GetDefaultValue(c);
            }
        }
        protected override void OnDialogInit(EventArgs e)
        {
            base.OnDialogInit(e);
        }
        protected override void OnDialogVisible(EventArgs e)
        {
            base.OnDialogVisible(e);

            // If Folder + Name already exists when the page is shown, the base helper rewrites the
            // name box to a unique value. The documents projects folder is passed as its third
            // argument.
            if (new Url(sync_attribute_Folder.Text, UrlParseOptions.Default, UriKind.RelativeOrAbsolute).AddFile(sync_attribute_Name.Text).DoesDirectoryExist())
            {
                GenerateAndSetUniqueFile(sync_attribute_Name, sync_attribute_Folder, Url.UserDocumentsPath.AddFolder(SharedStrings.MyProjects));
            }
        }
        protected override void OnDialogActivated(EventArgs e)
        {
            base.OnDialogActivated(e);
            // In preview mode neither the subheading nor the next page is touched.
            if (!PreviewMode)
            {
                WizardDialog.ParentWizard.WizardSubheading = S.Get(76, "Enter Project Info...");
                WizardDialog.ParentWizard.SetNextPage("ImportCSSD2H");
            }

        }

        protected override bool OnControlClicked(Control c)
        {
            if (object.ReferenceEquals(c, mFileBrowser))
            {
                // The picker is disposed after use, and on Cancel the folder box keeps its old
                // text.
                using (FolderBrowserDialog folderDialog = new FolderBrowserDialog())
                {
                    folderDialog.Description = S.Get(77, "Select a folder for the imported project:");
                    folderDialog.ShowNewFolderButton = true;
                    if (folderDialog.ShowDialog() == DialogResult.OK)
                    {
                        sync_attribute_Folder.Text = folderDialog.SelectedPath;
                        // Refreshes the UI tree starting from the browse button so dependent state
                        // sees the new folder.
                        RootDialog.UpdateUITree(mFileBrowser);
                    }
                }
                // A browse click is reported as handled. Clicks on other controls go to the base.
                return true;
            }
            return base.OnControlClicked(c);
        }
        protected override void OnUpdateUI(Control c)
        {
            base.OnUpdateUI(c);
            // An edit to either box triggers UpdateUI on the whole root dialog, not just this
            // page.
            if (object.ReferenceEquals(c, sync_attribute_Name) || object.ReferenceEquals(c, sync_attribute_Folder))
            {
                RootDialog.UpdateUI();
            }

            string projectName = GetControlString(sync_attribute_Name);
            Url path = new Url(GetControlString(sync_attribute_Folder), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
            path.AppendFolder(projectName);
        }
        protected override void OnValidateInput(System.ComponentModel.CancelEventArgs e)
        {
            // Going back skips every local check and defers to the base. Closing returns without
            // validating and leaves e.Cancel unchanged.
            if (WizardDialog.IsGoingBack)
            {
                base.OnValidateInput(e);
                return;
            }
            if (WizardDialog.InClosing)
            {
                return;
            }
            // Trimming is written back into the boxes, so the checks and the stored values see the
            // same text; e.g. "  Guide " becomes "Guide".
            sync_attribute_Name.Text = sync_attribute_Name.Text.Trim();
            sync_attribute_Folder.Text = sync_attribute_Folder.Text.Trim();

            // The name is checked before the folder, so a bad name is reported first. Each failure
            // cancels and stops.
            if (!ValidateFileName(sync_attribute_Name, S.Get(78, "Project name"), false))
            {
                e.Cancel = true;
                return;
            }
            if (!ValidatePath(sync_attribute_Folder, S.Get(79, "Project folder"), false))
            {
                e.Cancel = true;
                return;
            }

            // Builds the target the same way as OnDialogVisible; e.g. folder C:\Projects and name
            // Guide give C:\Projects\Guide, which must not exist yet.
            string projName = GetControlString(sync_attribute_Name);
            Url projectFolder = new Url(GetControlString(sync_attribute_Folder), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
            projectFolder.AppendFolder(projName);
            // An existing target folder blocks the step: a message is reported, the name box is
            // flagged and the move is cancelled.
            if (FileSystem.Shared.DoesDirectoryExist(projectFolder))
            {
                UA.Format(S.Get(80, "The folder {0} already exists.\nPlease enter another project name or pick another folder."), projectFolder.ToFileSystemPath(), projName);
                UA.ReportException();
                ShowValidationError(sync_attribute_Name);
                e.Cancel = true;
                return;
            }

            // The base validation runs only after all local checks have passed.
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
            this.sync_attribute_Folder = new System.Windows.Forms.TextBox();
            this.sync_attribute_Name = new System.Windows.Forms.TextBox();
            this.mProjectFolderLabel = new System.Windows.Forms.Label();
            this.mProjectNameLabel = new System.Windows.Forms.Label();
            this.mGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // mGroupBox
            // 
            this.mGroupBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.mGroupBox.Controls.Add(this.mFileBrowser);
            this.mGroupBox.Controls.Add(this.sync_attribute_Folder);
            this.mGroupBox.Controls.Add(this.sync_attribute_Name);
            this.mGroupBox.Controls.Add(this.mProjectFolderLabel);
            this.mGroupBox.Controls.Add(this.mProjectNameLabel);
            this.mGroupBox.Location = new System.Drawing.Point(12, 12);
            this.mGroupBox.Name = "mGroupBox";
            this.mGroupBox.Size = new System.Drawing.Size(536, 96);
            this.mGroupBox.TabIndex = 0;
            this.mGroupBox.TabStop = false;
            this.mGroupBox.Text = "Enter Flare Project Name and Folder";
            // 
            // mFileBrowser
            // 
            this.mFileBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.mFileBrowser.Location = new System.Drawing.Point(499, 55);
            this.mFileBrowser.Name = "mFileBrowser";
            this.mFileBrowser.Size = new System.Drawing.Size(31, 20);
            this.mFileBrowser.TabIndex = 3;
            this.mFileBrowser.Text = "...";
            this.mFileBrowser.UseVisualStyleBackColor = true;
            // 
            // sync_attribute_Folder
            // 
            this.sync_attribute_Folder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_Folder.Location = new System.Drawing.Point(109, 55);
            this.sync_attribute_Folder.Name = "sync_attribute_Folder";
            this.sync_attribute_Folder.Size = new System.Drawing.Size(384, 20);
            this.sync_attribute_Folder.TabIndex = 3;
            // 
            // sync_attribute_Name
            // 
            this.sync_attribute_Name.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.sync_attribute_Name.Location = new System.Drawing.Point(109, 26);
            this.sync_attribute_Name.Name = "sync_attribute_Name";
            this.sync_attribute_Name.Size = new System.Drawing.Size(384, 20);
            this.sync_attribute_Name.TabIndex = 2;
            // 
            // mProjectFolderLabel
            // 
            this.mProjectFolderLabel.AutoSize = true;
            this.mProjectFolderLabel.Location = new System.Drawing.Point(6, 58);
            this.mProjectFolderLabel.Name = "mProjectFolderLabel";
            this.mProjectFolderLabel.Size = new System.Drawing.Size(72, 13);
            this.mProjectFolderLabel.TabIndex = 1;
            this.mProjectFolderLabel.Text = "Project folder:";
            // 
            // mProjectNameLabel
            // 
            this.mProjectNameLabel.AutoSize = true;
            this.mProjectNameLabel.Location = new System.Drawing.Point(6, 29);
            this.mProjectNameLabel.Name = "mProjectNameLabel";
            this.mProjectNameLabel.Size = new System.Drawing.Size(72, 13);
            this.mProjectNameLabel.TabIndex = 0;
            this.mProjectNameLabel.Text = "Project name:";
            // 
            // DocToHelpImportProjectNameDialogPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(560, 384);
            this.Controls.Add(this.mGroupBox);
            this.Name = "DocToHelpImportProjectNameDialogPage";
            this.Text = "DocToHelpImportProjectNameDialogPage";
            this.mGroupBox.ResumeLayout(false);
            this.mGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

    }

}
