// The host's part: a plain stand-in for the host's editor that runs the import wizard as the host does,
// with itself as the caller, and shows which project the wizard opened in it.
using System;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultD2HImportKit;
using TELTATRO.CoreKit;

namespace ExampleHost
{
	/// <summary>The editor window: Open(url) shows the opened project and its files.</summary>
	class Editor : Form, IEditor
	{
		readonly Label mStatus = new Label();
		readonly ListBox mFiles = new ListBox();
		readonly Button mImport = new Button();

		public Editor()
		{
			Text = "Editor (host stand-in)";
			ClientSize = new Size(800, 600);
			mImport.Text = "Import project...";
			mImport.AutoSize = true;
			mImport.Location = new Point(12, 12);
			mImport.Click += (sender, e) => RunImportWizard();
			mStatus.AutoSize = true;
			mStatus.Location = new Point(12, 48);
			mStatus.Text = "No project open.";
			mFiles.SetBounds(12, 72, 776, 516);
			mFiles.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			Controls.Add(mImport);
			Controls.Add(mStatus);
			Controls.Add(mFiles);
			Shown += (sender, e) => RunImportWizard();
		}

		void RunImportWizard()
		{
			using (DocToHelpImportWizardDialog wizard = new DocToHelpImportWizardDialog())
			{
				DialogResult result = wizard.Run(this);
				Console.WriteLine("Wizard closed: " + result);
			}
		}

		public void Open(Url url)
		{
			mStatus.Text = "Opened project: " + url.ToFileSystemPath();
			mFiles.Items.Clear();
			string folder = url.ToFolderPath();
			foreach (string file in System.IO.Directory.GetFiles(folder, "*", System.IO.SearchOption.AllDirectories))
				mFiles.Items.Add(file.Substring(folder.Length));
			Console.WriteLine(mStatus.Text);
		}
	}

	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.Run(new Editor());
		}
	}
}
