/*
 * A wizard page where the user collects folders in a one-column grid and passes them on to later
 * pages. The folder button opens a folder picker and adds the chosen folder as a new row. The
 * remove button keeps only the rows that are not selected. When the page becomes active outside
 * preview mode, it sets the wizard subheading and names "SelectOptionsD2H" as the next page. When
 * the user moves forward, the grid's paths are stored as a UrlList in the root dialog's property
 * bag.
 */
using System;
using System.Windows.Forms;

using TELTATRO.XmlKit;
using TELTATRO.HtmlKit;
using TELTATRO.CoreKit;

using TELTATRO.AppKit;

namespace TELTATRO.CatapultD2HImportKit
{
	
	/// <summary>
	/// Summary description for DocToHelpImportCSSDialogPage.
	/// </summary>
	public class DocToHelpImportCSSDialogPage : Dialog
	{
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.DataGridView mCSSFoldersList;
		private System.Windows.Forms.Button mPickFolder;
		private System.Windows.Forms.Button mRemove;
		private System.Windows.Forms.DataGridViewTextBoxColumn mCSSFolders;
		private System.Windows.Forms.Label mInfo;

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings ();
			Text = S.Get(8, "DocToHelpImportCSSDialogPage");
			mInfo.Text = S.Get(7, "Importing styles created in Word source documents ");
			mCSSFolders.HeaderText = S.Get(6, "CSS Folders");
		}

		public DocToHelpImportCSSDialogPage()
		{
			InitializeComponent();
           
		}

		protected override void OnDialogInit(EventArgs e)
		{
			base.OnDialogInit (e);

			// Each button takes image 0 from its own image list.
			mPickFolder.ImageList = ExternalImageManager.Shared.GetImageList(new Url("resources:Images/Commands/EditNewFolderCommand.Image.bmp"));
			mPickFolder.ImageIndex = 0;
			mRemove.ImageList = ExternalImageManager.Shared.GetImageList(new Url("resources:Images/Remove.bmp"));
			mRemove.ImageIndex = 0;

			QuickHelpFlatButton qb = CreateQuickHelpButton(mInfo, AnchorStyles.Right, null, QuickHelpIcon.Blue);
			// Moves the quick-help button next to the info label up by 3 pixels and leaves its X
			// position as it is.
			qb.Location = new System.Drawing.Point(qb.Location.X, qb.Location.Y -3);
			qb.HelpText = S.Get(1, "After you convert your Word source documents to HTML5 source files in Doc-To-Help, and then build a target, stylesheets are created as a result and saved in the output folder. You can save those stylesheets in a folder and then use this page of the wizard to point to them. For more information and steps on how to do this, click the Help icon.");
			qb.HelpSystemCSHID = "Select_CSS_Folder";

		}
		
		protected override void OnDialogVisible(EventArgs e)
		{
			base.OnDialogVisible (e);
						
			SetToolTip(mPickFolder, S.Get(2, "Add Folder"));
			SetToolTip(mRemove, S.Get(3, "Remove"));
		}

		protected override void OnDialogActivated

			(EventArgs e)
		{
			base.OnDialogActivated (e);
			if (!PreviewMode)
			{
				// set the subtitle
				WizardDialog.ParentWizard.WizardSubheading = S.Get(4, "Select CSS folder(s) for Word source documents...");
				WizardDialog.ParentWizard.SetNextPage("SelectOptionsD2H");

			
			}
		}

		protected override bool OnControlClicked(Control c)
		{

			#region PickFolder
			if (c == mPickFolder)
			{
				
				IUrl newurl = Dialog.SelectFolder(this,S.Get(5,"Add Folder"));
				// A null result from the folder picker adds no row, so cancelling the picker
				// leaves the grid unchanged.
				if (newurl != null)
				{
					mCSSFoldersList.Rows.Add(new object[] {newurl});
				}

				// Returns without calling the base handler once the add click is done.
				return true;
				}
			#endregion
			#region Remove
			else if (c == mRemove)
			{
				// Collects the rows that are not selected and sends their paths to AddList as
				// strings. For example, with rows A, B and C where B is selected, the list passed
				// on is A, C. This branch then goes on to the base handler.
				UrlList list = new UrlList();
				foreach (DataGridViewRow row in mCSSFoldersList.Rows)
				{
					if (!row.Selected)
					{
						// Reads the cell by the column name "mCSSFolders", which
						// InitializeComponent assigns to the only column.
						Url url = new Url(row.Cells["mCSSFolders"].Value.ToString());
						list.Add(url);
					}
				}
				AddList(mCSSFoldersList, list.ToStringList(), true);

			}
			#endregion
			
			return base.OnControlClicked (c);
		}

