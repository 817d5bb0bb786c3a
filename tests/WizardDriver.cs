using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;
using TELTATRO.AppKit;
using TELTATRO.CatapultD2HImportKit;
using TELTATRO.CoreKit;

namespace D2HImport.Tests
{
	/// <summary>The host's editor window as the wizard's caller: keeps what it is asked to open.</summary>
	sealed class EditorWindow : Form, IEditor
	{
		public List<string> Opened { get; } = new List<string>();

		public void Open(Url url)
		{
			Opened.Add(url.ToFileSystemPath());
		}
	}

	/// <summary>
	/// Runs the import wizard as the host does, and lets a script act as the user: set controls, press
	/// buttons. Message boxes are recorded and answered (OK, or No), file and folder dialogs by Answer; the
	/// user's settings go to a temp file.
	/// </summary>
	sealed class WizardDriver : IDisposable
	{
		readonly string mSettings = Path.Combine(Path.GetTempPath(), "wizard-settings-" + Guid.NewGuid().ToString("N") + ".xml");

		public WizardDriver()
		{
			Registry.FileName = mSettings;
			UserAssistent.Responder = (text, buttons) =>
			{
				Messages.Add(text);
				if (OnMessage != null)
					OnMessage(text);
				return buttons == MessageBoxButtons.YesNo ? DialogResult.No : DialogResult.OK;
			};
			Dialog.CommonDialogHandler = (dialog, owner) =>
			{
				CommonDialogs.Add(dialog);
				return Answer(dialog);
			};
		}

		public EditorWindow Editor { get; } = new EditorWindow();
		public DocToHelpImportWizardDialog Wizard { get; private set; }
		public List<string> Messages { get; } = new List<string>();
		public List<CommonDialog> CommonDialogs { get; } = new List<CommonDialog>();
		public Func<CommonDialog, DialogResult> Answer { get; set; } = dialog => DialogResult.Cancel;
		public Action<string> OnMessage { get; set; }

		/// <summary>Answers the next file or folder dialog with this path.</summary>
		public void Pick(string path)
		{
			Answer = dialog =>
			{
				if (dialog is OpenFileDialog)
					((OpenFileDialog)dialog).FileName = path;
				else
					((FolderBrowserDialog)dialog).SelectedPath = path;
				return DialogResult.OK;
			};
		}

		/// <summary>Opens the wizard from the editor and runs the script once it shows; the wizard's result.</summary>
		public DialogResult Run(Action script)
		{
			Exception failure = null;
			Editor.Show();
			Wizard = new DocToHelpImportWizardDialog();
			Wizard.Shown += (sender, e) => Wizard.BeginInvoke(new Action(() =>
			{
				try
				{
					script();
				}
				catch (Exception ex)
				{
					failure = ex;
				}
				if (Wizard.Visible && Wizard.DialogResult == DialogResult.None)
					Press("mCancel");
			}));
			DialogResult result = Wizard.Run(Editor);
			if (failure != null)
				ExceptionDispatchInfo.Capture(failure).Throw();
			return result;
		}

		public T Page<T>() where T : Dialog
		{
			return (T)Wizard.Controls.Find(typeof(T).Name, true).Single();
		}

		/// <summary>The page shown now.</summary>
		public Dialog Current
		{
			get { return Wizard.Controls.Cast<Control>().SelectMany(x => x.Controls.Cast<Control>()).OfType<Dialog>().Single(x => x.Visible); }
		}

		public static T Get<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true).Single();
		}

		/// <summary>Runs the action once, when the import's progress dialog has opened (during the import's first step at the latest).</summary>
		public void OnProgress(Action<DocToHelpImportProgressDialog> action)
		{
			mWatch = new ProgressWatch(action);
			Application.AddMessageFilter(mWatch);
		}

		ProgressWatch mWatch;

		/// <summary>
		/// Sees each message before the window's loop runs it. The import's log lines and progress steps reach
		/// the dialog as such messages, so the dialog is found before the first step has ended.
		/// </summary>
		sealed class ProgressWatch : IMessageFilter
		{
			Action<DocToHelpImportProgressDialog> mAction;

			public ProgressWatch(Action<DocToHelpImportProgressDialog> action)
			{
				mAction = action;
			}

			public bool PreFilterMessage(ref Message m)
			{
				DocToHelpImportProgressDialog progress = Application.OpenForms.OfType<DocToHelpImportProgressDialog>().FirstOrDefault();
				if (mAction != null && progress != null)
				{
					Action<DocToHelpImportProgressDialog> action = mAction;
					mAction = null;
					action(progress);
				}
				return false;
			}
		}

		/// <summary>The progress dialog's output log.</summary>
		public static TextBox Output(DocToHelpImportProgressDialog progress)
		{
			return (TextBox)Get<OutputTabControl>(progress, "mOutputBox").TabPages[0].Controls[0];
		}

		/// <summary>Clicks a button, check box or radio button (a check box toggles first).</summary>
		public static void Click(Control c)
		{
			typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// <summary>Presses a button of the wizard (mBack, mNext, mFinish, mCancel).</summary>
		public void Press(string name)
		{
			Get<Button>(Wizard, name).PerformClick();
		}

		public void Dispose()
		{
			UserAssistent.Responder = null;
			Dialog.CommonDialogHandler = null;
			if (mWatch != null)
				Application.RemoveMessageFilter(mWatch);
			if (Wizard != null)
				Wizard.Dispose();
			Editor.Dispose();
			File.Delete(mSettings);
		}
	}
}
