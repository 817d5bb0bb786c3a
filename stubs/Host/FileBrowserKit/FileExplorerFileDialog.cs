// Stand-in for the host's file browser (TELTATRO.FileBrowserKit): the WinForms open-file dialog.
using System.Windows.Forms;
using TELTATRO.AppKit;

namespace TELTATRO.FileBrowserKit
{
	/// <summary>Picks one existing file; Run shows the open-file dialog owned by the given window.</summary>
	public class FileExplorerFileDialog : Dialog
	{
		readonly OpenFileDialog mDialog = new OpenFileDialog();

		public FileExplorerFileDialog()
		{
			mDialog.CheckFileExists = true;
			mDialog.Multiselect = false;
		}

		public string InitialDirectory
		{
			get { return mDialog.InitialDirectory; }
			set { mDialog.InitialDirectory = value; }
		}

		/// <summary>"Description|*.ext" pairs, as for the open-file dialog.</summary>
		public string Filter
		{
			get { return mDialog.Filter; }
			set { mDialog.Filter = value; }
		}

		public string FileName { get { return mDialog.FileName; } }

		public override DialogResult Run(Control owner)
		{
			return RunCommonDialog(mDialog, owner);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				mDialog.Dispose();
			base.Dispose(disposing);
		}
	}
}
