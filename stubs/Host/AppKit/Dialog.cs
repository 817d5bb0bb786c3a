// Stand-in for the host framework's dialog base (TELTATRO.AppKit): SKELETON, to be filled.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public interface IEditor { void Open(Url url); }
	public interface IOutputControl { }

	public class DialogPropertyPath
	{
		public const char Delimiter = '/';
	}

	public class PropertyBag
	{
		public PropertyBag(char delimiter) { throw new NotImplementedException(); }
		public object this[string path] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public object this[DialogPropertyPath path] { set { throw new NotImplementedException(); } }
		public string GetString(string path) { throw new NotImplementedException(); }
		public bool GetBoolean(string path, bool defaultValue) { throw new NotImplementedException(); }
	}

	public enum QuickHelpIcon { Blue }

	public class QuickHelpFlatButton : Button
	{
		public string HelpText { set { throw new NotImplementedException(); } }
		public string HelpSystemCSHID { set { throw new NotImplementedException(); } }
	}

	public class ExternalImageManager
	{
		public static ExternalImageManager Shared { get { throw new NotImplementedException(); } }
		public ImageList GetImageList(Url url) { throw new NotImplementedException(); }
	}

	public class DataGridViewEx : DataGridView { }

	public class OutputTabPage : TabPage
	{
		public DataGridView DataGridView { get { throw new NotImplementedException(); } }
	}

	public class OutputTabControl : TabControl, IOutputControl
	{
		public void WriteToFile(LogFile log) { throw new NotImplementedException(); }
		public OutputTabPage ErrorPage { get { throw new NotImplementedException(); } }
	}

	public class Dialog : Form
	{
		public virtual void InitLocalizedStrings() { }
		protected virtual void OnDialogInit(EventArgs e) { }
		protected virtual void OnDialogVisible(EventArgs e) { }
		protected virtual void OnDialogActivated(EventArgs e) { }
		protected virtual bool OnControlClicked(Control c) { throw new NotImplementedException(); }
		protected virtual void OnUpdateUI(Control c) { }
		protected virtual void OnValidateInput(CancelEventArgs e) { }
		protected virtual void OnSelectedIndexChanged(Control c) { }
		protected virtual void OnAcceptInput(EventArgs e) { }
		protected virtual void OnCancelDialog(CancelEventArgs e) { }
		public virtual object GetDefaultValue(Control c) { return null; }
		public virtual void UpdateUI(Control c) { throw new NotImplementedException(); }
		public void UpdateUI() { UpdateUI(null); }
		public void UpdateUITree(Control c) { throw new NotImplementedException(); }
		public bool PreviewMode { get { return false; } }
		public WizardDialog WizardDialog { get { throw new NotImplementedException(); } }
		public Dialog RootDialog { get { throw new NotImplementedException(); } }
		public PropertyBag PropertyBag { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public PropertyBag AcceptPropertyBag { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		public string HelpSystemCSHID { set { throw new NotImplementedException(); } }
		public UserAssistent UA { get { throw new NotImplementedException(); } }
		public ExecContext ExecContext { get { throw new NotImplementedException(); } }
		protected int InSetControl;
		protected DialogPropertyPath GetMappedSyncName(Control c) { throw new NotImplementedException(); }
		protected object GetControl(Control c) { throw new NotImplementedException(); }
		protected string GetControlString(Control c) { throw new NotImplementedException(); }
		protected void SetControl(Control c, object value) { throw new NotImplementedException(); }
		protected void SetControlProperty(Control c, string property, object value) { throw new NotImplementedException(); }
		protected void LoadFromPropertyBag(PropertyBag bag) { throw new NotImplementedException(); }
		public void SaveToPropertyBag(PropertyBag bag) { throw new NotImplementedException(); }
		public bool ValidateInput() { throw new NotImplementedException(); }
		protected bool ValidateExistingFile(Control c, string label) { throw new NotImplementedException(); }
		protected bool ValidateFileName(Control c, string label, bool allowEmpty) { throw new NotImplementedException(); }
		protected bool ValidatePath(Control c, string label, bool allowEmpty) { throw new NotImplementedException(); }
		protected void ShowValidationError(Control c) { throw new NotImplementedException(); }
		protected void GenerateAndSetUniqueFile(Control nameControl, Control folderControl, IUrl defaultFolder) { throw new NotImplementedException(); }
		protected void AddList(DataGridView grid, StringList items, bool replace) { throw new NotImplementedException(); }
		protected StringList GetList(DataGridView grid) { throw new NotImplementedException(); }
		protected void EnableOkButton(bool enable) { throw new NotImplementedException(); }
		protected void SetToolTip(Control c, string text) { throw new NotImplementedException(); }
		protected QuickHelpFlatButton CreateQuickHelpButton(Control anchorTo, AnchorStyles anchor, string helpText, QuickHelpIcon icon) { throw new NotImplementedException(); }
		public static IUrl SelectFolder(Control owner, string title) { throw new NotImplementedException(); }
		public static string FormatColor(Color color) { return string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B); }
		public void Log(string tab, string message) { throw new NotImplementedException(); }
		public DialogResult Run(Control owner) { throw new NotImplementedException(); }
		public bool EnableBackgroundTask { set { throw new NotImplementedException(); } }
		protected virtual Task OnBackgroundTaskAsync() { throw new NotImplementedException(); }
		protected virtual Task OnBackgroundTaskFinishedAsync() { throw new NotImplementedException(); }
		public bool Aborted { get { throw new NotImplementedException(); } }
		public bool UserAborted { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
		protected void MakeCancelButtonCloseButton() { throw new NotImplementedException(); }
		protected void EnableCancelButton(bool enable) { throw new NotImplementedException(); }
		protected void CloseDialog(DialogResult result) { throw new NotImplementedException(); }
		public void SetProgress(int value, int max) { throw new NotImplementedException(); }
		public void SetProgress2(int value, int max) { throw new NotImplementedException(); }
		public virtual IOutputControl OutputControl { get { return null; } }
		public virtual ProgressBar ProgressBar { get { return null; } }
		public virtual ProgressBar ProgressBar2 { get { return null; } }
	}

	public class WizardDialog : Dialog
	{
		public CheckBox ShowCheckBox { get { throw new NotImplementedException(); } }
		public void AddPage(Dialog page, string name) { throw new NotImplementedException(); }
		public string WizardHeading { set { throw new NotImplementedException(); } }
		public string WizardSubheading { set { throw new NotImplementedException(); } }
		public WizardDialog ParentWizard { get { throw new NotImplementedException(); } }
		public Control Caller { get { throw new NotImplementedException(); } }
		public bool IsGoingBack { get { throw new NotImplementedException(); } }
		public bool InClosing { get { throw new NotImplementedException(); } }
		public void SetNextPage(string pageName) { throw new NotImplementedException(); }
		public void ClearPageHistory() { throw new NotImplementedException(); }
		public Action FinishAction { set { throw new NotImplementedException(); } }
		public virtual Task RunFinishAsync(Control c) { throw new NotImplementedException(); }
		public IEditor FindCallerEditor() { throw new NotImplementedException(); }
	}
}
