// Stand-in for the host framework's URL type (TELTATRO.CoreKit), written from the plug-in's calls.
// A Url is a local path (absolute, root-relative or relative) with '/' separators, or an external
// URL kept as written. '\' and '/' are alike; a trailing '/' marks a folder. The "applanguage:" and
// "resources:" schemes resolve to the host's application folder (AppFolder beside this assembly).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace TELTATRO.CoreKit
{
	public enum UrlParseOptions { Default }

	public interface IUrl
	{
		string Name { get; }
		string NameWithoutExtension { get; }
		string Extension { get; }
		string NormalizedPlainPath { get; }
		bool DoesFileExist();
		bool DoesDirectoryExist();
		bool HasExtensionIn(string extensions);
		string ToFileSystemPath();
		string GetFileNameAndExtension();
		IUrl AddFile(string name);
		IUrl AddFolder(string name);
		IUrl ToFolder();
		IUrl RemoveExtension();
		IUrl AddExtension(string extension);
		IUrl ToRelative(IUrl target);
		IUrl ToRootFrom(IUrl root);
		bool IsPrefixOf(IUrl url);
		string ToKnownFolder();
		UrlList ToUrlList();
		Url ToUrl();
	}

	public class Url : IUrl
	{
		static readonly Regex SchemePattern = new Regex(@"^([A-Za-z][A-Za-z0-9+.\-]+):");

		/// <summary>The host's application folder, where "applanguage:" and "resources:" point.</summary>
		public static string ApplicationFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AppFolder");

		string mExternal;   // an external URL (http:, mailto: ...) kept as written
		string mPath = "";  // local path, '/' separated
		string mFragment = "";

		public object Tag { get; set; }

		public Url(string url)
		{
			Parse(url ?? "");
		}

		public Url(string url, UrlParseOptions options, UriKind kind) : this(url)
		{
		}

		public Url(IUrl url)
		{
			Url source = (Url)url;
			mExternal = source.mExternal;
			mPath = source.mPath;
			mFragment = source.mFragment;
		}

		public Url(IUrl baseUrl, string relative)
		{
			Url folder = (Url)baseUrl;
			mPath = Normalize(AsFolder(folder.mPath) + relative.Replace('\\', '/'));
		}

		Url()
		{
		}

		void Parse(string text)
		{
			Match scheme = SchemePattern.Match(text);
			if (scheme.Success)
			{
				string name = scheme.Groups[1].Value.ToLowerInvariant();
				string rest = text.Substring(scheme.Length);
				if (name == "applanguage" || name == "resources")
				{
					text = ApplicationFolder.Replace('\\', '/') + "/" + rest;
				}
				else if (name == "file")
				{
					text = Uri.UnescapeDataString(Regex.Replace(rest, "^/+", "/"));
				}
				else
				{
					mExternal = text;
					return;
				}
			}

			int hash = text.IndexOf('#');
			if (hash >= 0)
			{
				mFragment = text.Substring(hash);
				text = text.Substring(0, hash);
			}
			mPath = Normalize(text.Replace('\\', '/'));
		}

		/// <summary>Collapses "//", "." and ".." segments; ".." that climbs above the start stays.</summary>
		static string Normalize(string path)
		{
			bool rooted = path.StartsWith("/");
			bool folder = path.EndsWith("/") || path.EndsWith("/.") || path.EndsWith("/..");
			List<string> parts = new List<string>();
			foreach (string part in path.Split('/'))
			{
				if (part.Length == 0 || part == ".")
					continue;
				if (part == ".." && parts.Count > 0 && parts[parts.Count - 1] != "..")
					parts.RemoveAt(parts.Count - 1);
				else if (part != ".." || !rooted)
					parts.Add(part);
			}
			string result = (rooted ? "/" : "") + string.Join("/", parts);
			if (folder && parts.Count > 0)
				result += "/";
			return result;
		}

		static string AsFolder(string path)
		{
			return path.Length == 0 || path.EndsWith("/") ? path : path + "/";
		}

		bool IsAbsolute
		{
			get { return mExternal == null && (mPath.StartsWith("/") || Regex.IsMatch(mPath, "^[A-Za-z]:/")); }
		}

		bool IsFolder
		{
			get { return mPath.EndsWith("/"); }
		}

		static Url FromPath(string path)
		{
			Url url = new Url();
			url.mPath = Normalize(path);
			return url;
		}

		public static Url GenerateTemporary(string extension)
		{
			return FromPath(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "." + extension).Replace('\\', '/'));
		}

		public static IUrl UserDocumentsPath
		{
			get { return FromPath(AsFolder(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments).Replace('\\', '/'))); }
		}

		public string Name
		{
			get
			{
				string path = mExternal != null ? Regex.Replace(mExternal, "[?#].*$", "") : mPath;
				string trimmed = path.TrimEnd('/');
				return trimmed.Substring(trimmed.LastIndexOf('/') + 1);
			}
		}

		public string NameWithoutExtension
		{
			get
			{
				string name = Name;
				int dot = name.LastIndexOf('.');
				return dot > 0 ? name.Substring(0, dot) : name;
			}
		}

		public string Extension
		{
			get
			{
				string name = Name;
				int dot = name.LastIndexOf('.');
				return dot > 0 ? name.Substring(dot + 1) : "";
			}
		}

		public string Fragment
		{
			get { return mFragment; }
		}

		public string NormalizedPlainPath
		{
			get { return ToFileSystemPath(); }
		}

		public bool DoesFileExist()
		{
			return mExternal == null && mPath.Length > 0 && File.Exists(mPath);
		}

		public bool DoesDirectoryExist()
		{
			return mExternal == null && mPath.Length > 0 && Directory.Exists(mPath);
		}

		public bool HasExtensionIn(string extensions)
		{
			return HasExtensionIn(new StringList(extensions ?? "", ';'));
		}

		public bool HasExtensionIn(StringList extensions)
		{
			string extension = Extension;
			return extension.Length > 0 && extensions.Exists(x => x.Trim().TrimStart('.').EqualsIgnoreCase(extension));
		}

		public string ToFileSystemPath()
		{
			if (mExternal != null)
				return mExternal;
			return IsAbsolute ? mPath.Replace('/', Path.DirectorySeparatorChar) : mPath;
		}

		public string GetFileNameAndExtension()
		{
			return Name;
		}

		public string GetFileName()
		{
			return NameWithoutExtension;
		}

		public string ToFolderPath()
		{
			string path = mPath;
			if (!IsFolder)
				path = path.Substring(0, path.LastIndexOf('/') + 1);
			return IsAbsolute ? path.Replace('/', Path.DirectorySeparatorChar) : path;
		}

		public void AppendFile(string name)
		{
			mPath = Normalize(AsFolder(mPath) + name.Replace('\\', '/'));
		}

		public void AppendFile(string name, string extension)
		{
			AppendFile(name + "." + extension);
		}

		public void AppendFolder(string name)
		{
			mPath = Normalize(AsFolder(mPath) + name.Replace('\\', '/') + "/");
		}

		public IUrl AddFile(string name)
		{
			Url url = new Url(this);
			url.mFragment = "";
			url.AppendFile(name);
			return url;
		}

		public IUrl AddFolder(string name)
		{
			Url url = new Url(this);
			url.mFragment = "";
			url.AppendFolder(name);
			return url;
		}

		public IUrl ToFolder()
		{
			return FromPath(IsFolder ? mPath : mPath.Substring(0, mPath.LastIndexOf('/') + 1));
		}

		public IUrl RemoveExtension()
		{
			string extension = Extension;
			return extension.Length == 0 ? new Url(this) : FromPath(mPath.Substring(0, mPath.Length - extension.Length - 1));
		}

		public IUrl AddExtension(string extension)
		{
			return FromPath(mPath + "." + extension);
		}

		/// <summary>Resolves this relative URL against a base folder.</summary>
		public IUrl ToAbsolute(IUrl baseUrl)
		{
			if (mExternal != null || IsAbsolute)
				return new Url(this);
			Url url = FromPath(AsFolder(((Url)baseUrl).mPath) + mPath);
			url.mFragment = mFragment;
			return url;
		}

		/// <summary>The path of this URL as seen from the given base folder, e.g. "../Images/a.png".</summary>
		public IUrl ToRelative(IUrl target)
		{
			string[] from = AsFolder(((Url)target).mPath).TrimEnd('/').Split('/');
			string[] to = mPath.Split('/');
			int common = 0;
			while (common < from.Length && common < to.Length - 1 && from[common].EqualsIgnoreCase(to[common]))
				common++;
			List<string> parts = new List<string>();
			for (int i = common; i < from.Length; i++)
				parts.Add("..");
			for (int i = common; i < to.Length; i++)
				parts.Add(to[i]);
			Url url = FromPath(string.Join("/", parts));
			if (url.mPath.Length == 0 || IsFolder && !url.IsFolder)
				url.mPath += url.mPath.Length == 0 ? "./" : "/";
			return url;
		}

		/// <summary>The path of this URL from the given root, with a leading '/': "/Content/a.htm".</summary>
		public IUrl ToRootFrom(IUrl root)
		{
			return FromPath("/" + ((Url)ToRelative(root)).mPath);
		}

		public bool IsPrefixOf(IUrl url)
		{
			string folder = AsFolder(mPath);
			return ((Url)url).mPath.StartsWith(folder, StringComparison.OrdinalIgnoreCase);
		}

		public string ToKnownFolder()
		{
			return ToFolderPath();
		}

		public UrlList ToUrlList()
		{
			UrlList list = new UrlList();
			list.Add(this);
			return list;
		}

		public Url ToUrl()
		{
			return new Url(this);
		}

		public override string ToString()
		{
			return mExternal ?? mPath + mFragment;
		}

		/// <summary>Equal by text, ignoring case; a string is compared with this URL's text.</summary>
		public override bool Equals(object obj)
		{
			return (obj is Url || obj is string) && ToString().EqualsIgnoreCase(obj.ToString());
		}

		public override int GetHashCode()
		{
			return ToString().ToLowerInvariant().GetHashCode();
		}
	}

	public class UrlList : List<IUrl>
	{
		public UrlList()
		{
		}

		public UrlList(StringList list)
		{
			foreach (string item in list)
				Add(new Url(item));
		}

		public void AddUnique(IUrl url)
		{
			if (!Contains(url))
				Add(url);
		}

		public void AppendUnique(UrlList list)
		{
			foreach (IUrl url in list)
				AddUnique(url);
		}

		public StringList ToStringList()
		{
			StringList list = new StringList();
			foreach (IUrl url in this)
				list.Add(url.ToFileSystemPath());
			return list;
		}
	}
}
