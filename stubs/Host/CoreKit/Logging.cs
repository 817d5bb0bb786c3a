// Stand-in for the host framework's logging and execution context (TELTATRO.CoreKit). The context
// carries an importer's log lines, progress and abort flag; a window subclasses it to show them.
using System;
using System.Diagnostics;
using System.Threading;

namespace TELTATRO.CoreKit
{
	public class LogEntry
	{
		public LogEntry()
		{
		}

		public LogEntry(string message)
		{
			Message = message;
		}

		public LogEntry(string format, params object[] args)
		{
			Message = string.Format(format, args);
		}

		public string Message { get; set; }
		public string Subsystem { get; set; }
		public string File { get; set; }

		public override string ToString()
		{
			return (Subsystem != null ? Subsystem + ": " : "") + Message + (File != null ? " (" + File + ")" : "");
		}
	}

	public class LogEntryException : Exception
	{
		public LogEntryException(LogEntry entry) : base(entry.Message)
		{
			LogEntry = entry;
		}

		public LogEntry LogEntry { get; private set; }
	}

	/// <summary>Where an import reports to. This base writes to the trace; a dialog shows it.</summary>
	public class ExecContext
	{
		int mAborted;

		public bool Aborted
		{
			get { return Volatile.Read(ref mAborted) != 0; }
			set { Volatile.Write(ref mAborted, value ? 1 : 0); }
		}

		public virtual void LogStandard(string message)
		{
			Trace.WriteLine(message);
		}

		public virtual void LogException(LogEntry entry)
		{
			Trace.WriteLine(entry.ToString());
		}

		public virtual void SetProgress(int value, int max)
		{
		}

		public virtual void IncProgress()
		{
		}

		public virtual void SetProgress2(int value, int max)
		{
		}

		public virtual void IncProgress2()
		{
		}
	}

	public static class GlobalVariables
	{
		public static bool Is64BitApplication { get { return Environment.Is64BitProcess; } }
	}

	public class GraphicsHelper
	{
		static readonly GraphicsHelper sShared = new GraphicsHelper();
		readonly Random mRandom = new Random();

		public static GraphicsHelper Shared { get { return sShared; } }

		/// <summary>An opaque colour (ARGB) that is none of the given ones.</summary>
		public int GenerateRandomColor(System.Collections.Generic.List<int> usedColors)
		{
			int color;
			do
			{
				color = unchecked((int)0xFF000000) | mRandom.Next(0x1000000);
			}
			while (usedColors.Contains(color));
			return color;
		}
	}
}
