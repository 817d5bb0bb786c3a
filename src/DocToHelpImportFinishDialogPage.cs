/*
 * The last wizard page: a label that tells the user to click Finish to start the import. When the
 * page becomes active outside preview mode, it sets the subheading and passes null to SetNextPage,
 * where the other pages name a page. Its init, visible, click and update handlers only call the
 * base class. Its validation skips base validation while the wizard is closing.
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
	/// Summary description for DocToHelpImportFinishDialogPage.
	/// </summary>
	public class DocToHelpImportFinishDialogPage : Dialog
	{

		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.Label mLabel;

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings ();
			Text = S.Get(68, "DocToHelpImportFinishDialogPage");
			mLabel.Text = S.Get(67, "Click \"Finish\" to start importing the project.");
		}

		public DocToHelpImportFinishDialogPage()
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
				WizardDialog.ParentWizard.WizardSubheading = S.Get(66, "Ready to start importing");
				// Null takes the place of a page name here; the CSS page passes "SelectOptionsD2H"
				// at this point.
				WizardDialog.ParentWizard.SetNextPage(null);

			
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
			
			// This checks IsGoingBack and InClosing on WizardDialog rather than on ParentWizard.
			if (WizardDialog.IsGoingBack)
			{
				// Going back still runs base validation before returning.
				base.OnValidateInput (e);
				return;
			}
			// While closing, the method returns without base validation.
			if (WizardDialog.InClosing)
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
		/// Sets up the single label; InitLocalizedStrings later replaces its text with the
		/// localized string.
		/// </summary>
		private void InitializeComponent()
		{
			this.mLabel = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// mLabel
			// 
			this.mLabel.AutoSize = true;
			this.mLabel.Location = new System.Drawing.Point(13, 13);
			this.mLabel.Name = "mLabel";
			this.mLabel.Size = new System.Drawing.Size(206, 13);
			this.mLabel.TabIndex = 0;
			this.mLabel.Text = "Click \"Finish\" to start importing the project.";
			// 
			// DocToHelpImportFinishDialogPage
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(721, 278);
			this.Controls.Add(this.mLabel);
			this.Name = "DocToHelpImportFinishDialogPage";
			this.Text = "DocToHelpImportFinishDialogPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}

	}
}
