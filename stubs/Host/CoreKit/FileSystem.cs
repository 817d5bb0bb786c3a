// Stand-in for the host framework's file-system service (root namespace TELTATRO, beside the
// namespace TELTATRO.CoreKit.FileSystem). Every writer creates the folders it needs; the Try*
// members return false instead of throwing.
using System;
using System.IO;
using System.Text;
using TELTATRO.CoreKit;

namespace TELTATRO
{
	public enum DeleteOldAction { Never }
	public enum ReadOnlyAction { Unchange }

	public class FileSystem
	{
		static readonly FileSystem sShared = new FileSystem();

		public static FileSystem Shared { get { return sShared; } }

		static string PathOf(IUrl url)
		{
			return url.ToFileSystemPath();
		}

		static void CreateParent(IUrl url)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(PathOf(url))));
		}

		/// <summary>The whole file as text; the encoding is detected from its byte order mark.</summary>
		public string ReadStringFromDisk(IUrl url)
		{
			return File.ReadAllText(PathOf(url));
		}

		public void WriteToDisk(string contents, IUrl url)
		{
			CreateParent(url);
			File.WriteAllText(PathOf(url), contents);
		}

		public bool TryWriteToDisk(string contents, IUrl url)
		{
			return Try(() => WriteToDisk(contents, url));
		}

		/// <summary>Writes the text of the source file to the target under the target's own name.</summary>
		public bool TryWriteToDisk(IUrl source, IUrl target, Encoding encoding)
		{
			return Try(() =>
			{
				string text = File.ReadAllText(PathOf(source), encoding);
				CreateParent(target);
				File.WriteAllText(PathOf(target), text, encoding);
			});
		}

		/// <summary>DeleteOldAction.Never keeps the source file; ReadOnlyAction.Unchange keeps the copy's attributes.</summary>
		public void CopyFile(IUrl source, IUrl target, DeleteOldAction deleteOld, ReadOnlyAction readOnly)
		{
			CreateParent(target);
			File.Copy(PathOf(source), PathOf(target), true);
		}

		public bool TryCopyFile(IUrl source, IUrl target)
		{
			return Try(() => CopyFile(source, target, DeleteOldAction.Never, ReadOnlyAction.Unchange));
		}

		public bool TrySetReadOnly(IUrl url, bool readOnly)
		{
			return Try(() =>
			{
				FileInfo info = new FileInfo(PathOf(url));
				info.IsReadOnly = readOnly;
			});
		}

		public void DeleteFile(IUrl url)
		{
			File.Delete(PathOf(url));
		}

		public bool TryDeleteFile(IUrl url)
		{
			return Try(() => DeleteFile(url));
		}

		public void CreateDirectory(IUrl url)
		{
			Directory.CreateDirectory(PathOf(url));
		}

		public bool DoesDirectoryExist(IUrl url)
		{
			return Directory.Exists(PathOf(url));
		}

		public void DeleteFolder(IUrl url)
		{
			Directory.Delete(PathOf(url), true);
		}

		public bool TryDeleteFolder(IUrl url)
		{
			return Try(() => DeleteFolder(url));
		}

		/// <summary>The files directly in the folder.</summary>
		public UrlList CollectFiles(IUrl folder)
		{
			UrlList files = new UrlList();
			if (folder.DoesDirectoryExist())
			{
				foreach (string file in Directory.GetFiles(PathOf(folder)))
					files.Add(new Url(file));
			}
			return files;
		}

		static bool Try(Action action)
		{
			try
			{
				action();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
