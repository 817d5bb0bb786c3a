// Stand-in for the host framework's wizard (TELTATRO.AppKit): named pages shown one at a time inside the
// wizard, Back/Next/Finish/Cancel, page history, and the editor that called it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace TELTATRO.AppKit
{
	/// <summary>
	/// A wizard of Dialog pages sharing its PropertyBag. The first page added is shown first; it is
	/// initialised before the wizard shows, the others when first reached. Next validates the page, saves
	/// its bound and "savevalue" controls, and shows the page named by the last SetNextPage. Finish is the
	/// AcceptButton: it goes to OnControlClicked, then RunFinishAsync.
	/// </summary>
	public class WizardDialog : Dialog
	{
		readonly Dictionary<string, Dialog> mPages = new Dictionary<string, Dialog>();
		readonly List<Dialog> mPageOrder = new List<Dialog>();
		readonly Stack<Dialog> mHistory = new Stack<Dialog>();
		readonly Label mHeading = new Label();
		readonly Label mSubheading = new Label();
		readonly Panel mPageArea = new Panel();
		readonly CheckBox mShowCheckBox = new CheckBox();
		readonly Button mBack = new Button();
		readonly Button mNext = new Button();
		readonly Button mFinish = new Button();
		readonly Button mCancel = new Button();
		Dialog mCurrent;
		string mNextPage;
		bool mGoingBack;
		Control mCaller;

		public WizardDialog()
		{
			Panel header = new Panel();
			header.Dock = DockStyle.Top;
			header.Height = 58;
			header.BackColor = SystemColors.Window;
			mHeading.AutoSize = true;
			mHeading.Location = new Point(12, 10);
			mHeading.Font = new Font(Font, FontStyle.Bold);
			mSubheading.AutoSize = true;
			mSubheading.Location = new Point(24, 33);
			header.Controls.Add(mHeading);
			header.Controls.Add(mSubheading);

			Panel footer = new Panel();
			footer.Dock = DockStyle.Bottom;
			footer.Size = new Size(680, 46);
			mShowCheckBox.AutoSize = true;
			mShowCheckBox.Location = new Point(12, 14);
			mShowCheckBox.Name = "mShowCheckBox";
			mShowCheckBox.Text = "Show this wizard";
			footer.Controls.Add(mShowCheckBox);
			AddButton(footer, mBack, "mBack", "< Back", 4);
			AddButton(footer, mNext, "mNext", "Next >", 3);
			AddButton(footer, mFinish, "mFinish", "Finish", 2);
			AddButton(footer, mCancel, "mCancel", "Cancel", 1);

			mPageArea.Dock = DockStyle.Fill;
			Controls.Add(mPageArea);
			Controls.Add(header);
			Controls.Add(footer);
			mPageArea.BringToFront();
			AcceptButton = mFinish;
			CancelButton = mCancel;
			mFinish.Enabled = false;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ClientSize = new Size(680, 500);
		}

		static void AddButton(Panel footer, Button button, string name, string text, int fromRight)
		{
			button.Name = name;
			button.Text = text;
			button.Size = new Size(80, 25);
			button.Location = new Point(680 - fromRight * 88, 11);
			button.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			footer.Controls.Add(button);
		}

		#region Properties

		public CheckBox ShowCheckBox { get { return mShowCheckBox; } }

		public string WizardHeading
		{
			get { return mHeading.Text; }
			set { mHeading.Text = value; }
		}

		public string WizardSubheading
		{
			get { return mSubheading.Text; }
			set { mSubheading.Text = value; }
		}

		/// <summary>The outermost wizard: this one unless it is a page of another.</summary>
		public WizardDialog ParentWizard { get { return mWizard != null ? mWizard.ParentWizard : this; } }

		/// <summary>The control given to Run: the window of the caller (may be null).</summary>
		public Control Caller { get { return mCaller; } }

		public bool IsGoingBack { get { return mGoingBack; } }
		public bool InClosing { get { return mInClosing; } }
		public Action FinishAction { get; set; }

		#endregion

		#region Pages and navigation

		public void AddPage(Dialog page, string name)
		{
			page.mWizard = this;
			page.TopLevel = false;
			page.FormBorderStyle = FormBorderStyle.None;
			page.Dock = DockStyle.Fill;
			page.Visible = false;
			mPageArea.Controls.Add(page);
			mPages.Add(name, page);
			mPageOrder.Add(page);
		}

		/// <summary>The page Next goes to; null disables Next.</summary>
		public void SetNextPage(string pageName)
		{
			if (pageName != null && !mPages.ContainsKey(pageName))
				throw new ArgumentException("No wizard page named " + pageName, "pageName");
			mNextPage = pageName;
		}

		public void ClearPageHistory()
		{
			mHistory.Clear();
		}

		public override DialogResult Run(Control owner)
		{
			mCaller = owner;
			InitDialog();
			if (mCurrent == null && mPageOrder.Count > 0)
				ActivatePage(mPageOrder[0]);
			return base.Run(owner);
		}

		internal override void OnShownAsDialog()
		{
			ShowDialogPage();
			if (mCurrent != null)
				ShowPage(mCurrent, null);
			UpdateUI(null);
		}

		void ActivatePage(Dialog page)
		{
			Dialog old = mCurrent;
			mCurrent = page;
			page.InitDialog();
			if (Visible)
				ShowPage(page, old);
		}

		void ShowPage(Dialog page, Dialog old)
		{
			if (old != null && old != page)
				old.Visible = false;
			page.ShowDialogPage();
			UpdateUI(null);
		}

		void GoNext()
		{
			if (mCurrent == null || mNextPage == null || !mCurrent.ValidateInput())
				return;
			Dialog next = mPages[mNextPage];
			mCurrent.SaveToPropertyBag(PropertyBag);
			mCurrent.SaveValues();
			mHistory.Push(mCurrent);
			ActivatePage(next);
		}

		void GoBack()
		{
			if (mHistory.Count == 0)
				return;
			mGoingBack = true;
			try
			{
				if (!mCurrent.ValidateInput())
					return;
			}
			finally
			{
				mGoingBack = false;
			}
			mCurrent.SaveToPropertyBag(PropertyBag);
			ActivatePage(mHistory.Pop());
		}

		protected override bool OnControlClicked(Control c)
		{
			if (c == mNext)
				GoNext();
			else if (c == mBack)
				GoBack();
			else if (c == AcceptButton)
				RunFinishAsync(c);
			else
				return base.OnControlClicked(c);
			return true;
		}

		/// <summary>Validates the page, saves into AcceptPropertyBag, runs FinishAction and closes with OK.</summary>
		public virtual Task RunFinishAsync(Control c)
		{
			if (ValidateInput())
			{
				SaveToPropertyBag(AcceptPropertyBag);
				if (FinishAction != null)
					FinishAction();
				CloseDialog(DialogResult.OK);
			}
			return Task.CompletedTask;
		}

		/// <summary>The host editor that opened the wizard: the caller or a parent of it; null when none is.</summary>
		public IEditor FindCallerEditor()
		{
			for (Control c = ParentWizard.mCaller; c != null; c = c.Parent)
			{
				IEditor editor = c as IEditor;
				if (editor != null)
					return editor;
			}
			return null;
		}

		#endregion

		#region The current page stands for the wizard

		/// <summary>Back and Next follow the history and the next page; then the current page updates.</summary>
		protected override void OnUpdateUI(Control c)
		{
			base.OnUpdateUI(c);
			mBack.Enabled = mHistory.Count > 0;
			mNext.Enabled = mNextPage != null;
			if (mCurrent != null)
				mCurrent.ForwardUpdateUI(c);
		}

		protected override void OnValidateInput(CancelEventArgs e)
		{
			base.OnValidateInput(e);
			if (mCurrent != null && !mCurrent.ValidateInput())
				e.Cancel = true;
		}

		internal override IEnumerable<Control> BoundControls()
		{
			IEnumerable<Control> own = base.BoundControls();
			return mCurrent == null ? own : own.Concat(mCurrent.BoundControls());
		}

		internal override void SaveValues()
		{
			base.SaveValues();
			if (mCurrent != null)
				mCurrent.SaveValues();
		}

		internal override IEnumerable<Dialog> OtherPages()
		{
			return mPageOrder.Where(x => x != mCurrent && x.IsInitialized);
		}

		#endregion
	}
}
