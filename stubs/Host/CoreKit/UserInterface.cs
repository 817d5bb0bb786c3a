// Stand-in for the host framework's message boxes, settings store and saved logs (TELTATRO.CoreKit): SKELETON, to be filled.
using System;

namespace TELTATRO.CoreKit
{
	public class UserAssistent
	{
		public void Format(string format, params object[] args) { throw new NotImplementedException(); }
		public void ConfirmOK() { throw new NotImplementedException(); }
		public bool ConfirmYesNo(string message) { throw new NotImplementedException(); }
		public void ReportException() { throw new NotImplementedException(); }
		public void ReportException(string message) { throw new NotImplementedException(); }
	}

	public static class Registry
	{
		public static string GetString(string name, string defaultValue) { throw new NotImplementedException(); }
		public static void Set(string name, string value) { throw new NotImplementedException(); }
	}

	public class LogFile
	{
		public static string Extension { get { throw new NotImplementedException(); } }
		public DateTime Date { set { throw new NotImplementedException(); } }
		public string Description { set { throw new NotImplementedException(); } }
		public bool TrySaveWithUI(IUrl url, UserAssistent ua) { throw new NotImplementedException(); }
	}
}
