// Stand-in for the host's markup validator (TELTATRO.HtmlMarkupValidatorKit): SKELETON, to be filled.
using System;
using TELTATRO.CoreKit;

namespace TELTATRO.HtmlMarkupValidatorKit
{
	public class MarkupValidatorSettings
	{
		public bool Formatted { set { throw new NotImplementedException(); } }
	}

	public class MarkupValidator
	{
		public MarkupValidatorSettings Settings { get { throw new NotImplementedException(); } }
		public ExecContext ExecContext { set { throw new NotImplementedException(); } }
		public IUrl PreviewFileFix(IUrl file) { throw new NotImplementedException(); }
	}
}
