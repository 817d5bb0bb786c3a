/*
 * A dialog that runs a project import in the background and shows two progress bars and a tabbed
 * output box. The caller must set Importer first, because ImportAsync, the finish handler and Save
 * Log all use it. The background task awaits ImportAsync, which gives the importer this dialog's
 * ExecContext and logs any failure. The finish handler then picks one of four outcomes: aborted,
 * failed, a clean success that closes with OK, or success with warnings, which enables Save Log.
 * Save Log writes the output to a log file in the project's Reports folder.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

using TELTATRO;
using TELTATRO.XmlKit;
using TELTATRO.HtmlKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.CoreKit;

using TELTATRO.AppKit;

namespace TELTATRO.CatapultD2HImportKit
{
	public class DocToHelpImportProgressDialog : Dialog
	{
		private D2HImporter mImporter;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ProgressBar mProgress;
		private System.Windows.Forms.ProgressBar mProgress2;
		private TELTATRO.AppKit.OutputTabControl mOutputBox;
		private System.Windows.Forms.Button mSaveLog;
		private System.Windows.Forms.Button mCancel;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;

		#region Properties
		public D2HImporter Importer
		{
			get { return mImporter; }
			set { mImporter = value; }
		}
		#endregion
		
		public DocToHelpImportProgressDialog()
		{
			InitializeComponent();
			// Set in the constructor, before the dialog is initialized or shown.
			EnableBackgroundTask = true;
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
		
		protected async Task ImportAsync()
		{
			// Gives the importer this dialog's execution context before the import starts, so both
			// use the same context for logging.
			Importer.ExecContext = base.ExecContext;
			try
			{
				await Importer.ImportAsync();
			}
			catch (Exception ex)
			{
				// After a user abort, the exception is dropped without logging, reporting or
				// changing flags.
				if (UserAborted)
					return;
				// A LogEntryException's own entry is logged as it is. Any other exception is
				// wrapped in a new entry with an internal-error subsystem, and Importer.Failed is
				// set.
				if (ex is LogEntryException)
					base.ExecContext.LogException((ex as LogEntryException).LogEntry);
				else
				{
					Importer.Failed = true;
					LogEntry le = new LogEntry();
					le.Message = ex.Message;
					le.Subsystem = S.Get(89, "Project Importer (Internal Error)");
					base.ExecContext.LogException(le);
				}
				// Both kinds of exception are also reported to the user with the exception
				// message.
				UserAssistent ua = new UserAssistent();
				ua.ReportException(S.Get(88, "Project Importer (Internal Error): ") + ex.Message);
				// Failed and UserAborted are set after reporting so the finish handler takes its
				// abort branch and does not treat the run as successful.
				Importer.Failed = true;
				UserAborted = true;
			}
		}

		public override void InitLocalizedStrings()
		{
			base.InitLocalizedStrings ();
			Text = S.Get(74, "Import Progress");
			mCancel.Text = SharedStrings.DialogCancel;
			mSaveLog.Text = S.Get(73, "Save Log");
		}

		#region Properties
		public override IOutputControl OutputControl
		{
			get { return mOutputBox; }
		}
		public override ProgressBar ProgressBar
		{
			get { return mProgress; }
		}
		public override ProgressBar ProgressBar2
		{
			get { return mProgress2; }
		}
		#endregion

		protected override void OnDialogInit

			(EventArgs e)
		{
			base.OnDialogInit (e);
			mSaveLog.Enabled = false;
		}
		protected override void OnDialogVisible

			(EventArgs e)
		{
			base.OnDialogVisible (e);

		}


		protected override bool OnControlClicked

			(Control c)
		{
			// Save Log is enabled only in the warnings outcome of the finish handler.
			if (c == mSaveLog)
			{
				LogFile log = new LogFile();
				mOutputBox.WriteToFile(log);
				log.Date = DateTime.Now;
				log.Description = String.Format(S.Get(86,"Import {0}"), Importer.ProjectSourceUrl.ToFileSystemPath());
				// For a project named "Manual", the name has the form "Manual - <long date>
				// [10:30].<extension>". The Replace call below turns the time into "10.30",
				// because Windows file names cannot contain colons.
				string name = String.Format("{0} - {1} [{2}].{3}",
					Importer.ProjectSourceUrl.Name, DateTime.Now.ToLongDateString(), DateTime.Now.ToShortTimeString(), LogFile.Extension);
				name = name.Replace(":",".");
				IUrl url = Importer.Project.ReportsFolder.AddFile(name);
				// On a successful save, the user gets a confirmation and the button is disabled.
				// If the save fails, the button stays enabled so the user can try again.
				if (log.TrySaveWithUI(url, UA))
				{
					UA.Format(S.Get(87,"The new import log file \"{0}\" was saved to the Reports folder in the Project Organizer"), url.Name);
					UA.ConfirmOK();
					mSaveLog.Enabled = false;
				}
				return true;
			}
			return base.OnControlClicked (c);
		}

		protected override async Task OnBackgroundTaskAsync

			()
		{
			try
			{
				// The outer catch reports anything that escapes ImportAsync, such as an exception
				// thrown inside its own handler.
				await ImportAsync();
			}
			catch (Exception ex)
			{
				UserAssistent ua = new UserAssistent();
				ua.ReportException(ex.Message);
			}
		}

		protected override async Task OnBackgroundTaskFinishedAsync

			()
		{
			// Resets both progress bars to zero and turns the Cancel button into a close button
			// before checking the outcome.
			MakeCancelButtonCloseButton();
			SetProgress(0,0);
			SetProgress2(0,0);
			// The checks run in order: aborted, then failed, then no rows on the error page of the
			// output box, otherwise warnings. An aborted run is also marked as Failed.
			if (Aborted)
			{
				Log("Output", S.Get(84,"Aborted."));
				Importer.Failed = true;
				EnableCancelButton(true);
			}
			else if (Importer.Failed)
			{
				Log("Output", S.Get(85,"Failed to import project."));
			}
			else if (mOutputBox.ErrorPage.DataGridView.Rows.Count == 0)
			{
				// Reached only when the run was neither aborted nor failed and the error page has
				// no rows; the dialog then closes with OK.
				UA.Format(S.Get(82, "The project was successfully converted and the new Flare project will now be opened"));
				UA.ConfirmOK();
				CloseDialog(DialogResult.OK);
			}
			else
			{
				// Warnings were logged, so the dialog stays open and Save Log becomes available.
				mSaveLog.Enabled = true;
				UA.Format(S.Get(83, "The project was successfully converted, but some warnings were issued during conversion."));
				UA.ConfirmOK();
			}

		}
	

		#region UpdateUI
		protected override void OnUpdateUI(Control c)
		{
			
			base.OnUpdateUI (c);
			
		}
		#endregion

		/// <summary>
		/// The output box fills a one-cell table layout panel, and the progress bars stretch with
		/// the dialog's width.
		/// </summary>
		private void InitializeComponent()
		{
			this.mProgress = new System.Windows.Forms.ProgressBar();
			this.mProgress2 = new System.Windows.Forms.ProgressBar();
			this.mOutputBox = new TELTATRO.AppKit.OutputTabControl();
			this.mSaveLog = new System.Windows.Forms.Button();
			this.mCancel = new System.Windows.Forms.Button();
			this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// mProgress
			// 
			this.mProgress.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mProgress.Location = new System.Drawing.Point(12, 12);
			this.mProgress.Name = "mProgress";
			this.mProgress.Size = new System.Drawing.Size(402, 11);
			this.mProgress.TabIndex = 0;
			// 
			// mProgress2
			// 
			this.mProgress2.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mProgress2.Location = new System.Drawing.Point(12, 29);
			this.mProgress2.Name = "mProgress2";
			this.mProgress2.Size = new System.Drawing.Size(402, 11);
			this.mProgress2.TabIndex = 1;
			// 
			// mOutputBox
			// 
			this.mOutputBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.mOutputBox.Location = new System.Drawing.Point(3, 3);
			this.mOutputBox.Name = "mOutputBox";
			this.mOutputBox.SelectedIndex = 0;
			this.mOutputBox.Size = new System.Drawing.Size(395, 114);
			this.mOutputBox.TabIndex = 2;
			// 
			// mSaveLog
			// 
			this.mSaveLog.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.mSaveLog.Location = new System.Drawing.Point(12, 173);
			this.mSaveLog.Name = "mSaveLog";
			this.mSaveLog.Size = new System.Drawing.Size(125, 23);
			this.mSaveLog.TabIndex = 3;
			this.mSaveLog.Text = "Save Log";
			this.mSaveLog.UseVisualStyleBackColor = true;
			// 
			// mCancel
			// 
			this.mCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.mCancel.Location = new System.Drawing.Point(339, 173);
			this.mCancel.Name = "mCancel";
			this.mCancel.Size = new System.Drawing.Size(75, 23);
			this.mCancel.TabIndex = 4;
			this.mCancel.Text = "Cancel";
			this.mCancel.UseVisualStyleBackColor = true;
			// 
			// tableLayoutPanel1
			// 
			this.tableLayoutPanel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.tableLayoutPanel1.ColumnCount = 1;
			this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Controls.Add(this.mOutputBox, 0, 0);
			this.tableLayoutPanel1.Location = new System.Drawing.Point(13, 47);
			this.tableLayoutPanel1.Name = "tableLayoutPanel1";
			this.tableLayoutPanel1.RowCount = 1;
			this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tableLayoutPanel1.Size = new System.Drawing.Size(401, 120);
			this.tableLayoutPanel1.TabIndex = 5;
			// 
			// DocToHelpImportProgressDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(426, 208);
			this.Controls.Add(this.tableLayoutPanel1);
			this.Controls.Add(this.mCancel);
			this.Controls.Add(this.mSaveLog);
			this.Controls.Add(this.mProgress2);
			this.Controls.Add(this.mProgress);
			this.MinimumSize = new System.Drawing.Size(257, 209);
			this.Name = "DocToHelpImportProgressDialog";
			this.Text = "Import Progress";
			this.tableLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);

		}

	}
}
