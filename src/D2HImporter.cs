/*
 * Imports a help project from the database file at ProjectSourceUrl and its source folder into a
 * new CatapultProject on disk. ImportAsync runs the stages in a fixed order. It creates the
 * project from a template and loads every database table into the m* lists. It then writes the
 * targets, condition tag sets, variables and stylesheets, and splits, converts and copies the
 * topic files. Finally it rewrites their links and writes the alias map, the header file, one TOC
 * per target type and any computed stylesheets. mGenericFilesMap maps each source URL to its
 * topic's database URL and its imported path, and it is the shared state that ties these stages
 * together. CleanUp removes the temporary copies made along the way.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Xml;

using TELTATRO.AppKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;
using TELTATRO.CssKit;
using TELTATRO.FileBrowserKit;
using TELTATRO.HtmlMarkupValidatorKit;
using TELTATRO.HtmlKit;
using TELTATRO.LexiconKit;
using TELTATRO.SharePointKit;
using TELTATRO.XmlKit;

namespace TELTATRO.CatapultD2HImportKit
{
    /// <summary>
    /// Everything built during ImportAsync stays in the instance fields afterwards, and no member
    /// of the class clears the maps or lists before they are filled again.
    /// </summary>
    public class D2HImporter : ImporterBase
    {
        /// <summary>
        /// Key is a source file URL, or the written path for snippets. Value.Key is the topic URL
        /// as stored in the database, or null for stylesheets, resources and snippets. Value.Value
        /// is where the file ended up in the new project. The link pass reads the whole map,
        /// ImportAliasFile searches Value.Key, and LookUpMasterStylesheet reads Value.Value.
        /// ImportResource and ImportStyleSheets skip any source that is already present, so an
        /// entry also marks a file as handled.
        /// </summary>
        Dictionary<IUrl, KeyValuePair<IUrl, IUrl>> mGenericFilesMap = new Dictionary<IUrl, KeyValuePair<IUrl, IUrl>>();
        /// <summary>
        /// Maps a cleaned target type name to an output type string (WebHelp2, HtmlHelp, PDF,
        /// EclipseHelp or EPUB). TargetMapInit fills it. Each entry becomes a .fltar file and a tag
        /// in the Targets condition tag set.
        /// </summary>
        Dictionary<string, string> mTargetsMap = new Dictionary<string, string>();
        /// <summary>
        /// Holds the cleaned names of target types whose type code has no output mapping. The
        /// values are null because only the keys are read, as tag names of the Conditions tag set.
        /// </summary>
        Dictionary<string, string> mNonTargetsMap = new Dictionary<string, string>();
        /// <summary>
        /// Maps a tag set name to its tags. ImportConditionTagSet writes one .flcts file per entry
        /// and uses only the inner keys as tag names.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> mConditionsMap = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Maps a target name to variable names and values, for variables whose condition names
        /// that target. ImportTargetFiles copies these into each target's Variables element.
        /// </summary>
        Dictionary<string, Dictionary<string, string>> mTargetVariables = new Dictionary<string, Dictionary<string, string>>();
        /// <summary>
        /// Temporary copies written under the temp folder of the source folder. CleanUp deletes
        /// them, and the Documents property exposes the list.
        /// </summary>
        List<IUrl> mExcessDocuments = new List<IUrl>();

        /// <summary>
        /// These lists start empty, and GetDBData replaces each one with the rows read from the
        /// database. The converter is given several of them, so it has to be set up after GetDBData
        /// has run.
        /// </summary>
        List<AccessExtender> mExtenders = new List<AccessExtender>();
        List<AccessFile> mSourceFiles = new List<AccessFile>();
        List<AccessVariable> mVariables = new List<AccessVariable>();
        List<AccessGroup> mGroups = new List<AccessGroup>();
        List<AccessAssociation> mAssociations = new List<AccessAssociation>();
        List<AccessTargetType> mTargetTypes = new List<AccessTargetType>();
        List<AccessAttribute> mConditions = new List<AccessAttribute>();
        List<AccessAlias> mAliases = new List<AccessAlias>();
        List<AccessTopic> mTopics = new List<AccessTopic>();
        List<AccessTOCTopic> mTOCTopics = new List<AccessTOCTopic>();
        List<AccessLink> mLinks = new List<AccessLink>();
        List<AccessIndex> mIndices = new List<AccessIndex>();
        List<AccessKeyword> mKeywords = new List<AccessKeyword>();

        public CatapultProject Project { get { return mProject; } set { mProject = value; } }
        public Url ProjectSourceUrl { get { return mProjectSourceUrl; } set { mProjectSourceUrl = value; } }
        public Url ProjectSourceFolder { get { return mProjectSourceFolder; } set { mProjectSourceFolder = value; } }
        public String Language { get { return mLanguage; } set { mLanguage = value; } }
        private Url mProjectFile;
        private Url mProjectFolder;
        private Url mTargetFolder = null;
        private Url mTargetUrl = null;
        public Url TargetFolder { get { return mTargetFolder; } set { mTargetFolder = value; } }
        public Url TargetUrl { get { return mTargetUrl; } set { mTargetUrl = value; } }
        /// <summary>
        /// Must be set before ImportAsync. CreateFlareProject takes the folder of this URL as the
        /// template and copies skins from its project data folder.
        /// </summary>
        public Url TemplateProjectUrl { get; set; }
        public D2HImporterOptions Options { get; set; }
        /// <summary>
        /// Created in GetDBData from the file system path of ProjectSourceUrl.
        /// </summary>
        DatabaseWrapper mDbWrapper;
        /// <summary>
        /// Created in ImportAsync once the tables are loaded. ImportSnippets, the queue loop and
        /// the link pass all call it, so they only work after that point.
        /// </summary>
        D2HFileConverter mConverter;

        public Dictionary<IUrl, KeyValuePair<IUrl, IUrl>> GenericFilesMap { get { return mGenericFilesMap; } set { mGenericFilesMap = value; } }
        public List<IUrl> Documents { get { return mExcessDocuments; } set { mExcessDocuments = value; } }
        public HtmlKit.CssStylesheetCache StylesheetCache { get { return mStylesheetCache; } set { mStylesheetCache = value; } }

        /// <summary>
        /// Receives every sheet that ImportStyleSheets parses, including sheets whose load threw a
        /// CssException.
        /// </summary>
        private HtmlKit.CssStylesheetCache mStylesheetCache = new HtmlKit.CssStylesheetCache();

        private Url mProjectSourceUrl;
        private Url mProjectSourceFolder;
        /// <summary>
        /// Optional. When it is null, the final stylesheet stage of ImportAsync is skipped. Each
        /// folder listed yields at most one combined .css file named after the folder.
        /// </summary>
        private UrlList mCSSFolders;
        public UrlList CSSFolders { get { return mCSSFolders; } set { mCSSFolders = value; } }
        private CatapultProject mProject;
        private string mLanguage;

        /// <summary>
        /// Only stores the database URL and the options. TargetFolder, TargetUrl,
        /// TemplateProjectUrl, ProjectSourceFolder and Language are read later, and ImportAsync
        /// checks only TargetFolder, so callers set the others before importing.
        /// </summary>
        public D2HImporter(Url projectSourceUrl, D2HImporterOptions options)
        {
            this.ProjectSourceUrl = projectSourceUrl;
            this.Options = options;
        }

        /// <summary>
        /// The method contains no await, so all the work runs synchronously before the returned
        /// task completes; it either returns true or throws. The stage order follows the data: the
        /// project must exist before anything is written into it, and the database lists feed every
        /// later stage. Stylesheets and targets are written before topics, and links are rewritten
        /// only after every topic and resource has its entry in mGenericFilesMap.
        /// </summary>
        override public async Task<bool> ImportAsync()
        {
            if (TargetFolder == null)
            {
                // TargetFolder is the only property checked up front. The other unset properties
                // fail later, inside the stage that reads them.
                throw new D2HImporterException(S.Get(35, "Missing target folder"));
            }

            // Eight main-bar steps, one for each IncProgress call below. Each IncProgress follows
            // a ThrowOnAborted, so cancellation is checked at every stage boundary.
            int progressMax = 0; // This controls the progress bar count
            progressMax++; // Project creation
            progressMax++; // Load from llindex.mdb
            progressMax++; // Project file import
            progressMax++; // Converter initialization
            progressMax++; // Convert & import documents
            progressMax++; // Links
            progressMax++; // TOCs
            progressMax++; // Templates

            SetProgress(0, progressMax);

            // Project creation
            ExecContext.LogStandard(S.Get(36, "Creating new project..."));
            CreateFlareProject();
            ThrowOnAborted();
            IncProgress();

            // Loading from llindex.mdb
            ExecContext.LogStandard(S.Get(37, "Extracting data from ") + mProjectSourceUrl.GetFileNameAndExtension());
            GetDBData();
            ThrowOnAborted();
            IncProgress();

            // Project file import
            ExecContext.LogStandard(S.Get(38, "Importing project resource files..."));
            ImportProjectFiles();
            ThrowOnAborted();
            IncProgress();

            // D2H Converter initialization
            ExecContext.LogStandard(S.Get(39, "Initializing converter..."));

            // The converter receives the loaded tables and the condition map. The split loop, the
            // queue loop, ImportSnippets and the link pass all use it, and all of them run after
            // this block.
            mConverter = new D2HFileConverter();
            mConverter.Project = mProject;
            mConverter.ProjectSourceFolder = mProjectSourceFolder;
            mConverter.Importer = this;
            mConverter.Options = Options;
            mConverter.SourceFiles = mSourceFiles;
            mConverter.Variables = mVariables;
            mConverter.Groups = mGroups;
            mConverter.Associations = mAssociations;
            mConverter.Topics = mTopics;
            mConverter.Links = mLinks;
            mConverter.Indices = mIndices;
            mConverter.Keywords = mKeywords;
            mConverter.ConditionsMap = mConditionsMap;

            ThrowOnAborted();
            IncProgress();

            ExecContext.LogStandard(S.Get(40, "Converting and importing documents..."));
            SetProgress2(0, mSourceFiles.Count);
            mNonOverwritableFiles = null;

            // The queue starts with every source file, stylesheets and resources included. The
            // split loop below appends the topics cut out of multi-topic files, so those are
            // converted after all the original files.
            Queue<AccessFile> xmlQueue = new Queue<AccessFile>(mSourceFiles);

            // Split multi-topic XML files and import snippet files
            foreach (AccessFile file in mSourceFiles.FindAll(x => x.IsXmlFile() && !x.SingleTopic || x.IsSnippetFile()))
            {
                Url currentXmlUrl = new Url(mProjectSourceFolder + file.Name);
                Url xmlUrl = currentXmlUrl;

                // A missing file is logged and skipped here. Its own queue entry later finds no
                // file either and is passed over without a progress step.
                if (!currentXmlUrl.DoesFileExist())
                {
                    ExecContext.LogStandard(S.Get(94, "Cannot find file: ") + currentXmlUrl);
                    continue;
                }

                String fileContents = FileSystem.Shared.ReadStringFromDisk(currentXmlUrl);

                // "&nbsp;" is an HTML entity that an XML parser rejects. A space-replaced copy
                // goes into Flare_Temp and is parsed instead, while the original file stays
                // untouched. An empty file is read from its original path.
                if (!String.IsNullOrEmpty(fileContents))
                {
                    // Do any replacements to the XML file before we try to load it
                    Url newXmlUrl = new Url(mProjectSourceFolder + "Flare_Temp/" + file.Name);
                    fileContents = fileContents.Replace("&nbsp;", " ");
                    FileSystem.Shared.WriteToDisk(fileContents, newXmlUrl);
                    mExcessDocuments.Add(newXmlUrl);
                    xmlUrl = newXmlUrl;
                }

                HtmlDocument inputXml = new HtmlDocument();
                inputXml.UseNodeTextOnEmptyInnerText = true;

                // Loads the cleaned temporary copy, or the original when the file was empty. If
                // loading fails, the file is neither split nor scanned for snippets or resources.
                if (inputXml.TryLoad(xmlUrl, XmlDocumentWrapper.GetEncoding(xmlUrl)))
                {
                    // Split the file into individual topics, if necessary
                    if (!file.SingleTopic && !file.IsSnippetFile() && !IsGlossaryFile(file))
                    {
                        // Returns one AccessFile for each topic found in the document, and these
                        // go to the back of the queue. An empty result means the file holds a
                        // single topic after all, so it is flagged SingleTopic and its own queue
                        // entry is converted whole.
                        List<AccessFile> accessFiles = mConverter.SplitMultipleTopics(inputXml, file);

                        if (accessFiles.Count > 0)
                        {
                            foreach (AccessFile newFile in accessFiles)
                            {
                                xmlQueue.Enqueue(newFile);
                            }
                        }
                        else
                        {
                            file.SingleTopic = true;
                        }
                    }

                    // Import snippets from document
                    if (file.IsSnippetFile())
                    {
                        // A snippet file is read as a table, and ImportSnippets writes one .flsnp
                        // file per row.
                        ExecContext.LogStandard(S.Get(41, "Importing: ") + currentXmlUrl.Name);
                        ImportSnippets(inputXml);
                    }

                    // Reloads the same HtmlDocument from the original path. The resources are then
                    // collected from a document loaded from the source location, not from the temp
                    // folder.
                    if (inputXml.TryLoad(currentXmlUrl, XmlDocumentWrapper.GetEncoding(currentXmlUrl)))
                    {
                        ImportResources(currentXmlUrl, inputXml);
                    }
                }
            }

            // Convert and import the queued files
            while (xmlQueue.Count > 0)
            {
                AccessFile file = xmlQueue.Dequeue();
                // The topic is found first by the file's TopicID and then by a topic whose
                // TopicFileID points back at this file. It can stay null, in which case the map
                // entry gets no database URL and the glossary renaming below is skipped.
                AccessTopic currentTopic = mTopics.Find(x => x.ID == file.TopicID);

                if (currentTopic == null)
                {
                    currentTopic = mTopics.Find(x => x.TopicFileID == file.ID);
                }

                // Clean up URLs
                Url qSourcePath = new Url(mProjectSourceFolder + file.Name);
                Url sourceTopicPath = qSourcePath;
                Url tempPath = null;
                IUrl targetTopicPath = null;

                if (currentTopic != null)
                {
                    // The topic's database URL becomes Value.Key of this file's map entry, and it
                    // is what ImportAliasFile later matches aliases against.
                    tempPath = new Url(currentTopic.Url);
                }

                HtmlDocument inputXml = new HtmlDocument();
                inputXml.UseNodeTextOnEmptyInnerText = true;

                // A file missing on disk is skipped completely: it gets no output, no map entry
                // and no progress step.
                if (qSourcePath.DoesFileExist())
                {
                    Trace.WriteLine(@"Source file: " + qSourcePath);
                    String qContents = FileSystem.Shared.ReadStringFromDisk(qSourcePath);

                    // Do any replacements to the XML file before we try to load it
                    if (file.IsXmlFile() && !String.IsNullOrEmpty(qContents))
                    {
                        Url newXmlUrl = new Url(mProjectSourceFolder + "Flare_Temp/" + file.Name);
                        qContents = qContents.Replace("&nbsp;", " ");
                        FileSystem.Shared.WriteToDisk(qContents, newXmlUrl);
                        mExcessDocuments.Add(newXmlUrl);
                        sourceTopicPath = qSourcePath;
                        Trace.WriteLine(@"Path for temp files: " + newXmlUrl);
                    }

                    inputXml.TryLoad(sourceTopicPath, XmlDocumentWrapper.GetEncoding(sourceTopicPath));

                    // Every file that exists gets a path with the same name in the Content folder.
                    // XML topics are renamed below, and other files are copied to this path.
                    targetTopicPath = mProject.ContentFolder.AddFile(qSourcePath.Name);

                    if (file.IsXmlFile())
                    {
                        // If the topic in question is a single topic, run the converter and save it
                        if (file.SingleTopic || IsGlossaryFile(file))
                        {
                            // The document is converted in place, and the method returns the same
                            // object, so inputXml holds the converted markup afterwards.
                            inputXml = ImportXmlFile(qSourcePath, inputXml, file, IsGlossaryFile(file));

                            // Import topic resources
                            if (!file.IsEmbeddedTopic)
                            {
                                // Resources of multi-topic and snippet files were already imported
                                // in the split loop, and embedded topics skip this step here.
                                ImportResources(qSourcePath, inputXml);
                            }

                            if (file.SingleTopic || IsGlossaryFile(file))
                            {
                                if (inputXml != null)
                                {
                                    // Do any post-formatting fixes to the XML file
                                    XmlDocument topicXml = inputXml.ToXmlDocument();

                                    Trace.WriteLine(@"Target path before changing extension: " + targetTopicPath);
                                    // The extension is changed first so that GetUniqueFilename
                                    // checks the final name. For example, sources Intro.xml and
                                    // Intro.htm both start out as Content/Intro.htm before that
                                    // call.
                                    targetTopicPath = targetTopicPath.RemoveExtension();
                                    targetTopicPath = targetTopicPath.AddExtension("htm");
                                    targetTopicPath = GetUniqueFilename(targetTopicPath);
                                    
                                    Trace.WriteLine(@"Target path: " + targetTopicPath);
                                    ExecContext.LogStandard(S.Get(42, "Importing: ") + targetTopicPath.Name);

                                    // A glossary topic records its final file name on its topic
                                    // row, so later readers of the topic URL, such as
                                    // BuildTOCFile, point at the renamed file.
                                    if(IsGlossaryFile(file) && currentTopic != null)
                                    {
                                        currentTopic.AsciiName = targetTopicPath.NameWithoutExtension;
                                        currentTopic.Url = targetTopicPath.Name;
                                    }

                                    // GenerateFile runs the markup through the validator before it
                                    // reaches the target path.
                                    GenerateFile(topicXml, targetTopicPath);
                                }
                            }
                        }

                        // If the topic in question is a glossary, put the resources in
                        if (IsGlossaryFile(file))
                        {
                            ExecContext.LogStandard(S.Get(43, "Importing: ") + sourceTopicPath.Name);
                            ImportGlossaryFile(inputXml);
                        }
                    }
                    else
                    {
                        // Stylesheets are not copied here, because ImportStyleSheets has already
                        // written converted copies to the stylesheet folder.
                        if (!sourceTopicPath.HasExtensionIn(FileExtensions.StyleSheet))
                        {
                            FileSystem.Shared.TryCopyFile(sourceTopicPath, targetTopicPath);
                            FileSystem.Shared.TrySetReadOnly(targetTopicPath, false);
                        }
                    }

                    // Only files flagged SingleTopic get an entry here, and an existing key is
                    // never replaced. A non-XML file copied above is therefore mapped only if that
                    // flag is set on it.
                    if (file.SingleTopic && !mGenericFilesMap.Keys.Contains(sourceTopicPath))
                    {
                        mGenericFilesMap.Add(sourceTopicPath, new KeyValuePair<IUrl, IUrl>(tempPath, targetTopicPath));
                    }

                    // Remove temporary files
                    if (file.IsEmbeddedTopic && !IsGlossaryFile(file))
                    {
                        // The queue was built earlier, so adding the file to mSourceFiles does not
                        // process it again. It lets the name map in ImportTOCs and the lookups in
                        // LookUpMasterStylesheet see the embedded topic. The file on disk is then
                        // deleted.
                        mSourceFiles.Add(file);
                        FileSystem.Shared.DeleteFile(sourceTopicPath);

                        Trace.WriteLine(@"Deleting temp file?: " + sourceTopicPath);
                    }

                    ThrowOnAborted();
                    IncProgress2();
                }
            }

            ThrowOnAborted();
            IncProgress();

            // Update links through map
            ExecContext.LogStandard(S.Get(44, "Updating topic links..."));
            // Only mapped targets that exist and are .htm topics or snippet files are reopened.
            // Stylesheet and resource entries are skipped by their extension, but they remain in
            // the map that UpdateLinks looks links up in.
            foreach (KeyValuePair<IUrl, KeyValuePair<IUrl, IUrl>> pair in mGenericFilesMap)
            {
                KeyValuePair<IUrl, IUrl> tempPair = pair.Value;
                IUrl newUrl = tempPair.Value;

                if (newUrl.DoesFileExist())
                {
                    if (newUrl.HasExtensionIn("htm") || newUrl.HasExtensionIn(FileExtensions.Snippet))
                    {
                        HtmlDocument document = new HtmlDocument();
                        document.TryLoad(newUrl);

                        // Each document is rewritten against the whole map and then saved back to
                        // its own path. The last argument marks it as a snippet file.
                        mConverter.UpdateLinks(mGenericFilesMap, document, newUrl.HasExtensionIn(FileExtensions.Snippet));

                        document.Save();
                    }
                }
            }

            ThrowOnAborted();
            IncProgress();

            // Import Aliases
            ExecContext.LogStandard(S.Get(52, "Importing alias file..."));
            // Runs after the link pass, when every imported topic has its final path in the map.
            ImportAliasFile();

            ThrowOnAborted();
            IncProgress2();

            // Import TOCs
            ExecContext.LogStandard(S.Get(45, "Importing TOC files..."));

            // Generate a TOC for each target type
            for (int i = 0; i < mTargetTypes.Count; i++)
            {
                ImportTOCs(mTargetTypes[i].Name);
            }

            ThrowOnAborted();
            IncProgress();

            ExecContext.LogStandard(S.Get(14, "Importing available Word template CSS files..."));
            // Import Word styles CSS files
            if (mCSSFolders != null)
            {
                // Each folder produces at most one sheet. A folder that does not exist, or that
                // holds no stylesheet files, is skipped.
                foreach (Url folderPath in mCSSFolders)
                {
                    CssStylesheetLinkList list = new CssStylesheetLinkList();
                    CssComputedStylesheet computedSheet = new CssComputedStylesheet();

                    if(folderPath.DoesDirectoryExist())
                    {
                        foreach (String filePath in Directory.GetFiles(folderPath.ToFileSystemPath()))
                        {
                            Url currentFile = new Url(filePath);

                            if (currentFile.DoesFileExist() && currentFile.HasExtensionIn(FileExtensions.StyleSheet))
                            {
                                CssStylesheetLink link = new CssStylesheetLink(currentFile);

                                list.Insert(list.Count, link);
                            }
                        }

                        // Compute builds a single computed sheet from all the stylesheets of this
                        // folder, and Export then serialises it.
                        if (list.Count > 0)
                        {
                            // Compute and insert CSS styles based on the paths available.
                            computedSheet.Compute(list);

                            // Ensure directory exists!
                            Directory.CreateDirectory(mProject.StylesheetFolder.ToFileSystemPath());

                            // The folder name becomes the sheet name; for example, a folder named
                            // Report gives Report.css. GetUniqueFilename runs before the
                            // FileStream is opened because FileMode.CreateNew throws if the file
                            // already exists.
                            IUrl sheetOutputUrl = mProject.StylesheetFolder.AddFile(folderPath.GetFileName() + ".css");

                            sheetOutputUrl = GetUniqueFilename(sheetOutputUrl);

                            ExecContext.LogStandard(S.Get(15, "Importing ") + sheetOutputUrl.Name + "...");

                            FileStream fs = new FileStream(sheetOutputUrl.ToFileSystemPath(), FileMode.CreateNew);
                            MemoryStream export = computedSheet.Export();

                            export.WriteTo(fs);

                            fs.Close();
                            export.Close();

                            // Load sheet and clean up up all the property values
                            CssStylesheet reloadedSheet = new CssStylesheet();
                            Dictionary<string, CssRulesetItem> ruleMap = new Dictionary<string, CssRulesetItem>();

                            // Reloads the sheet just written so that each declaration can be
                            // rewritten in lower case and rules with a repeated selector can be
                            // dropped.
                            if (reloadedSheet.TryLoad(sheetOutputUrl))
                            {
                                foreach (CssRulesetItem rule in reloadedSheet.Items)
                                {
                                    String key = rule.SelectorString;
                                    List<CssDeclarationItem> tempProperties = new List<CssDeclarationItem>();

                                    // Normalize property values to lower case
                                    foreach (CssDeclarationItem property in rule.Declarations)
                                    {
                                        // Lower-cases the whole declaration text, value included,
                                        // and parses it again; for example, "Font-Family: Arial"
                                        // becomes "font-family: arial".
                                        tempProperties.Add(CssReader.TryParseDeclaration(property.ToString().ToLower()));
                                    }
                                    rule.Declarations.Clear();

                                    // Replace removed properties with newly minted ones
                                    foreach (CssDeclarationItem newProperty in tempProperties)
                                    {
                                        rule.Declarations.Add(newProperty);
                                    }

                                    // Add it to the rule map to prep it for later on
                                    if (!String.IsNullOrEmpty(key) && !ruleMap.Keys.Contains(key))
                                    {
                                        ruleMap.Add(key, rule);
                                    }
                                }

                                // Update stylesheet to the newly cleaned values
                                if (ruleMap.Count > 0)
                                {
                                    // The sheet is rebuilt from the map only when at least one
                                    // rule had a selector. Otherwise the lower-cased rules stay in
                                    // memory and are not saved.
                                    reloadedSheet.Clear();

                                    foreach (KeyValuePair<string, CssRulesetItem> rule in ruleMap)
                                    {
                                        reloadedSheet.Insert(reloadedSheet.Items.Count, rule.Value);
                                    }

                                    reloadedSheet.Save();
                                }
                            }
                        }
                    }
                }
            }
            ThrowOnAborted();
            IncProgress();

            return true;
        }

        /// <summary>
        /// Writes a minimal project file, copies the template skins and loads the result into
        /// mProject, which every later stage writes through. It needs TargetFolder, TargetUrl and
        /// TemplateProjectUrl to be set, and it writes Language into xml:lang.
        /// </summary>
        public void CreateFlareProject()
        {
            int progressMax = 0;

            progressMax++;
            progressMax++;
            progressMax++;

            SetProgress2(0, progressMax);

            XmlDocument projectXml = new XmlDocument();
            projectXml.InnerXml = "<CatapultProject />";
            projectXml.DocumentElement.SetAttribute("Version", 1);
            projectXml.DocumentElement.SetAttributeString("xml:lang", mLanguage);

            FileSystem fileSystem = FileSystem.Shared;

            // The folder containing the template project file. Its project data folder supplies
            // the skins copied below.
            IUrl sourceTemplateFolder = TemplateProjectUrl.ToFolder();

            // We create a subfolder for the import
            Url projectFolder = new Url(mTargetFolder);
            // The project gets its own subfolder named after TargetUrl without its extension. For
            // example, TargetFolder C:\Out with TargetUrl Guide.flprj gives the folder
            // C:\Out\Guide.
            projectFolder.AppendFile(mTargetUrl.NameWithoutExtension);
            mProjectFolder = projectFolder;

            // Path to the project file, {targetfolder}/{name}/{name}.flprj

            Url projectFile = new Url(mProjectFolder);
            projectFile.AppendFile(mTargetUrl.NameWithoutExtension, CatapultProject.Extension);
            mProjectFile = projectFile;

            fileSystem.CreateDirectory(mProjectFolder);

            // The project file is written before the skins are copied and before Load, which reads
            // it back from disk.
            XmlDocumentWrapper.Save(projectXml, mProjectFile);

            // Make a copy of the templates folder
            IUrl templateProjectDataPath = sourceTemplateFolder.AddFolder(CatapultProject.ProjectDataFolderName);
            // Both paths point at the folder named by CatapultProject.ProjectDataFolderName, one
            // in the template and one in the new project.
            IUrl projectDataPath = mProjectFolder.AddFolder(CatapultProject.ProjectDataFolderName);

            // Create a folder location for the targets
            projectDataPath.AddFolder(CatapultTargetFile.TypeFolder);

            // Skin files
            foreach (Url templateSkinPath in fileSystem.CollectFiles(templateProjectDataPath.AddFolder(CatapultSkinFile.TypeFolder)))
            {
                String skinFileName = templateSkinPath.GetFileNameAndExtension();

                // Only Default.flskn and skins whose name contains HTML5 are copied.
                // ImportTargetFiles refers to Default.flskn and to an HTML5 skin by name.
                if (skinFileName.Contains("HTML5") || skinFileName == "Default.flskn")
                {
                    ExecContext.LogStandard(S.Get(46, "Importing: ") + skinFileName);

                    fileSystem.TryCopyFile(templateProjectDataPath.AddFolder(CatapultSkinFile.TypeFolder).AddFile(skinFileName),
                            projectDataPath.AddFolder(CatapultSkinFile.TypeFolder).AddFile(skinFileName));

                    ThrowOnAborted();
                    IncProgress2();
                }
            }

            ExecContext.LogStandard(S.Get(47, "New project created..."));
            // Do some initialization
            mProject = new CatapultProject();
            // From here on, mProject supplies every output folder: Content, Resources,
            // stylesheets, variables, targets, TOCs and the others.
            mProject.Load(mProjectFile);
            ThrowOnAborted();
            IncProgress2();
        }

        /// <summary>
        /// Replaces each table list with a fresh read from the database, in a fixed order with a
        /// progress step after each read. Topics are read after source files because counting
        /// embedded topics needs both lists.
        /// </summary>
        void GetDBData()
        {
            int progressMax = 0;

            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;

            SetProgress2(0, progressMax);

            mDbWrapper = new DatabaseWrapper(ProjectSourceUrl.ToFileSystemPath());
            ThrowOnAborted();
            IncProgress2();

            mExtenders = mDbWrapper.GetExtenders();
            ThrowOnAborted();
            IncProgress2();

            mSourceFiles = mDbWrapper.GetProjectFiles();
            ThrowOnAborted();
            IncProgress2();

            mVariables = mDbWrapper.GetVariables();
            ThrowOnAborted();
            IncProgress2();

            mGroups = mDbWrapper.GetGroups();
            ThrowOnAborted();
            IncProgress2();

            mAssociations = mDbWrapper.GetAssociations();
            ThrowOnAborted();
            IncProgress2();

            mTargetTypes = mDbWrapper.GetTargetTypes();
            ThrowOnAborted();
            IncProgress2();

            mConditions = mDbWrapper.GetAttributes();
            ThrowOnAborted();
            IncProgress2();

            mAliases = mDbWrapper.GetContextIDs();
            ThrowOnAborted();
            IncProgress2();

            mTopics = mDbWrapper.GetTopics();

            // This label is useful for count the number of topics in the HTML files
            for (int i = 0; i < mTopics.Count; i++)
            {
                AccessTopic topic = mTopics[i];

                // For each file, counts the topics whose TopicFileID equals that file's ID. Every
                // topic is compared with every file.
                for (int j = 0; j < mSourceFiles.Count; j++)
                {
                    AccessFile file = mSourceFiles[j];

                    if (topic.TopicFileID == file.ID)
                    {
                        file.HasEmbeddedTopics++;
                    }
                }
            }

            ThrowOnAborted();
            IncProgress2();

            mTOCTopics = mDbWrapper.GetTOCItems();
            ThrowOnAborted();
            IncProgress2();

            mLinks = mDbWrapper.GetLinks();
            ThrowOnAborted();
            IncProgress2();

            mIndices = mDbWrapper.GetIndices();
            ThrowOnAborted();
            IncProgress2();

            mKeywords = mDbWrapper.GetKeywords();
            ThrowOnAborted();
            IncProgress2();
        }

        /// <summary>
        /// The order matters here. The target map must exist before ConditionsMapInit adds it as
        /// the Targets group and before variables look targets up. Stylesheets must be mapped
        /// before ImportTargetFiles asks LookUpMasterStylesheet for them, and target variables must
        /// be collected before target files are written.
        /// </summary>
        void ImportProjectFiles()
        {
            int progressMax = 0;

            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;
            progressMax++;

            SetProgress2(0, progressMax);
            
            ExecContext.LogStandard(S.Get(48, "Initializing targets and conditions..."));
            // Initialize targets and conditions
            TargetMapInit();
            ConditionsMapInit();

            ThrowOnAborted();
            IncProgress2();

            ExecContext.LogStandard(S.Get(49, "Importing style sheets..."));
            // Import style sheets
            ImportStyleSheets();

            ThrowOnAborted();
            IncProgress2();

            ExecContext.LogStandard(S.Get(50, "Importing variable file..."));
            // Import variable file
            ImportVariableFile();

            ThrowOnAborted();
            IncProgress2();

            ExecContext.LogStandard(S.Get(51, "Creating conditional tag sets..."));

            // Construct conditions
            ImportConditionTagSets();

            ThrowOnAborted();
            IncProgress2();

            ExecContext.LogStandard(S.Get(53, "Creating target files..."));

            // Construct target files
            ImportTargetFiles();

            ThrowOnAborted();
            IncProgress2();
        }

        /// <summary>
        /// Adds an entry for each source file not yet mapped. Stylesheets point at the same name in
        /// the stylesheet folder and all other files at the project's target folder; Value.Key is
        /// the URL of the first topic whose TopicFileID is the file's ID.
        /// </summary>
        void GenericMapInit()
        {
            // This controls the generation of the map from the source files to the project files
            for (int i = 0; i < mSourceFiles.Count; i++)
            {
                Url sourcePath = new Url(mProjectSourceFolder + mSourceFiles[i].Name);

                if (!mGenericFilesMap.ContainsKey(sourcePath))
                {
                    // Construct target path
                    // The default target is the project's Targets folder
                    Url targetPath = new Url(mProject.TargetFolder);

                    // Style files go to root of Stylesheets
                    if (sourcePath.HasExtensionIn(FileExtensions.StyleSheet))
                    {
                        targetPath = new Url(mProject.StylesheetFolder + sourcePath.Name);
                    }

                    AccessTopic currentTopic = mTopics.Find(x => x.TopicFileID == mSourceFiles[i].ID);

                    Url tempPath = new Url(currentTopic.Url);

                    mGenericFilesMap.Add(sourcePath, new KeyValuePair<IUrl, IUrl>(tempPath, targetPath));
                }
            }
        }

        void TargetMapInit()
        {
            // This controls the generation of the targets
            for (int i = 0; i < mTargetTypes.Count; i++)
            {
                // Keep only letters, digits and whitespace
                string mapKey = new string(mTargetTypes[i].Name.Where(c => char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)).ToArray());
                // The cleaned name is written back to the target type, so ImportTOCs and
                // LookUpMasterStylesheet compare against the same names as the keys of
                // mTargetsMap. For example, "Web Help (Main)" becomes "Web Help Main".
                mTargetTypes[i].Name = mapKey;

                // When two types clean to the same name, only the first one decides the mapping.
                if (!mTargetsMap.ContainsKey(mapKey))
                {
                    // Type codes 1, 2, 3, 8 and 10 map to output types. Any other code turns the
                    // name into a plain condition tag instead of a target.
                    if (mTargetTypes[i].Type == 1)
                    {
                        mTargetsMap.Add(mapKey, "WebHelp2");
                    }
                    else if (mTargetTypes[i].Type == 2)
                    {
                        mTargetsMap.Add(mapKey, "HtmlHelp");
                    }
                    else if (mTargetTypes[i].Type == 3)
                    {
                        mTargetsMap.Add(mapKey, "PDF");
                    }
                    else if (mTargetTypes[i].Type == 8) // Eclipse Help System
                    {
                        mTargetsMap.Add(mapKey, "EclipseHelp");
                    }
                    else if (mTargetTypes[i].Type == 10) // ePub
                    {
                        mTargetsMap.Add(mapKey, "EPUB");
                    }
                    else
                    {
                        if (!mNonTargetsMap.ContainsKey(mapKey))
                        {
                            mNonTargetsMap.Add(mapKey, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the tag set groups: Targets and Conditions first, then one group per attribute
        /// name. mTargetsMap and mNonTargetsMap are set by their field initialisers and never
        /// reassigned, so both groups are always added, even when they are empty.
        /// </summary>
        void ConditionsMapInit()
        {
            // This controls the generation of the conditions
            if(mTargetsMap != null)
            {
                mConditionsMap.Add("Targets", mTargetsMap);
            }

            if(mNonTargetsMap != null)
            {
                mConditionsMap.Add("Conditions", mNonTargetsMap);
            }

            if (mConditions != null)
            {
                // Sorting by name puts all the values of one attribute name next to each other,
                // and the else branch relies on that: tempMap still holds the group created for
                // the previous row with the same name. For example, rows Audience=Beginner and
                // Audience=Expert produce one group, Audience, with both tags.
                mConditions.Sort((x, y) => x.Name.CompareTo(y.Name));
                Dictionary<string, string> tempMap = new Dictionary<string, string>();

                for (int i = 0; i < mConditions.Count; i++)
                {
                    // Attributes named !Platform, in any letter case, are left out of the tag
                    // sets.
                    if (!mConditions[i].Name.EqualsIgnoreCase("!Platform"))
                    {
                        if (!mConditionsMap.ContainsKey(mConditions[i].Name))
                        {
                            tempMap = new Dictionary<string, string>();
                            tempMap.Add(mConditions[i].Value, mConditions[i].Value);

                            mConditionsMap.Add(mConditions[i].Name, tempMap);
                        }
                        else
                        {
                            // Dictionary.Add throws an ArgumentException when the same name and
                            // value pair appears twice.
                            tempMap.Add(mConditions[i].Value, mConditions[i].Value);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Defines every variable in the single set Variables.flvar, whether or not it is
        /// target-specific. Variables whose condition names a target are also recorded per target
        /// so that ImportTargetFiles can write them into that target's Variables element.
        /// </summary>
        void ImportVariableFile()
        {
            CatapultVariableSetFile variablesFile = new CatapultVariableSetFile(mProject);

            for (int i = 0; i < mVariables.Count; i++)
            {
                variablesFile.VariableSet.DefineForImport(mVariables[i].Name, mVariables[i].Text, mVariables[i].DateTimeType, mVariables[i].DateTimeFormat);

                // If it hasn't been added to the main map, we can safely assume it's target specific.
                // A null condition reads as empty.
                if ((mVariables[i].Condition ?? String.Empty).Contains("target="))
                {
                    GenerateTargetFileDefaultVariableConditions(mVariables[i]);
                }
            }

            ExecContext.LogStandard(S.Get(54, "Creating: Variables.flvar"));

            IUrl variablePath = mProject.VariableSetFolder.AddFile("Variables.flvar");

            XmlDocumentWrapper.SaveAsXhtml(variablesFile.Document, variablePath);
            ThrowOnAborted();
        }

        void GenerateTargetFileDefaultVariableConditions(AccessVariable variable)
        {
            string variableName = variable.Name;
            string variableValue = variable.Text;
            // The caller passes only variables whose condition contains target=, so Condition is
            // not null here.
            string[] conditionSplit = variable.Condition.Split(';');

            // Get the column that says "target=""
            string tempTargetName = null;
            // When several segments contain target=, the last one is the one used.
            for (int i = 0; i < conditionSplit.Length; i++)
            {
                if (conditionSplit[i].Contains("target="))
                {
                    tempTargetName = conditionSplit[i];
                }
            }

            if (!string.IsNullOrEmpty(tempTargetName))
            {
                // Drops the first seven characters, the length of "target=". For example,
                // "os=win;target=Web Help+PDF Out" gives "Web Help+PDF Out", which the split on +
                // turns into "Web Help" and "PDF Out".
                tempTargetName = tempTargetName.Remove(0, 7);   // Remove "target=" from string, leaving the target text
                string[] targetSplit = tempTargetName.Split('+');

                if (targetSplit != null)
                {
                    foreach (string t in targetSplit)
                    {
                        string tempType;

                        // Names are compared with the cleaned keys from TargetMapInit. A name
                        // listed here that still contains characters removed there is not
                        // recorded.
                        if (mTargetsMap.TryGetValue(t, out tempType))
                        {
                            if (!mTargetVariables.Keys.Contains(t))
                            {
                                Dictionary<string, string> tempValues = new Dictionary<string, string>();

                                tempValues.Add(variableName, variableValue);
                                mTargetVariables.Add(t, tempValues);
                            }
                            else
                            {
                                // For a target that is already present, the variable is added only
                                // if that target has no value for it yet, so the first value read
                                // wins.
                                foreach (KeyValuePair<string, Dictionary<string, string>> pair in mTargetVariables)
                                {
                                    if (pair.Key.Equals(t))
                                    {
                                        Dictionary<string, string> foundValues = pair.Value;
                                        if (!foundValues.Keys.Contains(variableName))
                                        {
                                            foundValues.Add(variableName, variableValue);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        void ImportConditionTagSets()
        {
            // Generate a condition tag set for each condition group
            foreach (KeyValuePair<string, Dictionary<string, string>> tempPair in mConditionsMap)
            {
                // Each group in mConditionsMap becomes its own .flcts file named after the group
                // key, such as Targets.flcts and Conditions.flcts.
                ImportConditionTagSet(tempPair.Key, tempPair.Value);
            }
        }

        /// <summary>
        /// Writes one ConditionTag per key of map, in the dictionary's enumeration order. Each tag
        /// gets an empty comment, the key as its name and a generated background color.
        /// </summary>
        void ImportConditionTagSet(string filename, Dictionary<string, string> map)
        {
            CatapultConditionTagSetFile file = new CatapultConditionTagSetFile(mProject);

            // Clean up XML
            XmlNode root = file.Document.FirstChild;
            // colors gains the previous color before each draw, starting with the ARGB value of
            // Color.Transparent. The whole list is passed to GenerateRandomColor, so the generator
            // receives every color already handed out in this file.
            List<int> colors = new List<int>();
            Color previousColor = Color.Transparent;
            for (int i = 0; i < map.Count; i++)
            {
                XmlElement element = XmlDocumentWrapper.CreateElement(file.Document, "ConditionTag");

                // Generate a new color
                Color conditionTagColor = Color.FromArgb(GraphicsHelper.Shared.GenerateRandomColor(CollectColors(colors, previousColor.ToArgb())));
                previousColor = conditionTagColor;

                element.SetAttribute("Comment", "");
                element.SetAttribute("Name", map.ElementAt(i).Key);
                element.SetAttribute("BackgroundColor", Dialog.FormatColor(conditionTagColor));

                root.AppendChild(element);
            }

            ExecContext.LogStandard(S.Get(55, "Creating: ") + filename + ".flcts");

            IUrl tagSetPath = mProject.ConditionTagSetFolder.AddFile(filename + ".flcts");
            XmlDocumentWrapper.SaveAsXhtml(file.Document, tagSetPath);
            ThrowOnAborted();
        }

        /// <summary>
        /// Appends to the caller's list and returns that same list, so it grows by one entry per
        /// call.
        /// </summary>
        List<int> CollectColors(List<int> colors, int color)
        {
            colors.Add(color);

            return colors;
        }

        /// <summary>
        /// Writes Alias.flali and HeaderFile.h together. Each context ID row whose topic was
        /// imported becomes a Map entry named after the imported file and linked to /Content/ plus
        /// the file name. It also becomes a header identifier with the same name and the row's
        /// context ID. Rows whose topic is missing, or has no map entry, are skipped.
        /// </summary>
        void ImportAliasFile()
        {
            Dictionary<IUrl, int> collisionMap = new Dictionary<IUrl, int>();
            IUrl sourcePath = null;

            CatapultAliasFile aliasMap = new CatapultAliasFile(mProject);
            CatapultHeaderFile headerFile = new CatapultHeaderFile(mProject);
            headerFile.Document = new XmlDocument();

            // This controls the generation of the aliases
            for (int i = 0; i < mAliases.Count; i++)
            {
                AccessTopic tempTopic = mTopics.FirstOrDefault(x => x.ID == mAliases[i].Topic);

                if(tempTopic != null)
                {
                    // Check that the target is part of the exported items
                    bool foundKey = false;
                    IUrl url = new Url(tempTopic.Url);
                    // Finds the imported file by the topic's original database URL, which is the
                    // Key of the map entry. sourcePath records the entry's own key and is used for
                    // collision counting.
                    foreach (KeyValuePair<IUrl, KeyValuePair<IUrl, IUrl>> pair in mGenericFilesMap)
                    {
                        KeyValuePair<IUrl, IUrl> tempPair = pair.Value;
                        IUrl key = tempPair.Key;
                        if (key != null && key.Equals(url))
                        {
                            url = tempPair.Value;
                            foundKey = true;
                            sourcePath = pair.Key;
                            break;
                        }
                    }

                    if (foundKey)
                    {
                        string aliasName = url.NameWithoutExtension;

                        // Several context IDs can point at the same imported file. The first keeps
                        // the plain name and later ones get a counter suffix; for Setup.htm the
                        // names are Setup, then Setup_1 (the count goes to 2), then Setup_2.
                        if (!collisionMap.TryGetValue(sourcePath, out int collisionCount))
                        {
                            collisionMap.Add(sourcePath, 1);
                        }
                        else
                        {
                            aliasName = aliasName + "_" + collisionCount++;
                            collisionMap.Remove(sourcePath);
                            collisionMap.Add(sourcePath, collisionCount);
                        }

                        // Spaces become underscores after the suffix is added; for example,
                        // "Getting Started_1" becomes "Getting_Started_1".
                        aliasName = aliasName.Replace(" ", "_");
                        XmlElement element = XmlDocumentWrapper.CreateElement(aliasMap.Document, "Map");
                        element.SetAttribute("Name", aliasName);
                        // The link uses only the imported file's name under /Content/, matching
                        // where the queue loop places converted topics.
                        element.SetAttribute("Link", @"/Content/" + url.GetFileNameAndExtension());
                        aliasMap.Document.FirstChild.AppendChild(element);

                        // The same cleaned name ties the header identifier to the alias map entry,
                        // so both files must use aliasName.
                        headerFile.AddNewIdentifier(aliasName, mAliases[i].ContextID);
                    }
                }
            }

            ExecContext.LogStandard(S.Get(56, "Creating: Alias.flali"));

            // Write alias map out
            IUrl aliasPath = mProject.AliasFileFolder.AddFile("Alias.flali");

            XmlDocumentWrapper.SaveAsXhtml(aliasMap.Document, aliasPath);
            ThrowOnAborted();

            ExecContext.LogStandard(S.Get(57, "Creating: HeaderFile.h"));

            // Write header file
            headerFile.SourceUrl = mProject.AliasFileFolder.AddFile("HeaderFile.h");
            headerFile.Save();
            ThrowOnAborted();
        }

        /// <summary>
        /// Re-declares the base method with new and public, and passes the call straight through.
        /// </summary>
        public new Url GetUniqueFilename(IUrl url)
        {
            return base.GetUniqueFilename(url);
        }

        // Import XML file & children
        HtmlDocument ImportXmlFile(IUrl sourceTopicPath, HtmlDocument document, AccessFile file, bool isGlossary)
        {
            // Chooses glossary or topic conversion. The document is converted in place, and the
            // same object is returned.
            if (isGlossary)
            {
                mConverter.ConvertGlossary(document, file);
            }
            else
            {
                mConverter.ConvertTopic(document, file);
            }

            return document;
        }

        // Import resources from a topic
        void ImportResources(IUrl sourceTopicPath, HtmlDocument document)
        {
            // Collect up all the external resources
            UrlList resourceList = CollectResources(document, sourceTopicPath);

            // Resolve nested resources
            foreach (Url url in OrderResourcesForProcessing(resourceList, sourceTopicPath))
            {
                // Resources are imported in the order given by OrderResourcesForProcessing, where
                // files linked from a stylesheet come before that stylesheet. Each nested file is
                // therefore imported and mapped before the sheet that links to it.
                ImportResource(url);
            }
        }

        // Import single resource
        void ImportResource(Url resource)
        {
            // Resource path, source path + resource name
            Url originalDocPath = new Url(resource.GetFileNameAndExtension());

            // Target path
            IUrl targetBasePath = mProject.ResourcesFolder;

            // Determine target folder
            if (resource.HasExtensionIn(FileExtensions.Image))
            {
                // The extension checks run in this order and the first match wins. Anything
                // unmatched stays at the root of the resources folder, and an .xml file returns
                // without being imported.
                targetBasePath = new Url(targetBasePath, "Images");
            }
            else if (resource.HasExtensionIn(FileExtensions.StyleSheet))
            {
                targetBasePath = new Url(targetBasePath, "StyleSheets");
            }
            else if (resource.HasExtensionIn(FileExtensions.Multimedia))
            {
                targetBasePath = new Url(targetBasePath, "Multimedia");
            }
            else if (resource.HasExtensionIn(FileExtensions.Snippet))
            {
                targetBasePath = new Url(targetBasePath, "Snippets");
            }
            else if (resource.HasExtensionIn(FileExtensions.Audio))
            {
                targetBasePath = new Url(targetBasePath, "Audio");
            }
            else if (resource.HasExtensionIn("xml"))
            {
                return;
            }

            // Only the file name is kept, so sources from different folders with the same name map
            // to one target path; for example, img/a/logo.png and img/b/logo.png both become
            // Images/logo.png.
            IUrl targetDocPath = originalDocPath.ToAbsolute(targetBasePath);
            
            try
            {
                // Only import non-topic files outside of the resources
                if (!mGenericFilesMap.Keys.Contains(resource))
                {
                    // A stylesheet is rewritten rather than copied, so that its links point at the
                    // new resource layout. An existing target is deleted before the new text is
                    // written.
                    if (resource.HasExtensionIn(FileExtensions.StyleSheet)) // CSS file
                    {
                        string output = UpdateStyleSheetLinks(resource, targetDocPath);

                        if (targetDocPath.DoesFileExist())
                        {
                            FileSystem.Shared.DeleteFile(targetDocPath);
                        }

                        FileSystem.Shared.TryWriteToDisk(output, targetDocPath);
                    }
                    else if (resource.Extension == "svg") 
                    {
                        /* SVG document creation writes to a .tmp file so 
                         use our internal read/write to ensure the filename stays the same */
                        if (targetDocPath.DoesFileExist())
                        {
                            FileSystem.Shared.DeleteFile(targetDocPath);
                        }
                        FileSystem.Shared.TryWriteToDisk(resource, targetDocPath, Encoding.UTF8);
                    }
                    else if (mProjectSourceFolder.IsPrefixOf(resource)) // Inside project? Regular file!
                    {
                        FileSystem.Shared.CopyFile(resource, targetDocPath, DeleteOldAction.Never, ReadOnlyAction.Unchange);
                    }

                    // Add post-processed file to the map as well
                    // Remote files that are relative will be imported here
                    mGenericFilesMap.Add(resource, new KeyValuePair<IUrl, IUrl>(null, targetDocPath));
                }
            }
            catch (Exception e)
            {
                // A failure for one resource is logged together with its file name, and the import
                // carries on with the next resource.
                LogEntry log = new LogEntry(S.Get(90, "Unable to import resource, \"{0}\". Error: {1}"), resource.GetFileNameAndExtension(), e.Message);
                ExecContext.LogException(log);
            }
        }

        // Generate a new file from a given document
        void GenerateFile(XmlDocument topicXml, IUrl targetTopic)
        {
            // Remove file if it exists
            if (targetTopic.DoesFileExist())
            {
                // The existing target is removed first, so the final save writes a new file.
                FileSystem.Shared.DeleteFile(targetTopic);
            }

            // Save to temp location first
            Url temp = Url.GenerateTemporary(targetTopic.Extension);
            XmlDocumentWrapper.Save(topicXml, temp);
            
            Trace.WriteLine("Generating temp file with Url class: " + temp);

            var tempValidation = new MarkupValidator();
            tempValidation.Settings.Formatted = false;
            tempValidation.ExecContext = ExecContext;

            // The markup is saved to a temporary file and run through PreviewFileFix with
            // unformatted output. The result is reloaded, stripped of its namespace and saved to
            // the target, and then both temporary files are deleted.
            IUrl validatedTopic = tempValidation.PreviewFileFix(temp);

            // Reload from results
            XmlDocument xml = new XmlDocument();
            // LoadPreservingWhitespace keeps the validator's whitespace exactly as it was output.
            xml.LoadPreservingWhitespace(validatedTopic);
            
            Trace.WriteLine("Generating validated file: " + validatedTopic);

            // Save to target
            XmlDocumentWrapper.Save(XmlDocumentWrapper.RemoveNamespace(xml), targetTopic);

            Trace.WriteLine(@"Generating target file: " + targetTopic);
            FileSystem.Shared.DeleteFile(temp);
            FileSystem.Shared.DeleteFile(validatedTopic);
        }

        // Collect all the external resources, maintain order and import
        UrlList CollectResources(HtmlDocument doc, IUrl source)
        {
            // Returns the files linked from the document that exist on disk, each tagged with the
            // URL it was found in. Links with a # fragment, snippet links and non-file URIs are
            // ignored, and missing files are logged against the document's path. For a stylesheet
            // link, the files it links to, nested sheets included, are added before the sheet
            // itself.
            UrlList urlList = new UrlList();

            // Iterate through document to see if there are any links in it
            foreach (Url link in doc.CollectLinks(CollectionMethod.ResolveResource))
            {
                Uri external = new Uri(link.ToString());

                // Don't import any blank # or special styles
                if (String.IsNullOrEmpty(link.Fragment) || !link.Fragment.StartsWith("#"))
                {
                    if (!link.HasExtensionIn(FileExtensions.Snippet) && external.IsFile)
                    {
                        if (!link.DoesFileExist())
                        {
                            LogEntry log = new LogEntry(String.Format(S.Get(58, "Unable to locate resource: \"{0}\""), link.NormalizedPlainPath));
                            log.File = doc.SourceUrl.NormalizedPlainPath;

                            ExecContext.LogException(log);
                        }
                        else if (!urlList.Contains(link))
                        {
                            // The Tag records the parent document, which
                            // OrderResourcesForProcessing uses to group resources by nesting
                            // depth.
                            link.Tag = source;

                            // Resolve nest resources from stylesheets
                            if (link.HasExtensionIn(FileExtensions.StyleSheet))
                            {
                                // Collect the list and add it to the existing list
                                UrlList styleSheetResourceList = CollectStyleSheetResources(link);

                                urlList.AppendUnique(styleSheetResourceList);
                            }

                            // Add url to the current list
                            urlList.AddUnique(link);
                        }
                    }
                }
            }

            return urlList;
        }

        // Collect the resources a stylesheet links to, nested stylesheets included
        UrlList CollectStyleSheetResources(Url resource)
        {
            // Walks a stylesheet's links depth first and tags each URL with the sheet that links
            // to it. A nested sheet's own links follow right after that sheet in the list.
            UrlList list = new UrlList();
            using (CssLinkManager linkSrc = CssLinkManager.Create(resource))
            {
                linkSrc.Parse();

                foreach (Url url in linkSrc.Links)
                {
                    url.Tag = resource;

                    // Collect all the external resources
                    list.AddUnique(url);

                    // Just for sheets, we'll do more processing while we're here
                    if (url.HasExtensionIn(FileExtensions.StyleSheet))
                    {
                        UrlList nestedList = CollectStyleSheetResources(url);
                        list.AppendUnique(nestedList);
                    }
                }
            }

            return list;
        }

        // Reorder child resources to parents don't rename
        UrlList OrderResourcesForProcessing(UrlList resources, IUrl source)
        {
            // Initialize locals
            UrlList orderedList = source.ToUrlList();
            // Works in generations. The first round takes the resources whose Tag is source, and
            // each later round takes those whose Tag is among the previous round's picks. Every
            // pick is inserted at the front, so deeper resources come first. Example: resources
            // [c.png under a.css, a.css, b.png]; round one gives [b.png, a.css], and round two
            // gives [c.png, b.png, a.css], which stops the loop at three items.
            UrlList completeList = new UrlList();
            UrlList newlyAddedList = new UrlList();

            // Iterate through list
            while (completeList.Count < resources.Count)
            {
                // Reset execution conditions
                newlyAddedList.Clear();

                // Search for items with a parent that match our current collection
                foreach (Url currentUrl in resources)
                {
                    IUrl parentUrl = (IUrl)currentUrl.Tag;

                    // Check for match and process
                    if (orderedList.Contains(parentUrl))
                    {
                        completeList.Insert(0, currentUrl);
                        newlyAddedList.Add(currentUrl);
                    }
                }

                // Replace list with items that have been added
                orderedList.Clear();
                orderedList.AddRange(newlyAddedList);
            }

            return completeList;
        }

        /// <summary>
        /// Rewrites the links of the stylesheet at source for its new place at target and returns
        /// the new text without writing it. Every link is cut to its file name and pointed into the
        /// resources subfolder for its extension, relative to the target's folder. Links whose
        /// extension is in no list point at the resources folder itself. This matches where
        /// ImportResource puts each kind of file.
        /// </summary>
        String UpdateStyleSheetLinks(IUrl source, IUrl target)
        {
            // Path of the resources folder relative to the folder that the rewritten sheet will
            // sit in.
            IUrl resourcesFolder = mProject.ResourcesFolder.ToRelative(target.ToFolder());

            using (CssLinkManager linkSrc = CssLinkManager.Create(source))
            {
                linkSrc.BaseUrl = resourcesFolder;
                linkSrc.Parse();

                StringList imageList = new StringList(FileExtensions.Image, ';');
                StringList styleSheetList = new StringList(FileExtensions.StyleSheet, ';');
                StringList multimediaList = new StringList(FileExtensions.Multimedia, ';');
                StringList snippetList = new StringList(FileExtensions.Snippet, ';');
                StringList audioList = new StringList(FileExtensions.Audio, ';');

                // knownExtensions is the case-insensitive union of all five lists. Each link
                // extension outside it is collected once into unknownExtensions.
                StringList knownExtensions = imageList.Clone();
                knownExtensions.AddUniqueNoCase(styleSheetList);
                knownExtensions.AddUniqueNoCase(multimediaList);
                knownExtensions.AddUniqueNoCase(snippetList);
                knownExtensions.AddUniqueNoCase(audioList);

                StringList unknownExtensions = new StringList(';');

                foreach (Url link in linkSrc.Links)
                {
                    if (!link.HasExtensionIn(knownExtensions))
                    {
                        unknownExtensions.AddUniqueNoCase(link.Extension);
                    }
                }

                // Links become bare file names first, so each ToAbsoluteLinks call below starts
                // from a name alone and adds only its own folder.
                linkSrc.ToFileNameOnlyLinks();
                linkSrc.ToAbsoluteLinks(resourcesFolder, unknownExtensions);

                linkSrc.BaseUrl = resourcesFolder.AddFolder("Images");
                linkSrc.ToAbsoluteLinks(linkSrc.BaseUrl, imageList);

                linkSrc.BaseUrl = resourcesFolder.AddFolder("StyleSheets");
                linkSrc.ToAbsoluteLinks(linkSrc.BaseUrl, styleSheetList);

                linkSrc.BaseUrl = resourcesFolder.AddFolder("Multimedia");
                linkSrc.ToAbsoluteLinks(linkSrc.BaseUrl, multimediaList);

                linkSrc.BaseUrl = resourcesFolder.AddFolder("Snippets");
                linkSrc.ToAbsoluteLinks(linkSrc.BaseUrl, snippetList);

                linkSrc.BaseUrl = resourcesFolder.AddFolder("Audio");
                linkSrc.ToAbsoluteLinks(linkSrc.BaseUrl, audioList);

                return linkSrc.TokenCollection.ToString();
            }
        }

        /// <summary>
        /// Converts every stylesheet listed among the source files, plus the files they link to,
        /// into the project's stylesheet folder, keeping only the file name.
        /// </summary>
        void ImportStyleSheets()
        {
            Queue<IUrl> cssQueue = new Queue<IUrl>();

            foreach (AccessFile file in mSourceFiles)
            {
                Url fileUrl = new Url(file.Name);
                if (fileUrl.HasExtensionIn(FileExtensions.StyleSheet))
                {
                    // Source file names are resolved against ProjectSourceFolder before they are
                    // queued.
                    cssQueue.Enqueue(mProjectSourceFolder.AddFile(fileUrl.ToString()));
                }
            }

            while (cssQueue.Count > 0)
            {
                // Get the URL
                IUrl cssUrl = cssQueue.Dequeue();

                if (cssUrl.DoesFileExist())
                {
                    // Sheets that already have a map entry are skipped, so a sheet reached both
                    // directly and through a link is converted only once.
                    if (!mGenericFilesMap.TryGetValue(cssUrl, out KeyValuePair<IUrl, IUrl> pair))
                    {
                        IUrl targetPath;
                        CssTokenCollection tokens = null;

                        targetPath = mProject.StylesheetFolder.AddFile(cssUrl.Name);

                        try
                        {
                            tokens = CssTokenCollection.Create(cssUrl, new NameTable());
                            tokens.Parse();

                            using (CssLinkManager linkSrc = CssLinkManager.Create(tokens))
                            {
                                // Change base so linkSrc doesn't work relative from pluginApp
                                linkSrc.BaseUrl = new Url(cssUrl.ToKnownFolder());
                                linkSrc.Parse();

                                foreach (Url url in linkSrc.Links)
                                {
                                    Url checkPath = new Url(mProject.StylesheetFolder.AddFile(url.Name));

                                    // Check if it needs importing
                                    if (url.DoesFileExist() && !checkPath.DoesFileExist() && !mGenericFilesMap.ContainsKey(url))
                                    {
                                        cssQueue.Enqueue(url);
                                    }
                                }

                                // Styles are removed through TopicConverter.RemoveiWriteStyles
                                // before the tokens are loaded into a sheet.
                                HtmlKit.TopicConverter.RemoveiWriteStyles(ref tokens);

                                CssStylesheet sheet = new CssStylesheet();

                                bool isValidCss = true;

                                try 
                                {
                                    // A CssException during load or conversion falls back to a
                                    // plain copy. That sheet gets no map entry, so
                                    // LookUpMasterStylesheet cannot return it, and ImportResource
                                    // will process it if a topic links to it.
                                    sheet.Load(tokens);

                                    ConvertCSS(sheet);
                                }
                                catch (CssException)
                                {
                                    isValidCss = false;
                                    FileSystem.Shared.TryCopyFile(cssUrl, targetPath);
                                    FileSystem.Shared.TrySetReadOnly(targetPath, false);
                                }

                                // Add new CSS style sheet to the cache
                                StylesheetCache.Set(sheet);

                                if (isValidCss)
                                {
                                    ExecContext.LogStandard(S.Get(59, "Importing: ") + targetPath.Name);

                                    sheet.Save(targetPath);

                                    mGenericFilesMap.Add(cssUrl, new KeyValuePair<IUrl, IUrl>(null, targetPath));

                                    ThrowOnAborted();
                                }
                            }
                        }
                        finally
                        {
                            if (tokens != null)
                            {
                                // tokens is disposed in finally, so it is released even when
                                // parsing, conversion or saving throws.
                                tokens.Dispose();
                                tokens = null;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For each source selector that has a rule in the sheet, adds a rule for the given element
        /// and class built from that rule's declarations. The source rules stay in the sheet, and
        /// selectors without a rule are skipped.
        /// </summary>
        void ConvertCSS(CssStylesheet sheet)
        {
            // Convert C1HExpandText to MadElements
            AddRuleSet(sheet, ".C1HExpandText", "MadCap|expandingBody", "expandtext");

            // Convert C1HPopupText to MadElements
            AddRuleSet(sheet, ".C1HPopupText", "MadCap|popupBody", "popuptext");

            // Convert c1sectionexpanded to MadElements
            AddRuleSet(sheet, "c1sectionexpanded", "MadCap|toggler", "sectionexpanded");

            // Convert c1sectioncollapsed to MadElements
            AddRuleSet(sheet, "c1sectioncollapsed", "MadCap|toggler", "sectioncollapsed");

            // Convert .C1SectionEnd to toggler text
            AddRuleSet(sheet, ".C1SectionEnd", "div", "togglertext");
        }

        static void AddRuleSet(CssStylesheet sheet, String name, String tagName, string className)
        {
            CssSelectorItem selector = CssReader.TryParseSelector(name);

            CssRulesetItem rule = sheet.FindRule(selector);

            if (rule != null)
            {
                sheet.AddRule(tagName, className).Set(rule);
            }
        }

        /// <summary>
        /// Looks up one rule by the three selectors together, copies it to a new element and class
        /// rule when found, and then passes it to Remove.
        /// </summary>
        static void ConvertRules(CssStylesheet sheet, string name1, string name2, string name3, string tagName, string className)
        {
            List<CssSelectorItem> selects = new List<CssSelectorItem>();
            CssSelectorItem select1 = CssReader.TryParseSelector(name1);
            CssSelectorItem select2 = CssReader.TryParseSelector(name2);
            CssSelectorItem select3 = CssReader.TryParseSelector(name3);

            selects.Add(select1);
            selects.Add(select2);
            selects.Add(select3);

            CssRulesetItem rule = sheet.FindRule(selects);

            if (rule != null) sheet.AddRule(tagName, className).Set(rule);

            sheet.Remove(rule);
        }

        /// <summary>
        /// Routes through ImportResource, so the sheet is link-rewritten and placed under the
        /// StyleSheets resources folder.
        /// </summary>
        void ImportStyleSheet(Url resource)
        {
            // Import style sheets
            ImportResource(resource);
        }

        /// <summary>
        /// Reads the document as a table: each tr whose first td holds a usable name becomes one
        /// .flsnp file, with the second td as the body. One CatapultSnippetFile is reused, and its
        /// Document is replaced for every row.
        /// </summary>
        void ImportSnippets(HtmlDocument document)
        {
            CatapultSnippetFile file = new CatapultSnippetFile(mProject);

            // Iterate through the table and get the relevant data
            bool topicTitle = true;
            string head = "";
            string body = "";
            for (int i = 0; i < document.Elements.Count; i++)
            {
                HtmlElementNode node = document.Elements[i];

                if (node.TagName.EqualsIgnoreCase("tr"))
                {
                    for (int j = 0; j < node.ChildNodeCollection.Count; j++)
                    {
                        HtmlElementNode element = node.ChildNodeCollection[j] as HtmlElementNode;

                        if (element != null && element.TagName.EqualsIgnoreCase("td"))
                        {
                            // Within a row the first td is the name and the second is the body.
                            // The break after saving means any further cells of that row are
                            // ignored.
                            if (topicTitle)
                            {
                                head = element.InnerText;
                                topicTitle = false;
                            }
                            else
                            {
                                // body keeps the cell's inner markup, trimmed, so formatting
                                // survives, while head keeps only the text.
                                body = element.InnerXml().Trim();
                                topicTitle = true;

                                // Upon row completion, we need to set the body and save it
                                if (topicTitle && !string.IsNullOrEmpty(head))
                                {
                                    file.Document = XmlDocumentWrapper.CreateEmptyMadCapXhtmlTopic(true);

                                    XmlElement topicBody = file.AcquireBody();
                                    topicBody.InnerXml = body;

                                    head = head.Replace("\r", "");
                                    head = head.Replace("\n", "");
                                    head = head.Trim();

                                    // Keep only letters, digits and whitespace
                                    head = new string(head.Where(c => char.IsWhiteSpace(c) || char.IsLetterOrDigit(c)).ToArray());

                                    if (string.IsNullOrEmpty(head))
                                    {
                                        break;
                                    }

                                    ExecContext.LogStandard(S.Get(60, "Creating: ") + head + ".flsnp");

                                    IUrl targetPath = mProject.SnippetFolder.AddFile(head + ".flsnp");

                                    XmlDocumentWrapper.SaveAsXhtml(file.Document, targetPath);

                                    if (targetPath.DoesFileExist())
                                    {
                                        HtmlDocument doc = new HtmlDocument();
                                        doc.TryLoad(targetPath);

                                        // The snippet is converted after it is saved, with no
                                        // AccessFile, and then saved again.
                                        mConverter.ConvertTopic(doc, null);

                                        doc.Save();

                                        if (!mGenericFilesMap.Keys.Contains(targetPath))
                                        {
                                            // The snippet maps to itself, so the link pass reopens
                                            // it by its snippet extension and rewrites its links.
                                            mGenericFilesMap.Add(targetPath, new KeyValuePair<IUrl, IUrl>(null, targetPath));
                                        }
                                    }

                                    ThrowOnAborted();

                                    break;
                                }
                            }
                        }
                    }
                    // Reset after each row, so a row with only a name cell does not carry that
                    // name into the next row.
                    topicTitle = true;
                }
            }
        }

        bool IsGlossaryFile(AccessFile file)
        {
            // Iterate through the extenders to find a matching definition file
            foreach (AccessExtender extender in mExtenders)
            {
                // Embedded topics are never glossaries. Otherwise the result is true when any
                // extender reports the file's ID as a glossary file.
                if (!file.IsEmbeddedTopic && extender.IsGlossaryFile(file.ID))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds Glossary.flglo from p elements. A paragraph with class GlossaryHeading starts a
        /// term, and the other paragraphs form its definition. Example: H1, P a, P b, H2, P c gives
        /// H1 defined as " a b" and H2 defined as " c".
        /// </summary>
        void ImportGlossaryFile(HtmlDocument document)
        {
            CatapultGlossaryFile glossaryFile = new CatapultGlossaryFile(mProject);

            // Create a blank XML document
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = "<CatapultGlossaryFile/>";
            glossaryFile.Document = doc;

            // Iterate through glossary terms, denoted by their paragraph class of "GlossaryHeading"
            string head = "";
            string body = "";
            for (int i = 0; i < document.Elements.Count; i++)
            {
                HtmlElementNode node = document.Elements[i];
                
                if (node != null && node.TagName.EqualsIgnoreCase("p"))
                {
                    // A heading first defines the term collected so far, then starts a new one. A
                    // heading with no paragraphs after it is overwritten by the next heading and
                    // produces no term. Paragraphs before the first heading are defined under an
                    // empty name.
                    if(node.GetAttributeValueNoCase("class").EqualsIgnoreCase("GlossaryHeading"))
                    {
                        if(!String.IsNullOrEmpty(body))
                        {
                            glossaryFile.DefineGlossaryTerm(head, body);
                            body = "";
                        }
                        
                        head = node.InnerText;
                    }
                    else
                    {
                        RemoveAllSpanChildren(node);
                        // Each paragraph adds a space and then its text, so a definition always
                        // starts with a space.
                        body = body + " " + node.InnerText;
                    }
                }

                // The last element of the document defines the final term, whatever kind of
                // element it is.
                if (i == (document.Elements.Count - 1) && !string.IsNullOrEmpty(body))
                {
                    glossaryFile.DefineGlossaryTerm(head, body);
                }
            }

            // Save glossary file
            ExecContext.LogStandard(S.Get(61, "Creating: Glossary.flglo"));

            IUrl targetPath = mProject.GlossaryFolder.AddFile("Glossary.flglo");

            XmlDocumentWrapper.SaveAsXhtml(glossaryFile.Document, targetPath);
            ThrowOnAborted();
        }

        /// <summary>
        /// Walks the children from last to first so that removals do not shift the indices still to
        /// be visited. It recurses into each child before checking whether that child is itself a
        /// C1HSecondaryPart span; spans with other classes stay.
        /// </summary>
        void RemoveAllSpanChildren(HtmlElementNode node)
        {
            // Remove all spans that are tagged with a reference character
            for (int i = node.ChildNodeCollection.Count - 1; i >= 0; i--)
            {
                HtmlElementNode childNode = node.ChildNodeCollection[i] as HtmlElementNode;

                if (childNode != null && childNode.ChildNodeCollection.Count > 0)
                {
                    RemoveAllSpanChildren(childNode);
                }

                if (childNode != null && childNode.TagName.EqualsIgnoreCase("span"))
                {
                    if (childNode.GetAttributeValueNoCase("class").EqualsIgnoreCase("C1HSecondaryPart"))
                    {
                        childNode.ParentNode.RemoveChild(childNode);
                    }
                }
            }
        }

        void ImportTargetFiles()
        {
            // Generate target files for each target file specified
            foreach (KeyValuePair<string, string> pair in mTargetsMap)
            {
                CatapultTargetFile file = new CatapultTargetFile(mProject);

                // Clean up XML
                XmlDocument doc = new XmlDocument();
                doc.InnerXml = CatapultTargetFile.RootNodeMarkup;
                file.Document = doc;

                // The include expression names a tag of the same name in the Targets tag set
                // written by ImportConditionTagSets; for example, a target Web Help gets
                // include["Targets.Web Help"].
                string includeValue = "Targets." + pair.Key;

                file.SetFileVersion();
                file.SetConditionalExpression("include[\"" + includeValue + "\"]", null);
                file.Type = pair.Value;

                // Set Glossary Term Conversion per target
                XmlNodeWrapper.SetAttribute(file.Document.DocumentElement, "GlossaryTermConversion", "marked");

                // The master stylesheet is set only when the target's Stylesheet extender leads to
                // a sheet that ImportStyleSheets mapped. The path is stored relative to the
                // project root.
                if (LookUpMasterStylesheet(pair.Key) != null)
                {
                    file.MasterStylesheet = LookUpMasterStylesheet(pair.Key).ToRootFrom(mProject.BaseUrl).ToFileSystemPath();
                }

                // Set the MasterTOC attribute
                Url newUrl = new Url(mProject.TocFolder + pair.Key + ".fltoc");

                // MasterToc points at the .fltoc file with the target's name, which ImportTOCs
                // writes later under the same cleaned name.
                XmlNodeWrapper.SetAttribute(file.Document.DocumentElement, "MasterToc", newUrl.ToRootFrom(mProject.BaseUrl).ToFileSystemPath());

                // Choose skin based on type
                Url newSkin = null;
                // Only HtmlHelp and WebHelp2 targets get a Skin attribute; other output types are
                // written without one.
                if(pair.Value == "HtmlHelp")
                {
                    newSkin = new Url(mProject.SkinFolder + "Default.flskn");
                }
                else if (pair.Value == "WebHelp2")
                {
                    newSkin = new Url(mProject.SkinFolder + "HTML5 - Top Navigation.flskn");
                }

                if(newSkin != null)
                {
                    XmlNodeWrapper.SetAttribute(file.Document.DocumentElement, "Skin", newSkin.ToRootFrom(mProject.BaseUrl).ToFileSystemPath());
                }

                // Set a printed output element
                XmlNode printedChild = file.Document.DocumentElement.AddChild("PrintedOutput");
                printedChild.SetAttribute("GenerateTOCProxy", true);
                printedChild.SetAttribute("GenerateIndexProxy", true);
                printedChild.SetAttribute("GenerateGlossaryProxy", true);

                // Set useful variables in here
                XmlNode variableChild = file.Document.DocumentElement.AddChild("Variables");
                foreach (KeyValuePair<string, Dictionary<string, string>> pair2 in mTargetVariables)
                {
                    if (pair2.Key == pair.Key)
                    {
                        foreach (KeyValuePair<string, string> pair3 in pair2.Value)
                        {
                            XmlNode variableItem = variableChild.AddChild("Variable");
                            // Variable names get the prefix Variables/, which matches the set file
                            // Variables.flvar written by ImportVariableFile.
                            variableItem.SetAttribute("Name", "Variables/" + pair3.Key);
                            variableItem.InnerText = pair3.Value;
                        }
                    }
                }

                // If the Variables element is empty, remove it
                if (variableChild.ChildNodes.Count == 0)
                {
                    // A target with no target-specific variables is written without a Variables
                    // element.
                    variableChild.RemoveNode();
                }

                ExecContext.LogStandard(S.Get(62, "Creating: ") + pair.Key + ".fltar");

                IUrl targetFilePath = mProject.TargetFolder.AddFile(pair.Key + ".fltar");

                XmlDocumentWrapper.SaveAsXhtml(file.Document, targetFilePath);
                // Every WebHelp2 target is offered as the primary target, in map order.
                if(pair.Value == "WebHelp2")
                {
                    mProject.TrySetPrimaryTargetPath(targetFilePath.ToString());
                }
                ThrowOnAborted();
            }
        }

        /// <summary>
        /// Follows a chain of IDs: target type name to type ID, then the extender with that ID on
        /// table targets named Stylesheet, then its AccessFileNumber to a source file, then that
        /// file's map entry. It returns the imported path, or null if any link in the chain is
        /// missing.
        /// </summary>
        IUrl LookUpMasterStylesheet(string type)
        {
            // Iterate through target types until we find our target
            foreach (AccessTargetType tempType in mTargetTypes)
            {
                if (tempType.Name.EqualsIgnoreCase(type))
                {
                    // Iterate through the extenders to find a matching definition file
                    foreach (AccessExtender tempExtender in mExtenders)
                    {
                        if (tempType.ID == tempExtender.ID && tempExtender.Table.EqualsIgnoreCase("targets") && tempExtender.Name.EqualsIgnoreCase("Stylesheet"))
                        {
                            // Search through source files for a match and construct a URL from it
                            foreach (AccessFile sourceFile in mSourceFiles)
                            {
                                if (tempExtender.AccessFileNumber == sourceFile.ID)
                                {
                                    Url fileUrl = new Url(mProjectSourceFolder + sourceFile.Name);

                                    // Grab the URL that corresponds to it
                                    if (mGenericFilesMap.TryGetValue(fileUrl, out KeyValuePair<IUrl, IUrl> pair))
                                    {
                                        return pair.Value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // If we failed, return nothing
            return null;
        }

        void ImportTOCs(string targetType)
        {
            // Split TOC list into multiple lists untill we only have target-specific TOCs
            // If we couldn't find any target specific TOCs then default to target 0
            int targetID = mTargetTypes.First(x => x.Name.EqualsIgnoreCase(targetType)).ID;
            // First cannot fail here, because every call passes a name taken from mTargetTypes.
            // The items with this target's ID are used; when there are none, the items with
            // TargetID 0 serve this target.
            List<AccessTOCTopic> targetTOC = mTOCTopics.FindAll(x => x.TargetID == targetID);
            if(targetTOC.Count == 0)
            {
                targetTOC = mTOCTopics.FindAll(x => x.TargetID == 0);
            }

            // Check for initial starting TOC
            AccessTOCTopic currentTOC = targetTOC.Find(x => x.Parent == 0 && x.Previous == 0);
            // Without an item that has neither a parent nor a predecessor, no TOC file is written
            // for this target.
            if(currentTOC == null)
            {
                return;
            }

            List<AccessTOCTopic> TOCList = new List<AccessTOCTopic>();
            // Populate TOCList with initial starting point
            if (!TOCList.Contains(currentTOC))
            {
                TOCList.Add(currentTOC);
                targetTOC.Remove(currentTOC);
            }

            // Add all top items
            Queue<AccessTOCTopic> todoList = new Queue<AccessTOCTopic>(targetTOC.FindAll(x => x.Parent == 0));

            // Orders the top level by following the Previous links. Items whose predecessor
            // never appears are left once a whole round finds no match, and go at the end.
            int unmatched = 0;
            // Orders the top level by following Previous links. Example: root A(id 1), queue
            // [C(prev 2), B(prev 1)]. C is requeued with the unmatched count at 1, B follows A and
            // resets the count, and then C follows B. An item whose predecessor never appears
            // stops the loop once a whole pass of the queue finds no match.
            while (todoList.Count > unmatched)
            {
                AccessTOCTopic checkTOC = todoList.Dequeue();

                // Check if it is a sibling of the current topic
                if (currentTOC.ID == checkTOC.Previous && !TOCList.Contains(checkTOC))
                {
                    TOCList.Add(checkTOC);
                    targetTOC.Remove(checkTOC);
                    currentTOC = checkTOC;
                    unmatched = 0;
                }
                else
                {
                    todoList.Enqueue(checkTOC);
                    unmatched++;
                }
            }
            // Unplaced top-level items are appended in queue order and taken out of targetTOC, so
            // PopulateSubtopics sees only the remaining nested items.
            TOCList.AddRange(todoList);
            targetTOC.RemoveAll(x => todoList.Contains(x));

            foreach (AccessTOCTopic tempTOC in TOCList)
            {
                // AccessTOCTopic objects are shared between target types, so Subtopics and
                // Processed persist from one call to the next. When two targets use the same
                // items, the later call reuses the trees built earlier.
                PopulateSubtopics(tempTOC, targetTOC);
            }
            
            // Load in name correlate map
            Dictionary<int, string> nameMap = new Dictionary<int, string>();
            // Maps each TopicID to the source file's base name, and the first file for an ID wins.
            // Embedded topic files added to mSourceFiles during conversion are included.
            foreach (AccessFile tempFile in mSourceFiles)
            {
                if (!nameMap.Keys.Contains(tempFile.TopicID))
                {
                    Url fileUrl = new Url(tempFile.Name);
                    nameMap.Add(tempFile.TopicID, fileUrl.NameWithoutExtension);
                }
            }

            // Iterate through list and generate Flare TOC markup
            CatapultTocFile file = new CatapultTocFile(mProject);
            foreach (AccessTOCTopic tempTOC in TOCList)
            {
                XmlNode node = file.Document.DocumentElement.AddChild("TocEntry");

                BuildTOCFile(nameMap, node, tempTOC);

                // Top-level entries left without attributes, because their topic row was not
                // found, are removed.
                if (node.Attributes.Count == 0)
                {
                    node.RemoveNode();
                }
            }

            ExecContext.LogStandard(S.Get(63, "Creating: ") + targetType + ".fltoc");

            IUrl tocPath = mProject.TocFolder.AddFile(targetType + ".fltoc");
            XmlDocumentWrapper.SaveAsXhtml(file.Document, tocPath);

            // If we're making a NetHelp target let's set it as the default TOC
            if(targetType.EqualsIgnoreCase("NetHelp"))
            {
                mProject.SetDefaultMasterTocUrl();
                mProject.SetMasterTocUrl(tocPath.ToString());
                mProject.Save();
            }
            ThrowOnAborted();
        }

        void PopulateSubtopics(AccessTOCTopic currentTOCTopic, List<AccessTOCTopic> targetTOC)
        {
            // Runs once per item: an item that already has subtopics, or is marked Processed, is
            // left as it is.
            if (currentTOCTopic.Subtopics.Count == 0 && !currentTOCTopic.Processed)
            {
                // Find any TOC items that are children of the current TOC topic
                List<AccessTOCTopic> childrenTOCTopics = targetTOC.FindAll(x => x.Parent == currentTOCTopic.ID);

                // If we found some, start plotting out their stuff
                if (childrenTOCTopics != null && childrenTOCTopics.Count > 0)
                {
                    // Set up the initial TOC head
                    AccessTOCTopic initialTOC = childrenTOCTopics.Find(x => x.Previous == 0);

                    // Stop the method if can't find an initial topic
                    if (initialTOC == null)
                    {
                        // Without a first child, meaning one whose Previous is 0, the item stays
                        // unprocessed and gets no children.
                        return;
                    }

                    // Add the item if it is not in their collection
                    if (!currentTOCTopic.Subtopics.Contains(initialTOC))
                    {
                        currentTOCTopic.Subtopics.Add(initialTOC);
                        childrenTOCTopics.Remove(initialTOC);

                        PopulateSubtopics(initialTOC, targetTOC);
                    }

                    // Store any topics that don't match up for reprocessing
                    List<AccessTOCTopic> missingTopics = new List<AccessTOCTopic>();

                    // Iterate through the items and assign children
                    Queue<AccessTOCTopic> todoList = new Queue<AccessTOCTopic>(childrenTOCTopics);

                    // Tell the current topic that it has been processed
                    currentTOCTopic.Processed = true;

                    // A predecessor under another parent never comes, so a whole round without
                    // a match ends the loop and the rest count as missing.
                    int unmatched = 0;
                    // Follows Previous links among the children: a child whose Previous is the
                    // last placed sibling is appended and expanded at once. For example, head A
                    // followed by B(prev A) and C(prev B) places A, B and C in that order.
                    while (todoList.Count > unmatched)
                    {
                        AccessTOCTopic currentTopic = todoList.Dequeue();

                        // Check if it is a sibling of the current topic
                        if (initialTOC.ID == currentTopic.Previous && !currentTOCTopic.Subtopics.Contains(currentTopic))
                        {
                            currentTOCTopic.Subtopics.Add(currentTopic);
                            targetTOC.Remove(currentTopic);
                            initialTOC = currentTopic;
                            unmatched = 0;

                            PopulateSubtopics(initialTOC, targetTOC);
                        }
                        else
                        {
                            // predecessor is searched in targetTOC, which holds the items not yet
                            // removed by any placement. siblingWithSamePrevious catches a second
                            // child that claims the same predecessor as a child already placed.
                            AccessTOCTopic predecessor = targetTOC.Find(x => x.ID == currentTopic.Previous);
                            AccessTOCTopic siblingWithSamePrevious = currentTOCTopic.Subtopics.Find(x => x.Previous == currentTopic.Previous);

                            // Check if there is a predecessor still to place and no sibling already placed after it; otherwise the topic is missing
                            if (predecessor != null && siblingWithSamePrevious == null)
                            {
                                todoList.Enqueue(currentTopic);
                                unmatched++;
                            }                 // Missing topic, move to end of the line for reprocessing
                            else
                            {
                                targetTOC.Remove(currentTopic);
                                missingTopics.Add(currentTopic);
                                unmatched = 0;
                            }
                        }
                    }
                    // Items still queued when a whole pass found no match join missingTopics.
                    targetTOC.RemoveAll(x => todoList.Contains(x));
                    missingTopics.AddRange(todoList);

                    // Assign nodes to a home if they didn't have one
                    for (int i = 0; i < missingTopics.Count; i++)
                    {
                        // Missing children are appended after the ordered ones. Each is expanded
                        // only if its predecessor is among this item's subtopics.
                        currentTOCTopic.Subtopics.Add(missingTopics[i]);

                        AccessTOCTopic missingTopicCheck = currentTOCTopic.Subtopics.Find(x => x.ID == missingTopics[i].Previous);

                        if (missingTopicCheck != null)
                        {
                            PopulateSubtopics(missingTopics[i], targetTOC);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Children are written before this entry's own attributes, and a child left without
        /// attributes is removed. A topic whose row is missing therefore drops its whole subtree.
        /// </summary>
        void BuildTOCFile(Dictionary<int, string> names, XmlNode entryNode, AccessTOCTopic TOCTopic)
        {
            AccessTopic topicEntry = mTopics.Find(x => x.ID == TOCTopic.TopicID);
            if(topicEntry == null)
            {
                return;
            }
            String title = "";
            Url url = new Url(topicEntry.Url);

            // Fix duplicate topic names using their ascii map
            if(names.ContainsKey(topicEntry.ID))
            {
                // When a source file carries this topic's ID, the file's base name is used as both
                // title and file name, with the extension of the topic URL. For example, a file
                // Intro.xml with topic URL intro.htm gives the title Intro and the link
                // Content/Intro.htm. Otherwise the topic's own title and URL are used.
                names.TryGetValue(topicEntry.ID, out title);
                url = new Url(mProject.ContentFolder.AddFile(title + "." + url.Extension));
            }
            else
            {
                title = topicEntry.Title;
                url = new Url(mProject.ContentFolder.AddFile(topicEntry.Url));
            }

            if (TOCTopic.Subtopics.Count > 0)
            {
                // Descend deeper using the target list
                foreach (AccessTOCTopic topic in TOCTopic.Subtopics)
                {
                    XmlNode node = entryNode.AddChild("TocEntry");
                    BuildTOCFile(names, node, topic);

                    if (node.Attributes.Count == 0)
                    {
                        node.RemoveNode();
                    }
                }
            }

            entryNode.SetAttribute("Title", title);
            // The link is stored relative to the project root.
            entryNode.SetAttribute("Link", url.ToRootFrom(mProject.BaseUrl).ToFileSystemPath());
        }

        /// <summary>
        /// Builds a skin with a fixed 800 by 600 window at the top left and TOC, Index and
        /// Community tabs, with TOC as the default tab. It then writes the skin file named after
        /// skinType to the skin folder. HtmlHelp adds Index and HtmlHelpOptions children, and
        /// WebHelp2 adds SkinType and EnableButtonCaptions attributes.
        /// </summary>
        void CreateSkin(string skinType)
        {
            CatapultSkinFile file = new CatapultSkinFile(mProject);

            // Clean up XML
            XmlDocument doc = new XmlDocument();
            doc.InnerXml = CatapultSkinFile.RootNodeMarkup;
            file.Document = doc;
            file.SetFileVersion();

            // Add initial attributes
            if(skinType == "WebHelp2")
            {
                file.Document.DocumentElement.SetAttribute("SkinType", skinType);
            }

            file.Document.DocumentElement.SetAttribute("Version", "1");
            file.Document.DocumentElement.SetAttribute("Anchors", "Width,Height");
            file.Document.DocumentElement.SetAttribute("Width", "800");
            file.Document.DocumentElement.SetAttribute("Height", "600");
            file.Document.DocumentElement.SetAttribute("Top", "0");
            file.Document.DocumentElement.SetAttribute("Left", "0");
            file.Document.DocumentElement.SetAttribute("Bottom", "0");
            file.Document.DocumentElement.SetAttribute("Right", "0");
            file.Document.DocumentElement.SetAttribute("Tabs", "TOC,Index,Community");
            file.Document.DocumentElement.SetAttribute("DefaultTab", "TOC");
            file.Document.DocumentElement.SetAttribute("UseBrowserDefaultSize", "True");
            file.Document.DocumentElement.SetAttribute("UseDefaultBrowserSetup", "True");

            // Add other attributes because Flare does not like Snippets
            // Nodes are added based on important Flare ordering and may not be arranged in a good order
            if(skinType == "HtmlHelp")
            {
                XmlNode indexChild = file.Document.DocumentElement.AddChild("Index");
                indexChild.SetAttribute("BinaryStorage", "True");

                XmlNode helpChild = file.Document.DocumentElement.AddChild("HtmlHelpOptions");
                helpChild.SetAttribute("ShowMenuBar", "False");
                helpChild.SetAttribute("TopmostWindowStyle", "False");
                helpChild.SetAttribute("Buttons", "Hide,Locate,Back,Forward,Stop,Refresh,Home,Font,Print");
                helpChild.SetAttribute("EnableButtonCaptions", "True");
            }
            else if (skinType == "WebHelp2")
            {
                file.Document.DocumentElement.SetAttribute("EnableButtonCaptions", "True");
            }

            ExecContext.LogStandard(S.Get(64, "Creating: ") + skinType + ".flskn");

            IUrl skinPath = mProject.SkinFolder.AddFile(skinType + ".flskn");

            XmlDocumentWrapper.SaveAsXhtml(file.Document, skinPath);
            ThrowOnAborted();
        }

        /// <summary>
        /// Deletes each temporary copy still on disk, then the temp folder under the source project
        /// folder. Both steps use the Try methods of FileSystem.
        /// </summary>
        public override void CleanUp()
        {
            // Remove excess docs
            if (mExcessDocuments != null)
            {
                foreach (Url doc in mExcessDocuments)
                {
                    if (doc.DoesFileExist()) 
                    {
                        FileSystem.Shared.TryDeleteFile(doc);
                    }
                }

                Url temp =  new Url(mProjectSourceFolder + "/Flare_Temp/");
                if(temp.DoesDirectoryExist())
                {
                    FileSystem.Shared.TryDeleteFolder(temp);
                }
            }
        }
    }
}
