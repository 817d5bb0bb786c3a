// Stand-in for the host framework's message boxes, the user's settings store and saved logs
// (TELTATRO.CoreKit).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml.Linq;

namespace TELTATRO.CoreKit
{
	/// <summary>
	/// Message boxes, owned by the given window or by the last one open. Safe from any thread: the box is
	/// shown on the owner's thread.
	/// </summary>
	public class UserAssistent
	{
		/// <summary>Answers the boxes instead of showing them (text, buttons → answer); for tests.</summary>
		public static Func<string, MessageBoxButtons, DialogResult> Responder;

		readonly Control mOwner;
		string mMessage = "";

		public UserAssistent()
		{
		}

		public UserAssistent(Control owner)
		{
			mOwner = owner;
		}

		/// <summary>Sets the message the next ConfirmOK or ReportException() shows.</summary>
		public void Format(string format, params object[] args)
		{
			mMessage = args.Length == 0 ? format : string.Format(format, args);
		}

		public void ConfirmOK()
		{
			Show(mMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
		}

		public bool ConfirmYesNo(string message)
		{
			return Show(message, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public void ReportException()
		{
			Show(mMessage, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		public void ReportException(string message)
		{
			Show(message, MessageBoxButtons.OK, MessageBoxIcon.Error);
		}

		DialogResult Show(string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			Control owner = mOwner ?? LastOpenForm();
			if (owner != null && owner.IsHandleCreated && owner.InvokeRequired)
				return (DialogResult)owner.Invoke(new Func<DialogResult>(() => ShowHere(owner, text, buttons, icon)));
			return ShowHere(owner, text, buttons, icon);
		}

		static DialogResult ShowHere(Control owner, string text, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			Func<string, MessageBoxButtons, DialogResult> responder = Responder;
			if (responder != null)
				return responder(text, buttons);
			Form form = owner == null ? null : owner.TopLevelControl as Form;
			string caption = form != null ? form.Text : Application.ProductName;
			return form != null && form.Visible ? MessageBox.Show(form, text, caption, buttons, icon) : MessageBox.Show(text, caption, buttons, icon);
		}

		static Control LastOpenForm()
		{
			try
			{
				return Application.OpenForms.Cast<Form>().LastOrDefault(x => x.IsHandleCreated && x.Visible && x.TopLevel);
			}
			catch (InvalidOperationException)
			{
				return null;
			}
		}
	}

	/// <summary>
	/// The user's settings: named strings kept in an XML file under the user's application-data folder.
	/// FileName may point elsewhere (tests do).
	/// </summary>
	public static class Registry
	{
		static readonly object sLock = new object();

		public static string FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TELTATRO", "Settings.xml");

		public static string GetString(string name, string defaultValue)
		{
			lock (sLock)
			{
				XElement setting = Find(Load(), name);
				return setting != null ? setting.Value : defaultValue;
			}
		}

		public static void Set(string name, string value)
		{
			lock (sLock)
			{
				XDocument document = Load();
				XElement setting = Find(document, name);
				if (setting == null)
					document.Root.Add(setting = new XElement("Setting", new XAttribute("Name", name)));
				setting.Value = value ?? "";
				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
				document.Save(FileName);
			}
		}

		static XDocument Load()
		{
			return File.Exists(FileName) ? XDocument.Load(FileName) : new XDocument(new XElement("Settings"));
		}

		static XElement Find(XDocument document, string name)
		{
			return document.Root.Elements("Setting").FirstOrDefault(x => (string)x.Attribute("Name") == name);
		}
	}

	/// <summary>A saved log: description, date, the output lines and the error entries, as text.</summary>
	public class LogFile
	{
		public static string Extension { get { return "log"; } }

		public DateTime Date { get; set; }
		public string Description { get; set; }
		internal List<string> Lines { get; } = new List<string>();
		internal List<LogEntry> Entries { get; } = new List<LogEntry>();

		/// <summary>Writes the log, creating its folder; a failure is reported through ua and gives false.</summary>
		public bool TrySaveWithUI(IUrl url, UserAssistent ua)
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine(Description);
			text.AppendLine(Date.ToString("F"));
			text.AppendLine();
			text.AppendLine("Output:");
			foreach (string line in Lines)
				text.AppendLine("  " + line);
			text.AppendLine();
			text.AppendLine(string.Format("Errors ({0}):", Entries.Count));
			foreach (LogEntry entry in Entries)
				text.AppendLine("  " + entry);
			try
			{
				global::TELTATRO.FileSystem.Shared.WriteToDisk(text.ToString(), url);
				return true;
			}
			catch (Exception ex)
			{
				ua.ReportException(string.Format("Unable to save the log file \"{0}\": {1}", url.ToFileSystemPath(), ex.Message));
				return false;
			}
		}
	}
}
