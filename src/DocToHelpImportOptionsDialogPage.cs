/*
 * A wizard page with two radio buttons in one group box that choose how links are imported. No
 * code in this class reads the choice; their sync_attribute_ names tie them to the property bag.
 * When the page becomes active outside preview mode, the next page depends on whether this page's
 * WizardDialog is the same object as its ParentWizard. Validation runs base validation except
 * while the wizard is closing.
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
	/// Summary description for DocToHelpImportOptionsDialogPage.
	/// </summary>
	public class DocToHelpImportOptionsDialogPage : Dialog
	{

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.GroupBox mGroupBoxTopics;

		/// <summary>
		/// Bound by their sync_attribute_ names to attribute_LinksAsXrefs and
		/// attribute_LinksAsHyperlinks in the wizard's property bag; the wizard reads
		/// attribute_LinksAsXrefs when it starts the import.
		/// </summary>
		private System.Windows.Forms.RadioButton sync_attribute_LinksAsXrefs;
		private System.Windows.Forms.RadioButton sync_attribute_LinksAsHyperlinks;

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings ();
			Text = S.Get(30, "DocToHelpImportOptionsDialogPage");
			// Replaces the designer caption "Links" with the localized string.
			mGroupBoxTopics.Text = S.Get(70, "Topics");

			sync_attribute_LinksAsXrefs.Text = S.Get(92, "Import links as cross-references");
			sync_attribute_LinksAsHyperlinks.Text = S.Get(91, "Import links as hyperlinks");		}

		public DocToHelpImportOptionsDialogPage()
		{
			InitializeComponent();
           
		}

		protected override void OnDialogInit

			(EventArgs e)
		{
			base.OnDialogInit (e);

		}
		
		protected override void OnDialogVisible

			(EventArgs e)
		{
			base.OnDialogVisible (e);
		}

		protected override void OnDialogActivated

			(EventArgs e)
		{
			base.OnDialogActivated (e);
			if (!PreviewMode)
			{
				// set the subtitle
				WizardDialog.ParentWizard.WizardSubheading = S.Get(69, "Select import options");
				// This is a reference comparison. When this page belongs directly to the top-level
				// wizard, the language page comes next; when it sits inside a nested wizard, the
				// finish page comes next.
				if (WizardDialog.ParentWizard == this.WizardDialog)
				{
					WizardDialog.ParentWizard.SetNextPage("SelectLanguageD2H");

				}
				else
				{
					WizardDialog.ParentWizard.SetNextPage("FinishD2H");
				}

			
			}
		}

		protected override bool OnControlClicked(Control c)
		{

			return base.OnControlClicked (c);
		}

		protected override void OnUpdateUI(Control c)
		{
			
			base.OnUpdateUI (c);
			
		}

		protected override void OnValidateInput

			(System.ComponentModel.CancelEventArgs e)
		{
			
			if (WizardDialog.ParentWizard.IsGoingBack)
			{
				base.OnValidateInput (e);
				return;
			}
			// While closing, the method returns without running base validation.
			if (WizardDialog.ParentWizard.InClosing)
				return;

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
		/// Both radio buttons are placed in mGroupBoxTopics, so Windows Forms treats them as one
		/// group in which checking one unchecks the other.
		/// </summary>
		private void InitializeComponent()
		{
			this.mGroupBoxTopics = new System.Windows.Forms.GroupBox();
			this.sync_attribute_LinksAsHyperlinks = new System.Windows.Forms.RadioButton();
			this.sync_attribute_LinksAsXrefs = new System.Windows.Forms.RadioButton();
			this.mGroupBoxTopics.SuspendLayout();
			this.SuspendLayout();
			// 
			// mGroupBoxTopics
			// 
			this.mGroupBoxTopics.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mGroupBoxTopics.Controls.Add(this.sync_attribute_LinksAsXrefs);
			this.mGroupBoxTopics.Controls.Add(this.sync_attribute_LinksAsHyperlinks);
			this.mGroupBoxTopics.Location = new System.Drawing.Point(12, 12);
			this.mGroupBoxTopics.Name = "mGroupBoxTopics";
			this.mGroupBoxTopics.Size = new System.Drawing.Size(645, 94);
			this.mGroupBoxTopics.TabIndex = 0;
			this.mGroupBoxTopics.TabStop = false;
			this.mGroupBoxTopics.Text = "Links";
			// 
			// sync_attribute_LinksAsHyperlinks
			// 
			this.sync_attribute_LinksAsHyperlinks.AutoSize = true;
			this.sync_attribute_LinksAsHyperlinks.Location = new System.Drawing.Point(17, 52);
			this.sync_attribute_LinksAsHyperlinks.Name = "sync_attribute_LinksAsHyperlinks";
			this.sync_attribute_LinksAsHyperlinks.Size = new System.Drawing.Size(142, 17);
			this.sync_attribute_LinksAsHyperlinks.TabIndex = 1;
			this.sync_attribute_LinksAsHyperlinks.TabStop = true;
			this.sync_attribute_LinksAsHyperlinks.Text = "Import links as hyperlinks";
			this.sync_attribute_LinksAsHyperlinks.UseVisualStyleBackColor = true;
			// 
			// sync_attribute_LinksAsXrefs
			// 
			this.sync_attribute_LinksAsXrefs.AutoSize = true;
			this.sync_attribute_LinksAsXrefs.Location = new System.Drawing.Point(17, 29);
			this.sync_attribute_LinksAsXrefs.Name = "sync_attribute_LinksAsXrefs";
			this.sync_attribute_LinksAsXrefs.Size = new System.Drawing.Size(173, 17);
			this.sync_attribute_LinksAsXrefs.TabIndex = 2;
			this.sync_attribute_LinksAsXrefs.TabStop = true;
			this.sync_attribute_LinksAsXrefs.Text = "Import links as cross-references";
			this.sync_attribute_LinksAsXrefs.UseVisualStyleBackColor = true;
			// 
			// DocToHelpImportOptionsDialogPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(669, 371);
			this.Controls.Add(this.mGroupBoxTopics);
			this.Name = "DocToHelpImportOptionsDialogPage";
			this.Text = "DocToHelpImportOptionsDialogPage";
			this.mGroupBoxTopics.ResumeLayout(false);
			this.mGroupBoxTopics.PerformLayout();
			this.ResumeLayout(false);

		}
	}
}
