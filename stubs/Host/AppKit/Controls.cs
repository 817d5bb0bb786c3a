// Stand-in for the host framework's dialog controls (TELTATRO.AppKit): the quick-help button, the
// application's image lists, the grid, and the output window with its output log and errors tab.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using TELTATRO.CoreKit;

namespace TELTATRO.AppKit
{
	public enum QuickHelpIcon { Blue }

	/// <summary>A small "?" button beside a control; a click shows its help text.</summary>
	public class QuickHelpFlatButton : Button
	{
		public QuickHelpFlatButton()
		{
			Size = new Size(18, 18);
			TabStop = false;
			Cursor = Cursors.Hand;
		}

		public string HelpText { get; set; }
		public string HelpSystemCSHID { get; set; }

		/// <summary>A blue disc with a white "?".</summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(Parent != null ? Parent.BackColor : SystemColors.Control);
			e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
			e.Graphics.FillEllipse(Brushes.RoyalBlue, 0, 0, Width - 1, Height - 1);
			using (Font font = new Font(Font, FontStyle.Bold))
				TextRenderer.DrawText(e.Graphics, "?", font, ClientRectangle, Color.White, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
		}

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			if (!string.IsNullOrEmpty(HelpText))
			{
				UserAssistent ua = new UserAssistent(this);
				ua.Format(HelpText);
				ua.ConfirmOK();
			}
		}
	}

	/// <summary>Image lists made from image files of the application folder ("resources:" URLs).</summary>
	public class ExternalImageManager
	{
		static readonly ExternalImageManager sShared = new ExternalImageManager();
		readonly Dictionary<Url, ImageList> mLists = new Dictionary<Url, ImageList>();

		public static ExternalImageManager Shared { get { return sShared; } }

		/// <summary>A list holding the file's image as image 0; empty when the file is missing.</summary>
		public ImageList GetImageList(Url url)
		{
			ImageList list;
			if (!mLists.TryGetValue(url, out list))
			{
				list = new ImageList();
				list.ColorDepth = ColorDepth.Depth24Bit;
				if (url.DoesFileExist())
				{
					using (Bitmap image = new Bitmap(url.ToFileSystemPath()))
					{
						list.ImageSize = image.Size;
						list.Images.Add(new Bitmap(image));
					}
				}
				mLists[url] = list;
			}
			return list;
		}
	}

	public class DataGridViewEx : DataGridView
	{
	}

	/// <summary>Where a dialog's log lines and error entries are shown.</summary>
	public interface IOutputControl
	{
		void Log(string tab, string message);
		void LogException(LogEntry entry);
	}

	/// <summary>A tab holding a grid, one row per error entry.</summary>
	public class OutputTabPage : TabPage
	{
		readonly DataGridView mGrid = new DataGridView();
		readonly string mTitle;

		public OutputTabPage(string title) : base(title)
		{
			mTitle = title;
			Name = title;
			mGrid.Dock = DockStyle.Fill;
			mGrid.ReadOnly = true;
			mGrid.AllowUserToAddRows = false;
			mGrid.AllowUserToDeleteRows = false;
			mGrid.RowHeadersVisible = false;
			mGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
			mGrid.BackgroundColor = SystemColors.Window;
			mGrid.Columns.Add("Subsystem", "Subsystem");
			mGrid.Columns.Add("Message", "Message");
			mGrid.Columns.Add("File", "File");
			mGrid.Columns["Message"].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
			Controls.Add(mGrid);
		}

		public DataGridView DataGridView { get { return mGrid; } }

		internal void Add(LogEntry entry)
		{
			int row = mGrid.Rows.Add(entry.Subsystem, entry.Message, entry.File);
			mGrid.Rows[row].Tag = entry;
			Text = string.Format("{0} ({1})", mTitle, mGrid.Rows.Count);
		}
	}

	/// <summary>The "Output" tab (log lines) and the "Errors" tab (error entries).</summary>
	public class OutputTabControl : TabControl, IOutputControl
	{
		readonly TabPage mOutputPage = new TabPage("Output");
		readonly TextBox mOutputText = new TextBox();
		readonly OutputTabPage mErrorPage = new OutputTabPage("Errors");

		public OutputTabControl()
		{
			mOutputPage.Name = "Output";
			mOutputText.Multiline = true;
			mOutputText.ReadOnly = true;
			mOutputText.WordWrap = false;
			mOutputText.ScrollBars = ScrollBars.Both;
			mOutputText.BackColor = SystemColors.Window;
			mOutputText.Dock = DockStyle.Fill;
			mOutputPage.Controls.Add(mOutputText);
			TabPages.Add(mOutputPage);
			TabPages.Add(mErrorPage);
		}

		public OutputTabPage ErrorPage { get { return mErrorPage; } }

		/// <summary>Adds a line to the output log; safe from any thread.</summary>
		public void Log(string tab, string message)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<string, string>(Log), tab, message);
				return;
			}
			mOutputText.AppendText(message + Environment.NewLine);
		}

		/// <summary>Adds a row to the errors tab; safe from any thread.</summary>
		public void LogException(LogEntry entry)
		{
			if (InvokeRequired)
			{
				Invoke(new Action<LogEntry>(LogException), entry);
				return;
			}
			mErrorPage.Add(entry);
		}

		/// <summary>Copies the output lines and error entries into the log.</summary>
		public void WriteToFile(LogFile log)
		{
			foreach (string line in mOutputText.Lines)
			{
				if (line.Length > 0)
					log.Lines.Add(line);
			}
			foreach (DataGridViewRow row in mErrorPage.DataGridView.Rows)
				log.Entries.Add((LogEntry)row.Tag);
		}
	}
}
