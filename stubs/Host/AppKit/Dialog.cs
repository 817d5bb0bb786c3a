// Stand-in for the host framework's dialog base (TELTATRO.AppKit), written from the plug-in's pages: life
// cycle, sync_ control binding, validation helpers and a progress dialog's background task.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A dialog or wizard page. Run shows it modally: InitLocalizedStrings and OnDialogInit (whose base
	/// loads the bound controls) before it is shown, then OnDialogVisible, OnDialogActivated and UpdateUI.
	/// Clicks go to OnControlClicked, value changes to UpdateUI and selection changes to
	/// OnSelectedIndexChanged, none of them while InSetControl is above zero. A control named
	/// "sync_attribute_X" is bound to the PropertyBag value "attribute_X".
	/// </summary>
	public class Dialog : Form
	{
		const string SyncPrefix = "sync_";
		const string SaveValue = "savevalue";
		static readonly char[] InvalidNameChars = "\\/:*?\"<>|".ToCharArray();
		static readonly char[] InvalidPathChars = "*?\"<>|".ToCharArray();

		/// <summary>Shows the common dialogs (open file, folder); a test may answer them instead.</summary>
		public static Func<CommonDialog, IWin32Window, DialogResult> CommonDialogHandler;

		readonly Dictionary<Control, Dictionary<string, object>> mControlProperties = new Dictionary<Control, Dictionary<string, object>>();
		PropertyBag mPropertyBag;
		PropertyBag mAcceptPropertyBag;
		UserAssistent mUA;
		DialogExecContext mExecContext;
		ToolTip mToolTip;
		bool mInitialized;
		bool mBackgroundTask;
		volatile bool mTaskRunning;
		internal WizardDialog mWizard;
		internal bool mInClosing;
		protected int InSetControl;

		public Dialog()
		{
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
		}

		#region Hooks for the dialogs

		public virtual void InitLocalizedStrings()
		{
		}

		/// <summary>The base loads each bound or "savevalue" control: bag value, else saved value, else default.</summary>
		protected virtual void OnDialogInit(EventArgs e)
		{
			LoadControls();
		}

		protected virtual void OnDialogVisible(EventArgs e)
		{
		}

		protected virtual void OnDialogActivated(EventArgs e)
		{
		}

		/// <summary>True when handled. The base handles the cancel button (the Form's, or one named mCancel).</summary>
		protected virtual bool OnControlClicked(Control c)
		{
			if (c == null || c != CancelControl)
				return false;
			if (mTaskRunning)
			{
				UserAborted = true;
				c.Enabled = false;
			}
			else
			{
				CloseDialog(DialogResult.Cancel);
			}
			return true;
		}

		protected virtual void OnUpdateUI(Control c)
		{
		}

		protected virtual void OnValidateInput(CancelEventArgs e)
		{
		}

		protected virtual void OnSelectedIndexChanged(Control c)
		{
			UpdateUI(c);
		}

		/// <summary>Runs when the dialog closes with OK; the base saves the "savevalue" controls.</summary>
		protected virtual void OnAcceptInput(EventArgs e)
		{
			SaveValues();
		}

		/// <summary>Runs when the dialog closes any other way; e.Cancel keeps it open.</summary>
		protected virtual void OnCancelDialog(CancelEventArgs e)
		{
		}

		/// <summary>The value of a control when nothing is held for it; null leaves it as designed.</summary>
		public virtual object GetDefaultValue(Control c)
		{
			return null;
		}

		public virtual void UpdateUI(Control c)
		{
			OnUpdateUI(c);
		}

		public void UpdateUI()
		{
			UpdateUI(null);
		}

		/// <summary>UpdateUI on this dialog and on every initialised page below it.</summary>
		public void UpdateUITree(Control c)
		{
			UpdateUI(c);
			foreach (Dialog page in OtherPages())
				page.UpdateUI(c);
		}

		#endregion

		#region Properties

		public bool PreviewMode { get { return false; } }

		/// <summary>The wizard hosting this page; a wizard's own is itself.</summary>
		public WizardDialog WizardDialog { get { return mWizard ?? this as WizardDialog; } }

		public Dialog RootDialog { get { return mWizard != null ? mWizard.RootDialog : this; } }

		/// <summary>A page without a bag of its own uses its wizard's.</summary>
		public PropertyBag PropertyBag
		{
			get { return mPropertyBag ?? (mWizard != null ? mWizard.PropertyBag : null); }
			set { mPropertyBag = value; }
		}

		public PropertyBag AcceptPropertyBag
		{
			get { return mAcceptPropertyBag ?? PropertyBag; }
			set { mAcceptPropertyBag = value; }
		}

		public string HelpSystemCSHID { get; set; }

		public UserAssistent UA { get { return mUA ?? (mUA = new UserAssistent(this)); } }

		/// <summary>Shows what an importer reports in this dialog's output control and progress bars.</summary>
		public ExecContext ExecContext { get { return mExecContext ?? (mExecContext = new DialogExecContext(this)); } }

		public virtual IOutputControl OutputControl { get { return null; } }
		public virtual ProgressBar ProgressBar { get { return null; } }
		public virtual ProgressBar ProgressBar2 { get { return null; } }

		Control CancelControl
		{
			get { return CancelButton as Control ?? OwnControls(this).FirstOrDefault(x => x is Button && x.Name == "mCancel"); }
		}

		#endregion

		#region Life cycle

		/// <summary>Shows the dialog modally, owned by the owner's window when there is one.</summary>
		public virtual DialogResult Run(Control owner)
		{
			InitDialog();
			return owner != null ? ShowDialog(owner) : ShowDialog();
		}

		internal void InitDialog()
		{
			if (mInitialized)
				return;
			mInitialized = true;
			InitLocalizedStrings();
			HookControls();
			InSetControl++;
			try
			{
				OnDialogInit(EventArgs.Empty);
			}
			finally
			{
				InSetControl--;
			}
		}

		internal bool IsInitialized { get { return mInitialized; } }

		/// <summary>Makes the dialog visible (a page inside its wizard), then OnDialogVisible and OnDialogActivated.</summary>
		internal void ShowDialogPage()
		{
			InSetControl++;
			try
			{
				if (mWizard != null)
				{
					Visible = true;
					BringToFront();
				}
				OnDialogVisible(EventArgs.Empty);
				OnDialogActivated(EventArgs.Empty);
			}
			finally
			{
				InSetControl--;
			}
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			if (mWizard == null)
				OnShownAsDialog();
		}

		internal virtual void OnShownAsDialog()
		{
			ShowDialogPage();
			UpdateUI(null);
			if (mBackgroundTask)
				StartBackgroundTask();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			base.OnFormClosing(e);
			if (e.Cancel || mWizard != null)
				return;
			if (mTaskRunning)
			{
				// A running task is asked to stop; the window stays until it has.
				e.Cancel = true;
				UserAborted = true;
				EnableCancelButton(false);
				return;
			}
			if (DialogResult == DialogResult.OK)
			{
				OnAcceptInput(EventArgs.Empty);
				return;
			}
			CancelEventArgs args = new CancelEventArgs();
			mInClosing = true;
			try
			{
				OnCancelDialog(args);
			}
			finally
			{
				mInClosing = false;
			}
			e.Cancel = args.Cancel;
		}

		protected void CloseDialog(DialogResult result)
		{
			DialogResult = result;
			if (!Modal)
				Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && mToolTip != null)
				mToolTip.Dispose();
			base.Dispose(disposing);
		}

		#endregion

		#region Events of the controls

		/// <summary>The dialog's controls, nested ones too, but not those of pages inside it.</summary>
		internal static IEnumerable<Control> OwnControls(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				if (c is Dialog)
					continue;
				yield return c;
				if (c is DataGridView)
					continue;
				foreach (Control child in OwnControls(c))
					yield return child;
			}
		}

		void HookControls()
		{
			foreach (Control c in OwnControls(this).ToList())
			{
				if (c is QuickHelpFlatButton)
					continue;
				if (c is ButtonBase)
					c.Click += ControlClick;
				if (c is CheckBox)
					((CheckBox)c).CheckedChanged += ValueChanged;
				else if (c is RadioButton)
					((RadioButton)c).CheckedChanged += ValueChanged;
				else if (c is TextBox)
					c.TextChanged += ValueChanged;
				else if (c is ComboBox)
					((ComboBox)c).SelectedIndexChanged += SelectionChanged;
				else if (c is DataGridView)
					((DataGridView)c).SelectionChanged += SelectionChanged;
			}
		}

		void ControlClick(object sender, EventArgs e)
		{
			OnControlClicked((Control)sender);
		}

		void ValueChanged(object sender, EventArgs e)
		{
			if (InSetControl == 0)
				UpdateUI((Control)sender);
		}

		void SelectionChanged(object sender, EventArgs e)
		{
			if (InSetControl == 0)
				OnSelectedIndexChanged((Control)sender);
		}

		internal void ForwardUpdateUI(Control c)
		{
			OnUpdateUI(c);
		}

		internal virtual IEnumerable<Dialog> OtherPages()
		{
			return Enumerable.Empty<Dialog>();
		}

		#endregion

		#region Binding

		/// <summary>"attribute_X" for a control named "sync_attribute_X", else null.</summary>
		protected DialogPropertyPath GetMappedSyncName(Control c)
		{
			return c.Name.StartsWith(SyncPrefix, StringComparison.Ordinal) ? new DialogPropertyPath(c.Name.Substring(SyncPrefix.Length)) : null;
		}

		/// <summary>A text box's text, a check or radio button's state, a grid's selected row's first cell's Tag (else Value).</summary>
		protected object GetControl(Control c)
		{
			if (c is CheckBox)
				return ((CheckBox)c).Checked;
			if (c is RadioButton)
				return ((RadioButton)c).Checked;
			DataGridView grid = c as DataGridView;
			if (grid != null)
			{
				DataGridViewRow row = grid.SelectedRows.Count > 0 ? grid.SelectedRows[0] : grid.SelectedCells.Count > 0 ? grid.SelectedCells[0].OwningRow : null;
				return row == null || row.Cells.Count == 0 ? null : row.Cells[0].Tag ?? row.Cells[0].Value;
			}
			ComboBox combo = c as ComboBox;
			if (combo != null)
				return combo.SelectedItem ?? combo.Text;
			return c.Text;
		}

		protected string GetControlString(Control c)
		{
			return Convert.ToString(GetControl(c));
		}

		/// <summary>Sets a control's value (for a grid: selects the row whose first cell holds it) without raising UpdateUI.</summary>
		protected void SetControl(Control c, object value)
		{
			InSetControl++;
			try
			{
				if (c is CheckBox)
					((CheckBox)c).Checked = ToBoolean(value);
				else if (c is RadioButton)
					((RadioButton)c).Checked = ToBoolean(value);
				else if (c is DataGridView)
					SelectRow((DataGridView)c, Convert.ToString(value));
				else if (c is ComboBox && ((ComboBox)c).Items.Contains(value))
					((ComboBox)c).SelectedItem = value;
				else
					c.Text = Convert.ToString(value);
			}
			finally
			{
				InSetControl--;
			}
		}

		static bool ToBoolean(object value)
		{
			bool result;
			return value is bool ? (bool)value : bool.TryParse(Convert.ToString(value), out result) && result;
		}

		static void SelectRow(DataGridView grid, string value)
		{
			grid.ClearSelection();
			foreach (DataGridViewRow row in grid.Rows)
			{
				DataGridViewCell cell = row.Cells.Count > 0 ? row.Cells[0] : null;
				if (cell != null && Convert.ToString(cell.Tag ?? cell.Value).EqualsIgnoreCase(value))
				{
					grid.CurrentCell = cell;
					row.Selected = true;
					return;
				}
			}
		}

		protected void SetControlProperty(Control c, string property, object value)
		{
			Dictionary<string, object> properties;
			if (!mControlProperties.TryGetValue(c, out properties))
				mControlProperties[c] = properties = new Dictionary<string, object>();
			properties[property] = value;
		}

		bool IsSaved(Control c)
		{
			Dictionary<string, object> properties;
			object value;
			return mControlProperties.TryGetValue(c, out properties) && properties.TryGetValue(SaveValue, out value) && ToBoolean(value);
		}

		string SaveKey(Control c)
		{
			return GetType().Name + "." + c.Name;
		}

		/// <summary>The bound controls whose values this dialog saves to a bag.</summary>
		internal virtual IEnumerable<Control> BoundControls()
		{
			return OwnControls(this).Where(x => GetMappedSyncName(x) != null);
		}

		void LoadControls()
		{
			PropertyBag bag = PropertyBag;
			foreach (Control c in OwnControls(this))
			{
				DialogPropertyPath path = GetMappedSyncName(c);
				bool saved = IsSaved(c);
				if (path != null && bag != null && bag.Contains(path.Path))
				{
					SetControl(c, bag[path]);
				}
				else if (path != null || saved)
				{
					object value = (saved ? Registry.GetString(SaveKey(c), null) : null) ?? GetDefaultValue(c);
					if (value != null)
						SetControl(c, value);
				}
			}
		}

		/// <summary>Sets each bound control whose value the bag holds.</summary>
		protected void LoadFromPropertyBag(PropertyBag bag)
		{
			foreach (Control c in BoundControls())
			{
				DialogPropertyPath path = GetMappedSyncName(c);
				if (bag.Contains(path.Path))
					SetControl(c, bag[path]);
			}
		}

		/// <summary>Stores each bound control's value; a grid without a selection stores nothing.</summary>
		public void SaveToPropertyBag(PropertyBag bag)
		{
			foreach (Control c in BoundControls())
			{
				object value = GetControl(c);
				if (value != null)
					bag[GetMappedSyncName(c)] = value;
			}
		}

		/// <summary>Remembers the "savevalue" controls' values for the next run.</summary>
		internal virtual void SaveValues()
		{
			foreach (Control c in OwnControls(this).Where(IsSaved))
			{
				object value = GetControl(c);
				if (value != null)
					Registry.Set(SaveKey(c), Convert.ToString(value));
			}
		}

		protected void AddList(DataGridView grid, StringList items, bool replace)
		{
			InSetControl++;
			try
			{
				if (replace)
					grid.Rows.Clear();
				foreach (string item in items)
					grid.Rows.Add(item);
			}
			finally
			{
				InSetControl--;
			}
		}

		/// <summary>The first column's values.</summary>
		protected StringList GetList(DataGridView grid)
		{
			StringList list = new StringList();
			foreach (DataGridViewRow row in grid.Rows)
			{
				if (!row.IsNewRow && row.Cells[0].Value != null)
					list.Add(row.Cells[0].Value.ToString());
			}
			return list;
		}

		#endregion

		#region Validation

		public bool ValidateInput()
		{
			CancelEventArgs e = new CancelEventArgs();
			OnValidateInput(e);
			return !e.Cancel;
		}

		protected bool ValidateExistingFile(Control c, string label)
		{
			string path = c.Text.Trim();
			if (path.Length == 0)
				return ValidationError(c, "{0}: please enter a file.", label);
			if (!new Url(path).DoesFileExist())
				return ValidationError(c, "{0}: the file \"{1}\" does not exist.", label, path);
			return true;
		}

		protected bool ValidateFileName(Control c, string label, bool allowEmpty)
		{
			string name = c.Text.Trim();
			if (name.Length == 0)
				return allowEmpty || ValidationError(c, "{0}: please enter a name.", label);
			if (name.IndexOfAny(InvalidNameChars) >= 0 || name.Any(char.IsControl) || name.EndsWith("."))
				return ValidationError(c, "{0}: \"{1}\" is not a valid name. A name cannot contain any of \\ / : * ? \" < > | nor end with a dot.", label, name);
			return true;
		}

		protected bool ValidatePath(Control c, string label, bool allowEmpty)
		{
			string path = c.Text.Trim();
			if (path.Length == 0)
				return allowEmpty || ValidationError(c, "{0}: please enter a folder.", label);
			if (!IsValidPath(path))
				return ValidationError(c, "{0}: \"{1}\" is not a valid full folder path.", label, path);
			return true;
		}

		static bool IsValidPath(string path)
		{
			if (path.IndexOfAny(InvalidPathChars) >= 0 || path.Any(char.IsControl))
				return false;
			string local = new Url(path).ToFileSystemPath();
			try
			{
				return Path.IsPathRooted(local) && Path.GetFullPath(local).Length > 0;
			}
			catch (Exception)
			{
				return false;
			}
		}

		bool ValidationError(Control c, string format, params object[] args)
		{
			UA.ReportException(string.Format(format, args));
			ShowValidationError(c);
			return false;
		}

		/// <summary>Puts the focus on the control in error and selects its text.</summary>
		protected void ShowValidationError(Control c)
		{
			c.Focus();
			TextBox box = c as TextBox;
			if (box != null)
				box.SelectAll();
		}

		/// <summary>
		/// Gives the name box a name that is free in the folder box's folder (or the default folder when that
		/// box holds no valid path): the name without its trailing digits, plus the first free number.
		/// </summary>
		protected void GenerateAndSetUniqueFile(Control nameControl, Control folderControl, IUrl defaultFolder)
		{
			string folderText = folderControl.Text.Trim();
			IUrl folder = folderText.Length > 0 && IsValidPath(folderText) ? new Url(folderText) : defaultFolder;
			string name = nameControl.Text.Trim();
			string stem = name.TrimEnd("0123456789".ToCharArray());
			if (stem.Length == 0)
				stem = name;
			for (int i = 1; ; i++)
			{
				IUrl candidate = folder.AddFile(stem + i);
				if (!candidate.DoesFileExist() && !candidate.DoesDirectoryExist())
				{
					nameControl.Text = stem + i;
					return;
				}
			}
		}

		#endregion

		#region Helpers for the dialogs

		protected void EnableOkButton(bool enable)
		{
			Control ok = AcceptButton as Control;
			if (ok != null)
				ok.Enabled = enable;
		}

		protected void SetToolTip(Control c, string text)
		{
			if (mToolTip == null)
				mToolTip = new ToolTip();
			mToolTip.SetToolTip(c, text);
		}

		/// <summary>A quick-help button placed beside the control (to its right for AnchorStyles.Right).</summary>
		protected QuickHelpFlatButton CreateQuickHelpButton(Control anchorTo, AnchorStyles anchor, string helpText, QuickHelpIcon icon)
		{
			QuickHelpFlatButton button = new QuickHelpFlatButton();
			button.HelpText = helpText;
			int x = anchor == AnchorStyles.Left ? anchorTo.Left - button.Width - 4 : anchorTo.Right + 4;
			button.Location = new Point(x, anchorTo.Top + (anchorTo.Height - button.Height) / 2);
			button.Anchor = anchorTo.Anchor;
			anchorTo.Parent.Controls.Add(button);
			return button;
		}

		/// <summary>The folder the user picks (a folder URL), or null when the user cancels.</summary>
		public static IUrl SelectFolder(Control owner, string title)
		{
			using (FolderBrowserDialog dialog = new FolderBrowserDialog())
			{
				dialog.Description = title;
				dialog.ShowNewFolderButton = true;
				if (RunCommonDialog(dialog, owner) != DialogResult.OK || string.IsNullOrEmpty(dialog.SelectedPath))
					return null;
				return new Url(dialog.SelectedPath.TrimEnd('/', '\\') + "/");
			}
		}

		internal static DialogResult RunCommonDialog(CommonDialog dialog, Control owner)
		{
			Func<CommonDialog, IWin32Window, DialogResult> handler = CommonDialogHandler;
			if (handler != null)
				return handler(dialog, owner);
			return owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
		}

		public static string FormatColor(Color color)
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
		}

		/// <summary>Adds a line to a tab of the output control; nothing when the dialog has none.</summary>
		public void Log(string tab, string message)
		{
			IOutputControl output = OutputControl;
			if (output != null)
				output.Log(tab, message);
		}

		#endregion

		#region Background task

		/// <summary>When set, the task (OnBackgroundTaskAsync) runs on a worker thread once the dialog is shown.</summary>
		public bool EnableBackgroundTask
		{
			set { mBackgroundTask = value; }
		}

		protected virtual Task OnBackgroundTaskAsync()
		{
			return Task.CompletedTask;
		}

		/// <summary>Runs on the window's thread once the task has ended.</summary>
		protected virtual Task OnBackgroundTaskFinishedAsync()
		{
			return Task.CompletedTask;
		}

		/// <summary>Set by the cancel button while the task runs; it is the ExecContext's Aborted flag.</summary>
		public bool UserAborted
		{
			get { return ExecContext.Aborted; }
			set { ExecContext.Aborted = value; }
		}

		public bool Aborted
		{
			get { return ExecContext.Aborted; }
		}

		void StartBackgroundTask()
		{
			if (mExecContext == null)
				mExecContext = new DialogExecContext(this);
			mTaskRunning = true;
			Task.Run(() => OnBackgroundTaskAsync()).ContinueWith(task => BeginInvoke(new Action<Task>(EndBackgroundTask), task));
		}

		void EndBackgroundTask(Task task)
		{
			mTaskRunning = false;
			if (task.IsFaulted)
				UA.ReportException(task.Exception.GetBaseException().Message);
			Task finished = OnBackgroundTaskFinishedAsync();
			if (finished.IsCompleted)
				finished.GetAwaiter().GetResult();
		}

		protected void MakeCancelButtonCloseButton()
		{
			Control cancel = CancelControl;
			if (cancel != null)
				cancel.Text = StringManager.Get(typeof(Dialog), 1, "Close");
		}

		protected void EnableCancelButton(bool enable)
		{
			Control cancel = CancelControl;
			if (cancel != null)
				cancel.Enabled = enable;
		}

		public void SetProgress(int value, int max)
		{
			SetBar(ProgressBar, value, max);
		}

		public void SetProgress2(int value, int max)
		{
			SetBar(ProgressBar2, value, max);
		}

		/// <summary>Sets a bar's maximum, then its value held within 0..maximum.</summary>
		internal static void SetBar(ProgressBar bar, int value, int max)
		{
			if (bar == null)
				return;
			max = Math.Max(max, 0);
			bar.Value = bar.Minimum;
			bar.Minimum = 0;
			bar.Maximum = max;
			bar.Value = Math.Min(Math.Max(value, 0), max);
		}

		internal static void StepBar(ProgressBar bar)
		{
			if (bar != null && bar.Value < bar.Maximum)
				bar.Value++;
		}

		#endregion
	}

	/// <summary>A dialog's ExecContext: log lines, error rows and both bars, marshalled to the window.</summary>
	class DialogExecContext : ExecContext
	{
		readonly Dialog mDialog;

		public DialogExecContext(Dialog dialog)
		{
			mDialog = dialog;
		}

		public override void LogStandard(string message)
		{
			if (mDialog.OutputControl == null)
				base.LogStandard(message);
			else
				OnWindow(() => mDialog.Log("Output", message));
		}

		public override void LogException(LogEntry entry)
		{
			IOutputControl output = mDialog.OutputControl;
			if (output == null)
				base.LogException(entry);
			else
				OnWindow(() => output.LogException(entry));
		}

		public override void SetProgress(int value, int max)
		{
			OnWindow(() => Dialog.SetBar(mDialog.ProgressBar, value, max));
		}

		public override void IncProgress()
		{
			OnWindow(() => Dialog.StepBar(mDialog.ProgressBar));
		}

		public override void SetProgress2(int value, int max)
		{
			OnWindow(() => Dialog.SetBar(mDialog.ProgressBar2, value, max));
		}

		public override void IncProgress2()
		{
			OnWindow(() => Dialog.StepBar(mDialog.ProgressBar2));
		}

		/// <summary>Runs the action on the window's thread and waits for it, so log and rows keep their order.</summary>
		void OnWindow(Action action)
		{
			if (mDialog.InvokeRequired)
				mDialog.Invoke(action);
			else
				action();
		}
	}
}