		#region UpdateUI
		protected override void OnUpdateUI(Control c)
		{
			
			base.OnUpdateUI (c);
			
		}
		#endregion

		protected override void OnValidateInput

			(System.ComponentModel.CancelEventArgs e)
		{
			
			// When going back, the list is not saved and only base validation runs.
			if (WizardDialog.ParentWizard.IsGoingBack)
			{
				base.OnValidateInput (e);
				return;
			}
			// While the wizard is closing, the method returns before the list is saved and before
			// base validation.
			if (WizardDialog.ParentWizard.InClosing)
				return;
			UrlList lst = new UrlList(GetList (mCSSFoldersList));
			// Each forward move overwrites this key with the grid's current contents.
			RootDialog.PropertyBag["mCSSFoldersList"] = lst;
			
			base.OnValidateInput (e);
		}
		
		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}
		#endregion	// Windows Form Designer generated code

		/// <summary>
		/// AllowUserToAddRows is off and the column is read-only, so rows can only come from the
		/// add button. FullRowSelect lets the remove button work on whole selected rows.
		/// </summary>
		private void InitializeComponent()
		{
			this.mCSSFoldersList = new TELTATRO.AppKit.DataGridViewEx();
			this.mCSSFolders = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.mPickFolder = new System.Windows.Forms.Button();
			this.mRemove = new System.Windows.Forms.Button();
			this.mInfo = new System.Windows.Forms.Label();
			((System.ComponentModel.ISupportInitialize)(this.mCSSFoldersList)).BeginInit();
			this.SuspendLayout();
			// 
			// mCSSFoldersList
			// 
			this.mCSSFoldersList.AllowUserToAddRows = false;
			this.mCSSFoldersList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mCSSFoldersList.BackgroundColor = System.Drawing.SystemColors.Window;
			this.mCSSFoldersList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.mCSSFoldersList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.mCSSFolders});
			this.mCSSFoldersList.Location = new System.Drawing.Point(12, 12);
			this.mCSSFoldersList.Name = "mCSSFoldersList";
			this.mCSSFoldersList.RowHeadersVisible = false;
			this.mCSSFoldersList.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.mCSSFoldersList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
			this.mCSSFoldersList.Size = new System.Drawing.Size(645, 317);
			this.mCSSFoldersList.TabIndex = 0;
			// 
			// mCSSFolders
			// 
			this.mCSSFolders.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			this.mCSSFolders.HeaderText = "CSS Folders";
			this.mCSSFolders.MinimumWidth = 200;
			this.mCSSFolders.Name = "mCSSFolders";
			this.mCSSFolders.ReadOnly = true;
			this.mCSSFolders.Resizable = System.Windows.Forms.DataGridViewTriState.False;
			// 
			// mPickFolder
			// 
			this.mPickFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mPickFolder.Location = new System.Drawing.Point(603, 335);
			this.mPickFolder.Name = "mPickFolder";
			this.mPickFolder.Size = new System.Drawing.Size(24, 24);
			this.mPickFolder.TabIndex = 5;
			// 
			// mRemove
			// 
			this.mRemove.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mRemove.Location = new System.Drawing.Point(633, 335);
			this.mRemove.Name = "mRemove";
			this.mRemove.Size = new System.Drawing.Size(24, 24);
			this.mRemove.TabIndex = 6;
			// 
			// mInfo
			// 
			this.mInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mInfo.AutoSize = true;
			this.mInfo.Location = new System.Drawing.Point(13, 336);
			this.mInfo.Name = "mInfo";
			this.mInfo.Size = new System.Drawing.Size(251, 13);
			this.mInfo.TabIndex = 7;
			this.mInfo.Text = "Importing styles created in Word source documents ";
			// 
			// DocToHelpImportCSSDialogPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(669, 371);
			this.Controls.Add(this.mInfo);
			this.Controls.Add(this.mRemove);
			this.Controls.Add(this.mPickFolder);
			this.Controls.Add(this.mCSSFoldersList);
			this.Name = "DocToHelpImportCSSDialogPage";
			this.Text = "DocToHelpImportCSSDialogPage";
			((System.ComponentModel.ISupportInitialize)(this.mCSSFoldersList)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
