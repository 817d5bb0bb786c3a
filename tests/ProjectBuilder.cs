/*
 * Builds a throwaway legacy help project for the tests and runs the importer on it. The
 * constructor makes a unique temp folder with a Source subfolder and creates every Schema table in
 * Project.d2h. Row inserts one row per call and File writes source files; both return the builder,
 * so calls chain. Importer wires a D2HImporter to that database and to the Output folder, Import
 * runs it to completion, and Dispose deletes the whole folder. RecordingContext keeps what the
 * importer logs so tests can inspect it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;
using TELTATRO.CatapultD2HImportKit;
using TELTATRO.CatapultProjectKit;
using TELTATRO.CoreKit;

namespace D2HImport.Tests
{
	/// <summary>
	/// A legacy help project in a temp folder: an SQLite project database with the tables and columns
	/// that DatabaseWrapper reads, and the source files beside it.
	/// </summary>
	sealed class ProjectBuilder : IDisposable
	{
		/// <summary>
		/// Names that are SQL keywords, such as table, order, group and index, are quoted so SQLite
		/// accepts them as identifiers.
		/// </summary>
		static readonly string[] Schema =
		{
			"attributes (id INTEGER, name TEXT, value TEXT, style INTEGER, script INTEGER, number INTEGER)",
			"extender (id INTEGER, \"table\" TEXT, name TEXT, value TEXT, number INTEGER, target INTEGER, auto BOOLEAN, pkid INTEGER)",
			"files (id INTEGER, name TEXT, type INTEGER, dirty BOOLEAN, split BOOLEAN, \"order\" INTEGER, hh_split INTEGER, hh_textpop BOOLEAN, singletopic BOOLEAN, style INTEGER, title TEXT, topic INTEGER, basename TEXT, level INTEGER, valid INTEGER, haspagerefs BOOLEAN, variable BOOLEAN, dirty2 BOOLEAN)",
			"variables (id INTEGER, name TEXT, text TEXT, condition TEXT, properties TEXT)",
			"groups (id INTEGER, name TEXT)",
			"properties (id INTEGER, name TEXT, value TEXT)",
			"assoc (id INTEGER, topic INTEGER, \"group\" INTEGER)",
			"targets (id INTEGER, name TEXT, type INTEGER, dir TEXT, dirty BOOLEAN)",
			"map (topic INTEGER, value INTEGER, auto INTEGER, custom INTEGER)",
			"toc (id INTEGER, topic INTEGER, parent INTEGER, previous INTEGER, alias TEXT, book BOOLEAN, target INTEGER)",
			"topics (id INTEGER, title TEXT, file INTEGER, asciiname TEXT, url TEXT)",
			"links (id INTEGER, topic INTEGER, style INTEGER, text TEXT, \"goto\" INTEGER, status INTEGER, autolink TEXT, window INTEGER, tag TEXT, anchor TEXT, document INTEGER, originaltag TEXT)",
			"[index] (id INTEGER, topic INTEGER, keyword INTEGER, type INTEGER)",
			"keywords (id INTEGER, name TEXT, parent INTEGER, style INTEGER, script INTEGER, auto INTEGER, autorelation INTEGER)",
		};

		public ProjectBuilder()
		{
			// The GUID in N format (32 hex digits) gives each builder its own folder, so tests do
			// not share files.
			Root = Path.Combine(Path.GetTempPath(), "d2h-" + Guid.NewGuid().ToString("N"));
			Source = Path.Combine(Root, "Source");
			Output = Path.Combine(Root, "Output");
			// Only Source is created here; the builder never creates Output.
			Directory.CreateDirectory(Source);
			DatabasePath = Path.Combine(Source, "Project.d2h");
			// The first open creates the SQLite file, and all tables exist before any Row call
			// inserts into them.
			using (SqliteConnection connection = Open())
			{
				foreach (string table in Schema)
					Execute(connection, "CREATE TABLE " + table, null);
			}
		}

		public string Root { get; }
		public string Source { get; }
		public string Output { get; }
		public string DatabasePath { get; }

		SqliteConnection Open()
		{
			// Each call opens a fresh connection, and without FailIfMissing SQLite creates the
			// file if it is absent.
			SqliteConnection connection = new SqliteConnection("Data Source=" + DatabasePath);
			connection.Open();
			return connection;
		}

		static void Execute(SqliteConnection connection, string sql, IDictionary<string, object> values)
		{
			using (SqliteCommand command = connection.CreateCommand())
			{
				command.CommandText = sql;
				if (values != null)
				{
					foreach (KeyValuePair<string, object> value in values)
						command.Parameters.AddWithValue("@" + value.Key, value.Value ?? DBNull.Value);
				}
				command.ExecuteNonQuery();
			}
		}

		/// <summary>Adds one row; columns and values alternate: Row("groups", "id", 1, "name", "Basics").</summary>
		public ProjectBuilder Row(string table, params object[] columnsAndValues)
		{
			Dictionary<string, object> values = new Dictionary<string, object>();
			// An odd number of arguments fails on columnsAndValues[i + 1], and a column named
			// twice fails in Dictionary.Add.
			for (int i = 0; i < columnsAndValues.Length; i += 2)
				values.Add((string)columnsAndValues[i], columnsAndValues[i + 1]);
			// Both lists enumerate the same Keys, so the columns and parameters line up. Example:
			// Row("groups", "id", 1, "name", "Basics") gives INSERT INTO [groups] ("id", "name")
			// VALUES (@id, @name).
			string columns = "\"" + string.Join("\", \"", values.Keys) + "\"";
			string parameters = "@" + string.Join(", @", values.Keys);
			// Each row gets its own connection and is written before the call returns.
			using (SqliteConnection connection = Open())
				Execute(connection, "INSERT INTO [" + table + "] (" + columns + ") VALUES (" + parameters + ")", values);
			return this;
		}

		/// <summary>Writes a source file with CRLF line endings.</summary>
		public ProjectBuilder File(string name, string content)
		{
			string path = Path.Combine(Source, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			// Endings are first folded to LF and then all widened to CRLF, so mixed input such as
			// a\r\nb\nc becomes a\r\nb\r\nc with no doubled CR.
			System.IO.File.WriteAllText(path, content.Replace("\r\n", "\n").Replace("\n", "\r\n"));
			return this;
		}

		/// <summary>The importer as the wizard sets it up, reporting to Log.</summary>
		public D2HImporter Importer(string name = "Imported", bool linksAsXrefs = true)
		{
			// The database URL also serves as ProjectSourceUrl, and its folder becomes
			// ProjectSourceFolder.
			Url source = new Url(DatabasePath, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			D2HImporterOptions options = new D2HImporterOptions();
			options.LinksAsXrefs = linksAsXrefs;
			D2HImporter importer = new D2HImporter(source, options);
			importer.TemplateProjectUrl = new Url(string.Format("applanguage:Templates\\Projects\\Empty.{0}\\Empty.{0}", CatapultProject.Extension), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			importer.ProjectSourceUrl = source;
			importer.ProjectSourceFolder = new Url(source.ToFolderPath(), UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			importer.TargetFolder = new Url(Output, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			// With the default name this is Output\Imported\Imported plus the project extension,
			// and Import returns Output\Imported to match.
			importer.TargetUrl = new Url(Output + @"\" + name + @"\" + name + "." + CatapultProject.Extension, UrlParseOptions.Default, UriKind.RelativeOrAbsolute);
			importer.Language = "en-us";
			// Every importer made by one builder reports to the same Log.
			importer.ExecContext = Log;
			return importer;
		}

		/// <summary>Runs the import and returns the new project's folder.</summary>
		public string Import(string name = "Imported", bool linksAsXrefs = true)
		{
			// GetAwaiter().GetResult() blocks until the import ends and rethrows the importer's
			// own exception, not an AggregateException.
			Importer(name, linksAsXrefs).ImportAsync().GetAwaiter().GetResult();
			return Path.Combine(Output, name);
		}

		public RecordingContext Log { get; } = new RecordingContext();

		public void Dispose()
		{
			// Pooled SQLite connections can keep the database file open, and clearing them lets
			// the delete go through. An IOException that remains is ignored, so a locked file does
			// not fail the test.
			SqliteConnection.ClearAllPools();
			try
			{
				Directory.Delete(Root, true);
			}
			catch (IOException)
			{
			}
		}
	}

	/// <summary>Keeps what an import logs.</summary>
	sealed class RecordingContext : ExecContext
	{
		public List<string> Lines { get; } = new List<string>();
		public List<LogEntry> Errors { get; } = new List<LogEntry>();

		/// <summary>
		/// Messages and entries are appended in the order they arrive.
		/// </summary>
		public override void LogStandard(string message)
		{
			Lines.Add(message);
		}

		public override void LogException(LogEntry entry)
		{
			Errors.Add(entry);
		}
	}
}
