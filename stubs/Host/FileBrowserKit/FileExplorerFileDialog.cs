// Stand-in for the host's file browser (TELTATRO.FileBrowserKit): SKELETON, to be filled.
using System;
using TELTATRO.AppKit;

namespace TELTATRO.FileBrowserKit
{
	public class FileExplorerFileDialog : Dialog
	{
		public string InitialDirectory { set { throw new NotImplementedException(); } }
		public string Filter { set { throw new NotImplementedException(); } }
		public string FileName { get { throw new NotImplementedException(); } }
	}
}
