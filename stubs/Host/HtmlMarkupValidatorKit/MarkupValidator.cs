// Stand-in for the host's markup validator (TELTATRO.HtmlMarkupValidatorKit), written from the plug-in's
// calls: a topic is read with the tolerant HTML parser and written to a new temporary file as XML.
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.HtmlMarkupValidatorKit
{
	public class MarkupValidatorSettings
	{
		/// <summary>Whether the markup is to be re-indented; the fix keeps whitespace as it is.</summary>
		public bool Formatted { get; set; }
	}

	public class MarkupValidator
	{
		readonly MarkupValidatorSettings mSettings = new MarkupValidatorSettings();

		public MarkupValidatorSettings Settings
		{
			get { return mSettings; }
		}

		public ExecContext ExecContext { get; set; }

		/// <summary>
		/// A well-formed copy of the topic in a new temporary file: named entities become characters,
		/// unclosed and void elements are closed, comments and whitespace are kept.
		/// </summary>
		public IUrl PreviewFileFix(IUrl file)
		{
			HtmlDocument document = new HtmlDocument();
			if (!document.TryLoad(file))
			{
				if (ExecContext != null)
					ExecContext.LogException(new LogEntry("Unable to read the topic for markup fixing") { File = file.ToFileSystemPath() });
				return file;
			}
			IUrl fixedFile = Url.GenerateTemporary(file.Extension.Length > 0 ? file.Extension : "htm");
			document.Save(fixedFile);
			return fixedFile;
		}
	}
}
