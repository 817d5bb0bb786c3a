// Stand-in for the host framework's project model (TELTATRO.CatapultProjectKit), written from the
// plug-in's calls: the project file and its folders, the project files the importer writes, and
// the importers' base class. Each file keeps its content in Document; nothing is cached beside it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using TELTATRO.CoreKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultProjectKit
{
	/// <summary>
	/// A project: the .flprj file in BaseUrl, topics under Content/, project files under Project/.
	/// </summary>
	public class CatapultProject
	{
		XmlDocument mDocument;
		IUrl mProjectFile;

		public static string Extension { get { return "flprj"; } }
		public static string ProjectDataFolderName { get { return "Project"; } }

		public void Load(IUrl projectFile)
		{
			mProjectFile = projectFile;
			mDocument = new XmlDocument();
			mDocument.Load(projectFile.ToFileSystemPath());
			BaseUrl = projectFile.ToFolder();
			ContentFolder = BaseUrl.AddFolder("Content");
			ResourcesFolder = ContentFolder.AddFolder("Resources");
			ImagesFolder = ResourcesFolder.AddFolder("Images");
			MultimediaFolder = ResourcesFolder.AddFolder("Multimedia");
			StylesheetFolder = ResourcesFolder.AddFolder("Stylesheets");
			SnippetFolder = ResourcesFolder.AddFolder("Snippets");
			IUrl data = BaseUrl.AddFolder(ProjectDataFolderName);
			TargetFolder = data.AddFolder(CatapultTargetFile.TypeFolder);
			SkinFolder = data.AddFolder(CatapultSkinFile.TypeFolder);
			TocFolder = data.AddFolder("TOCs");
			VariableSetFolder = data.AddFolder("VariableSets");
			ConditionTagSetFolder = data.AddFolder("ConditionTagSets");
			GlossaryFolder = data.AddFolder("Glossaries");
			AliasFileFolder = data.AddFolder("Advanced");
			ReportsFolder = data.AddFolder("Reports");
		}

		public void Save()
		{
			XmlDocumentWrapper.SaveAsXhtml(mDocument, mProjectFile);
		}

		public IUrl BaseUrl { get; private set; }
		public IUrl ContentFolder { get; private set; }
		public IUrl ResourcesFolder { get; private set; }
		public IUrl ImagesFolder { get; private set; }
		public IUrl MultimediaFolder { get; private set; }
		public IUrl StylesheetFolder { get; private set; }
		public IUrl SnippetFolder { get; private set; }
		public IUrl VariableSetFolder { get; private set; }
		public IUrl ConditionTagSetFolder { get; private set; }
		public IUrl AliasFileFolder { get; private set; }
		public IUrl GlossaryFolder { get; private set; }
		public IUrl TocFolder { get; private set; }
		public IUrl TargetFolder { get; private set; }
		public IUrl SkinFolder { get; private set; }
		public IUrl ReportsFolder { get; private set; }

		/// <summary>Records the target as the project's primary one and saves; false if it does not exist.</summary>
		public bool TrySetPrimaryTargetPath(string targetPath)
		{
			Url target = new Url(targetPath);
			if (!target.DoesFileExist())
				return false;
			mDocument.DocumentElement.SetAttribute("PrimaryTarget", target.ToRootFrom(BaseUrl).ToFileSystemPath());
			Save();
			return true;
		}

		public void SetDefaultMasterTocUrl()
		{
			mDocument.DocumentElement.RemoveAttribute("MasterToc");
		}

		public void SetMasterTocUrl(string tocPath)
		{
			mDocument.DocumentElement.SetAttribute("MasterToc", new Url(tocPath).ToRootFrom(BaseUrl).ToFileSystemPath());
		}
	}

	/// <summary>A project file held as an XmlDocument.</summary>
	public abstract class CatapultFile
	{
		protected CatapultFile(CatapultProject project, string rootMarkup)
		{
			Document = new XmlDocument();
			Document.LoadXml(rootMarkup);
		}

		public XmlDocument Document { get; set; }
		public IUrl SourceUrl { get; set; }

		public void SetFileVersion()
		{
			Document.DocumentElement.SetAttribute("Version", "1");
		}

		public virtual void Save()
		{
			XmlDocumentWrapper.SaveAsXhtml(Document, SourceUrl);
		}
	}

	public class CatapultTopicFile : CatapultFile
	{
		public CatapultTopicFile(CatapultProject project) : base(project, "<html><head /><body /></html>")
		{
		}

		/// <summary>The body of Document, created when missing.</summary>
		public XmlElement AcquireBody()
		{
			XmlElement body = Document.DocumentElement.LookupDecendant("body") as XmlElement;
			return body ?? (XmlElement)Document.DocumentElement.AddChild("body");
		}
	}

	public class CatapultSnippetFile : CatapultTopicFile
	{
		public CatapultSnippetFile(CatapultProject project) : base(project)
		{
		}
	}

	public class CatapultTargetFile : CatapultFile
	{
		public CatapultTargetFile(CatapultProject project) : base(project, RootNodeMarkup)
		{
		}

		public static string RootNodeMarkup { get { return "<CatapultTarget />"; } }
		public static string TypeFolder { get { return "Targets"; } }

		public void SetConditionalExpression(string expression, string tagSetName)
		{
			Document.DocumentElement.SetAttribute("ConditionTagExpression", expression);
		}

		public string Type
		{
			set { Document.DocumentElement.SetAttribute("Type", value); }
		}

		public string MasterStylesheet
		{
			set { Document.DocumentElement.SetAttribute("MasterStylesheet", value); }
		}
	}

	public class CatapultSkinFile : CatapultFile
	{
		public CatapultSkinFile(CatapultProject project) : base(project, RootNodeMarkup)
		{
		}

		public static string RootNodeMarkup { get { return "<CatapultSkin />"; } }
		public static string TypeFolder { get { return "Skins"; } }
	}

	public class CatapultVariableSetFile : CatapultFile
	{
		public CatapultVariableSetFile(CatapultProject project) : base(project, "<CatapultVariableSet />")
		{
			VariableSet = new VariableSet(this);
		}

		public VariableSet VariableSet { get; private set; }
	}

	/// <summary>The variables of a variable-set file, kept in its Document.</summary>
	public class VariableSet
	{
		readonly CatapultFile mFile;

		public VariableSet(CatapultFile file)
		{
			mFile = file;
		}

		/// <summary>One Variable element; the date-time type and format only when given.</summary>
		public void DefineForImport(string name, string text, string dateTimeType, string dateTimeFormat)
		{
			XmlNode variable = mFile.Document.DocumentElement.AddChild("Variable");
			variable.SetAttribute("Name", name);
			variable.SetAttributeString("Type", dateTimeType);
			variable.SetAttributeString("Format", dateTimeFormat);
			variable.InnerText = text ?? "";
		}
	}

	public class CatapultConditionTagSetFile : CatapultFile
	{
		public CatapultConditionTagSetFile(CatapultProject project) : base(project, "<CatapultConditionTagSet />")
		{
		}
	}

	public class CatapultAliasFile : CatapultFile
	{
		public CatapultAliasFile(CatapultProject project) : base(project, "<CatapultAliasFile />")
		{
		}
	}

	/// <summary>A C header of context ids: one "#define name value" line each.</summary>
	public class CatapultHeaderFile : CatapultFile
	{
		readonly StringBuilder mText = new StringBuilder();

		public CatapultHeaderFile(CatapultProject project) : base(project, "<CatapultHeaderFile />")
		{
		}

		public void AddNewIdentifier(string name, int value)
		{
			mText.Append("#define ").Append(name).Append(' ').Append(value).Append("\r\n");
		}

		public override void Save()
		{
			FileSystem.Shared.WriteToDisk(mText.ToString(), SourceUrl);
		}
	}

	public class CatapultGlossaryFile : CatapultFile
	{
		public CatapultGlossaryFile(CatapultProject project) : base(project, "<CatapultGlossaryFile />")
		{
		}

		public void DefineGlossaryTerm(string term, string definition)
		{
			XmlNode entry = Document.DocumentElement.AddChild("GlossaryEntry");
			entry.AddChild("Term").InnerText = term;
			entry.AddChild("Definition").InnerText = definition;
		}
	}

	public class CatapultTocFile : CatapultFile
	{
		public CatapultTocFile(CatapultProject project) : base(project, "<CatapultToc />")
		{
		}
	}

	/// <summary>
	/// Base of the project importers: the context they report to, progress, abort checks, unique
	/// file names and the failure flag.
	/// </summary>
	public abstract class ImporterBase
	{
		/// <summary>Further files that GetUniqueFilename treats as taken; null for none.</summary>
		protected UrlList mNonOverwritableFiles;

		protected ImporterBase()
		{
			ExecContext = new ExecContext();
		}

		public ExecContext ExecContext { get; set; }
		public bool Failed { get; set; }

		public abstract Task<bool> ImportAsync();

		public virtual void CleanUp()
		{
		}

		/// <summary>The URL itself when nothing is there, else the first free "name_N.ext".</summary>
		protected Url GetUniqueFilename(IUrl url)
		{
			Url candidate = new Url(url);
			for (int i = 1; IsTaken(candidate); i++)
			{
				candidate = new Url(url.ToFolder());
				candidate.AppendFile(url.NameWithoutExtension + "_" + i + (url.Extension.Length > 0 ? "." + url.Extension : ""));
			}
			return candidate;
		}

		bool IsTaken(Url url)
		{
			return url.DoesFileExist() || url.DoesDirectoryExist() || mNonOverwritableFiles != null && mNonOverwritableFiles.Contains(url);
		}

		protected void SetProgress(int value, int max)
		{
			ExecContext.SetProgress(value, max);
		}

		protected void IncProgress()
		{
			ExecContext.IncProgress();
		}

		protected void SetProgress2(int value, int max)
		{
			ExecContext.SetProgress2(value, max);
		}

		protected void IncProgress2()
		{
			ExecContext.IncProgress2();
		}

		/// <summary>Throws OperationCanceledException once the context is aborted.</summary>
		protected void ThrowOnAborted()
		{
			if (ExecContext.Aborted)
				throw new OperationCanceledException();
		}
	}
}
