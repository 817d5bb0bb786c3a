/*
 * Reads the tables of a project database file through OLE DB and turns each row into a typed
 * record object. The constructor stores the provider and file path once in a connection-string
 * builder. Each method that queries a table calls CreateConnection to open its own short-lived
 * connection, runs a SELECT * over one table, and copies each non-null column into a new record by
 * exact column name. Apart from that builder, no state is kept between calls, so the methods can
 * run in any order and each call reads its table afresh. GetSourceFolders builds on GetExtenders,
 * and TestDatabaseAcess opens the file and reads one row as a check.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Linq;


using TELTATRO.CoreKit;
using TELTATRO.CoreKit.IoC;
using TELTATRO.CatapultProjectKit.IO;
using TELTATRO.CatapultProjectKit.Upgrade;

using TELTATRO.XmlKit;
using TELTATRO.HtmlKit;
using TELTATRO.HtmlKit.Nodes;
using TELTATRO.LexiconKit;

using TELTATRO.CoreKit.Console;
using TELTATRO.CoreKit.Logging;
using TELTATRO.CoreKit.ConsoleLogger;

namespace TELTATRO.CatapultD2HImportKit
{
   /// <summary>
   /// Holds only the connection settings and caches no rows, so every Get call goes back to the
   /// file and returns a new list whose objects the caller may change freely.
   /// </summary>
   public class DatabaseWrapper
   {
      /// <summary>
      /// The only state the instance keeps: set once in the constructor and read by
      /// CreateConnection for every query.
      /// </summary>
      private OleDbConnectionStringBuilder builder = new OleDbConnectionStringBuilder();

      /// <summary>
      /// The path is stored without any check; a missing or unreadable file shows up only when the
      /// first connection is opened, as an exception from Open.
      /// </summary>
      public DatabaseWrapper(string filePath)
      {
         // Fixes the OLE DB provider for every connection made from this instance; if that
         // provider is not installed on the machine, every Open call throws.
         builder.Provider = "Microsoft.ACE.OLEDB.12.0";
         builder.DataSource = filePath;
      }

      /// <summary>
      /// Returns a new, unopened connection. The caller owns it and must open and dispose it. Every
      /// reader method does both inside a using block, so the file handle is released even when a
      /// query throws. For a path of C:\p\proj.mdb the string has the form Provider=...;Data
      /// Source=C:\p\proj.mdb.
      /// </summary>
      public OleDbConnection CreateConnection()
      {
         return new OleDbConnection(builder.ToString());
      }


      /// <summary>
      /// Reads every row of the attributes table into an AccessAttribute, in the order the reader
      /// returns them. An empty table gives an empty list, never null.
      /// </summary>
      public List<AccessAttribute> GetAttributes()
      {
         List<AccessAttribute> attributes = new List<AccessAttribute>();
         using (OleDbConnection connection = CreateConnection())
         {
            // Any failure here (bad path, locked file, missing provider) throws out of the method.
            // The using blocks still dispose the connection, and no partial list is returned.
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               // SELECT * together with name-based mapping below means column order does not
               // matter, and columns with no matching name are ignored.
               cmd.CommandText = "SELECT * FROM attributes";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  // One new record per row, so fields left unset in one row never carry values
                  // over from the previous row.
                  while (r.Read())
                  {
                     AccessAttribute atr = new AccessAttribute();
                     // Walks the columns by index and chooses the target property by column name,
                     // so a table with extra or reordered columns still maps correctly.
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        // A database NULL leaves the property at its default. For example, a row
                        // with id 5, name "Bold" and a NULL value gives ID 5, Name "Bold" and
                        // Value unset.
                        if (DBNull.Value.Equals(val))
                           continue;

                        // Names are compared with ==, which is exact and case-sensitive, so a
                        // column named "ID" would not match "id". At most one of these tests
                        // matches a given column.
                        if (name == "id")
                           atr.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           atr.Name = Convert.ToString(r.GetValue(i));
                        if (name == "value")
                           atr.Value = Convert.ToString(r.GetValue(i));
                        if (name == "style")
                           atr.Style = Convert.ToInt32(r.GetValue(i));
                        if (name == "script")
                           atr.Script = Convert.ToInt32(r.GetValue(i));
                        if (name == "number")
                           atr.Number = Convert.ToInt32(r.GetValue(i));
                     }

                     // Added after all columns are processed, so the list holds only fully mapped
                     // records.
                     attributes.Add(atr);
                  }
               }
            }
         }

         return attributes;
      }

      /// <summary>
      /// Reads the extender table into AccessExtender records with the same per-column rules as
      /// GetAttributes. GetSourceFolders also calls this to find its folder settings.
      /// </summary>
      public List<AccessExtender> GetExtenders()
      {
         List<AccessExtender> extenders = new List<AccessExtender>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM extender";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessExtender extender = new AccessExtender();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           extender.ID = Convert.ToInt32(r.GetValue(i));
                        // The table column is copied as text only; nothing here looks up or checks
                        // the table it names.
                        if (name == "table")
                           extender.Table = Convert.ToString(r.GetValue(i));
                        if (name == "name")
                           extender.Name = Convert.ToString(r.GetValue(i));
                        if (name == "value")
                           extender.Value = Convert.ToString(r.GetValue(i));
                        // The number column lands in AccessFileNumber, not in a property called
                        // Number.
                        if (name == "number")
                           extender.AccessFileNumber = Convert.ToInt32(r.GetValue(i));
                        if (name == "target")
                           extender.Target = Convert.ToInt32(r.GetValue(i));
                        // Convert.ToBoolean returns a Yes/No field's value as it is, and turns any
                        // nonzero number into true and zero into false. A text value other than
                        // "True" or "False" throws FormatException.
                        if (name == "auto")
                           extender.Auto = Convert.ToBoolean(r.GetValue(i));
                        // Copied as a raw integer; nothing resolves it against another table here.
                        if (name == "pkid")
                           extender.PkID = Convert.ToInt32(r.GetValue(i));
                     }

                     extenders.Add(extender);
                  }
               }
            }
         }

         return extenders;
      }

      /// <summary>
      /// Reads the files table into AccessFile records. It uses the most columns of any reader
      /// here, and the integer and boolean columns follow the conversion rules given in
      /// GetAttributes and GetExtenders.
      /// </summary>
      public List<AccessFile> GetProjectFiles()
      {
         List<AccessFile> files = new List<AccessFile>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM files";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessFile file = new AccessFile();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           file.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           file.Name = Convert.ToString(r.GetValue(i));
                        if (name == "type")
                           file.Type = Convert.ToInt32(r.GetValue(i));
                        if (name == "dirty")
                           file.Dirty = Convert.ToBoolean(r.GetValue(i));
                        if (name == "split")
                           file.Split = Convert.ToBoolean(r.GetValue(i));
                        // Column names come back from the reader as plain strings, so even a
                        // reserved word such as order needs no escaping in this comparison.
                        if (name == "order")
                           file.Order = Convert.ToInt32(r.GetValue(i));
                        if (name == "hh_split")
                           file.Hh_split = Convert.ToInt32(r.GetValue(i));
                        if (name == "hh_textpop")
                           file.Hh_textpop = Convert.ToBoolean(r.GetValue(i));
                        if (name == "singletopic")
                           file.SingleTopic = Convert.ToBoolean(r.GetValue(i));
                        if (name == "style")
                           file.Style = Convert.ToInt32(r.GetValue(i));
                        if (name == "title")
                           file.Title = Convert.ToString(r.GetValue(i));
                        // The topic column is stored as TopicID, an integer only; GetTopics
                        // returns the topic rows themselves.
                        if (name == "topic")
                           file.TopicID = Convert.ToInt32(r.GetValue(i));
                        if (name == "basename")
                           file.Basename = Convert.ToString(r.GetValue(i));
                        if (name == "level")
                           file.Level = Convert.ToInt32(r.GetValue(i));
                        if (name == "valid")
                           file.Valid = Convert.ToInt32(r.GetValue(i));
                        if (name == "haspagerefs")
                           file.HasPageRefs = Convert.ToBoolean(r.GetValue(i));
                        if (name == "variable")
                           file.Variable = Convert.ToBoolean(r.GetValue(i));
                        if (name == "dirty2")
                           file.Dirty2 = Convert.ToBoolean(r.GetValue(i));
                     }

                     files.Add(file);
                  }
               }
            }
         }

         return files;
      }

      /// <summary>
      /// Reads the variables table into AccessVariable records. Every column except id is copied as
      /// text with no parsing.
      /// </summary>
      public List<AccessVariable> GetVariables()
      {
         List<AccessVariable> variables = new List<AccessVariable>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM variables";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessVariable variable = new AccessVariable();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           variable.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           variable.Name = Convert.ToString(r.GetValue(i));
                        if (name == "text")
                           variable.Text = Convert.ToString(r.GetValue(i));
                        if (name == "condition")
                           variable.Condition = Convert.ToString(r.GetValue(i));
                        // The properties column is kept as one raw string, not split or parsed
                        // into separate values.
                        if (name == "properties")
                           variable.Properties = Convert.ToString(r.GetValue(i));
                     }

                     variables.Add(variable);
                  }
               }
            }
         }

         return variables;
      }

      /// <summary>
      /// Reads the groups table; only id and name are mapped, and any other column is ignored.
      /// </summary>
      public List<AccessGroup> GetGroups()
      {
         List<AccessGroup> groups = new List<AccessGroup>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM groups";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessGroup grp = new AccessGroup();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           grp.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           grp.Name = Convert.ToString(r.GetValue(i));
                     }

                     groups.Add(grp);
                  }
               }
            }
         }

         return groups;
      }

      /// <summary>
      /// Reads the properties table as id, name and value triples. The value is kept as text
      /// whatever type it holds in the table.
      /// </summary>
      public List<AccessProperty> GetProperties()
      {
         List<AccessProperty> properties = new List<AccessProperty>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM properties";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessProperty prop = new AccessProperty();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           prop.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           prop.Name = Convert.ToString(r.GetValue(i));
                        if (name == "value")
                           prop.Value = Convert.ToString(r.GetValue(i));
                     }

                     properties.Add(prop);
                  }
               }
            }
         }

         return properties;
      }

      /// <summary>
      /// Reads the assoc table. Each record holds only the two integer IDs from the topic and group
      /// columns, with no join, so pairing them with GetTopics or GetGroups results is up to the
      /// caller.
      /// </summary>
      public List<AccessAssociation> GetAssociations()
      {
         List<AccessAssociation> associations = new List<AccessAssociation>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM assoc";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessAssociation assoc = new AccessAssociation();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           assoc.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "topic")
                           assoc.TopicID = Convert.ToInt32(r.GetValue(i));
                        if (name == "group")
                           assoc.GroupID = Convert.ToInt32(r.GetValue(i));
                     }

                     associations.Add(assoc);
                  }
               }
            }
         }

         return associations;
      }

      /// <summary>
      /// Reads the targets table into AccessTargetType records; dir is kept as text and dirty goes
      /// through Convert.ToBoolean.
      /// </summary>
      public List<AccessTargetType> GetTargetTypes()
      {
         List<AccessTargetType> targetTypes = new List<AccessTargetType>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM targets";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessTargetType target = new AccessTargetType();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           target.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           target.Name = Convert.ToString(r.GetValue(i));
                        if (name == "type")
                           target.Type = Convert.ToInt32(r.GetValue(i));
                        if (name == "dir")
                           target.Dir = Convert.ToString(r.GetValue(i));
                        if (name == "dirty")
                           target.Dirty = Convert.ToBoolean(r.GetValue(i));
                     }

                     targetTypes.Add(target);
                  }
               }
            }
         }

         return targetTypes;
      }

      /// <summary>
      /// Reads the map table into AccessAlias records. No id column is mapped, so records are told
      /// apart only by their topic and value fields.
      /// </summary>
      public List<AccessAlias> GetContextIDs()
      {
         List<AccessAlias> contextIDs = new List<AccessAlias>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM map";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessAlias map = new AccessAlias();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "topic")
                           map.Topic = Convert.ToInt32(r.GetValue(i));
                        // The value column becomes ContextID through Convert.ToInt32, so a text
                        // entry that is not a number throws and ends the read.
                        if (name == "value")
                           map.ContextID = Convert.ToInt32(r.GetValue(i));
                        if (name == "auto")
                           map.Auto = Convert.ToInt32(r.GetValue(i));
                        if (name == "custom")
                           map.Custom = Convert.ToInt32(r.GetValue(i));
                     }

                     contextIDs.Add(map);
                  }
               }
            }
         }

         return contextIDs;
      }

      /// <summary>
      /// Reads the toc table into AccessTOCTopic records, one per row and in the order the reader
      /// returns them. No tree is built here.
      /// </summary>
      public List<AccessTOCTopic> GetTOCItems()
      {
         List<AccessTOCTopic> tocItems = new List<AccessTOCTopic>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM toc";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessTOCTopic toc = new AccessTOCTopic();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           toc.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "topic")
                           toc.TopicID = Convert.ToInt32(r.GetValue(i));
                        // Parent and previous are copied as raw integers. Nothing checks that they
                        // name existing rows, so callers who build a hierarchy must handle missing
                        // or NULL links; NULL leaves the default value.
                        if (name == "parent")
                           toc.Parent = Convert.ToInt32(r.GetValue(i));
                        if (name == "previous")
                           toc.Previous = Convert.ToInt32(r.GetValue(i));
                        if (name == "alias")
                           toc.Alias = Convert.ToString(r.GetValue(i));
                        if (name == "book")
                           toc.Book = Convert.ToBoolean(r.GetValue(i));
                        if (name == "target")
                           toc.TargetID = Convert.ToInt32(r.GetValue(i));
                     }

                     tocItems.Add(toc);
                  }
               }
            }
         }

         return tocItems;
      }

      /// <summary>
      /// Reads the topics table into AccessTopic records, copying title, asciiname and url as text.
      /// </summary>
      public List<AccessTopic> GetTopics()
      {
         List<AccessTopic> topics = new List<AccessTopic>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM topics";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessTopic topic = new AccessTopic();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           topic.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "title")
                           topic.Title = Convert.ToString(r.GetValue(i));
                        // The file column is stored as TopicFileID, which GetProjectFiles can
                        // match by ID.
                        if (name == "file")
                           topic.TopicFileID = Convert.ToInt32(r.GetValue(i));
                        if (name == "asciiname")
                           topic.AsciiName = Convert.ToString(r.GetValue(i));
                        if (name == "url")
                           topic.Url = Convert.ToString(r.GetValue(i));
                     }

                     topics.Add(topic);
                  }
               }
            }
         }

         return topics;
      }

      /// <summary>
      /// Passing null is what selects the unfiltered query in GetLinksToResource, so this returns
      /// every row of the links table.
      /// </summary>
      public List<AccessLink> GetLinks()
      {
         return GetLinksToResource(null);
      }

      /// <summary>
      /// Reads rows from the links table, either all of them or only those whose originaltag equals
      /// the given resource. The columns map the same way as in the other readers.
      /// </summary>
      public List<AccessLink> GetLinksToResource(string resource)
      {
         List<AccessLink> links = new List<AccessLink>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               // Only null drops the filter. An empty string still runs the filtered query and
               // returns just rows whose originaltag is an empty string.
               if (resource == null)
               {
                  cmd.CommandText = "SELECT * FROM links";
               }
               else
               {
                  // Uses SQL equality, so rows whose originaltag is NULL never match any resource.
                  // Whether case matters depends on the database engine's text comparison.
                  cmd.CommandText = "SELECT * FROM links WHERE originaltag = @name";
                  // OleDbCommand binds parameters by position, not by name, so if more
                  // placeholders are added, the AddWithValue calls must follow their order in the
                  // SQL.
                  cmd.Parameters.AddWithValue("@name", resource);
               }

               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessLink link = new AccessLink();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           link.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "topic")
                           link.TopicID = Convert.ToInt32(r.GetValue(i));
                        if (name == "style")
                           link.Style = Convert.ToInt32(r.GetValue(i));
                        if (name == "text")
                           link.Text = Convert.ToString(r.GetValue(i));
                        if (name == "goto")
                           link.Goto = Convert.ToInt32(r.GetValue(i));
                        if (name == "status")
                           link.Status = Convert.ToInt32(r.GetValue(i));
                        if (name == "autolink")
                           link.Autolink = Convert.ToString(r.GetValue(i));
                        if (name == "window")
                           link.Window = Convert.ToInt32(r.GetValue(i));
                        if (name == "tag")
                           link.Tag = Convert.ToString(r.GetValue(i));
                        if (name == "anchor")
                           link.Anchor = Convert.ToString(r.GetValue(i));
                        if (name == "document")
                           link.Document = Convert.ToInt32(r.GetValue(i));
                        if (name == "originaltag")
                           link.OriginalTag = Convert.ToString(r.GetValue(i));
                     }

                     links.Add(link);
                  }
               }
            }
         }

         return links;
      }

      /// <summary>
      /// Reads the index table into AccessIndex records, each holding the topic, keyword, type and
      /// id integers.
      /// </summary>
      public List<AccessIndex> GetIndices()
      {
         List<AccessIndex> indices = new List<AccessIndex>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               // INDEX is a reserved word in Access SQL, so the table name must stay in brackets
               // or the query fails to parse.
               cmd.CommandText = "SELECT * FROM [index]";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessIndex index = new AccessIndex();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "topic")
                           index.TopicID = Convert.ToInt32(r.GetValue(i));
                        if (name == "keyword")
                           index.KeywordID = Convert.ToInt32(r.GetValue(i));
                        if (name == "type")
                           index.Type = Convert.ToInt32(r.GetValue(i));
                        if (name == "id")
                           index.ID = Convert.ToInt32(r.GetValue(i));
                     }

                     indices.Add(index);
                  }
               }
            }
         }

         return indices;
      }

      /// <summary>
      /// Reads the keywords table into AccessKeyword records. Here auto and autorelation are read
      /// as integers, while the auto column of the extender table is read as a boolean.
      /// </summary>
      public List<AccessKeyword> GetKeywords()
      {
         List<AccessKeyword> keywords = new List<AccessKeyword>();
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM keywords";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  while (r.Read())
                  {
                     AccessKeyword keyword = new AccessKeyword();
                     for (int i = 0; i < r.FieldCount; i++)
                     {
                        string name = r.GetName(i);
                        object val = r.GetValue(i);
                        if (DBNull.Value.Equals(val))
                           continue;

                        if (name == "id")
                           keyword.ID = Convert.ToInt32(r.GetValue(i));
                        if (name == "name")
                           keyword.Name = Convert.ToString(r.GetValue(i));
                        // Copied as a raw integer with no lookup; a NULL leaves the default value.
                        if (name == "parent")
                           keyword.Parent = Convert.ToInt32(r.GetValue(i));
                        if (name == "style")
                           keyword.Style = Convert.ToInt32(r.GetValue(i));
                        if (name == "script")
                           keyword.Script = Convert.ToInt32(r.GetValue(i));
                        if (name == "auto")
                           keyword.Auto = Convert.ToInt32(r.GetValue(i));
                        if (name == "autorelation")
                           keyword.Autorelation = Convert.ToInt32(r.GetValue(i));
                     }

                     keywords.Add(keyword);
                  }
               }
            }
         }

         return keywords;
      }

      /// <summary>
      /// Returns the folder list from the extender setting named mediasourcefolder, or the single
      /// entry "Media" when no such setting exists.
      /// </summary>
      public StringList GetMediaSourceFolders()
      {
         return GetSourceFolders("mediasourcefolder", "Media");
      }

      /// <summary>
      /// Returns the folder list from the extender setting named documentsourcefolder, or the
      /// single entry "Documents" when no such setting exists.
      /// </summary>
      public StringList GetDocumentSourceFolders()
      {
         return GetSourceFolders("documentsourcefolder", "Documents");
      }

      /// <summary>
      /// Reads the whole extender table on every call and searches it in memory, so each call opens
      /// one connection and scans all extender rows.
      /// </summary>
      private StringList GetSourceFolders(string folderKey, string defaultName)
      {
         StringList folders = new StringList();

         // Takes the first extender, in reader order, whose Name matches folderKey by
         // EqualsIgnoreCase. Any later rows with the same name are ignored.
         AccessExtender folderDef = GetExtenders().Where(extender =>
            {
               return extender.Name.EqualsIgnoreCase(folderKey);
            }).FirstOrDefault();

         // The default is used only when no row matches at all. A matching row with an empty value
         // still takes this branch and gives a single empty-string entry rather than the default.
         if (folderDef != null)
         {
            // The value is a semicolon-separated list, and empty entries are kept as they are. For
            // example, "Media;Images" gives "Media" and "Images", while "Media;;Images" gives
            // three entries, the middle one an empty string. A null value reads as empty.
            foreach (string folder in (folderDef.Value ?? String.Empty).Split(';'))
            {
               folders.Add(folder);
            }
         }
         else
         {
            // The result then holds exactly one entry, for example "Media" for the media folders.
            folders.Add(defaultName);
         }

         return folders;
      }

      /// <summary>
      /// Opens the database and runs one query against the variables table. Any failure, such as a
      /// missing file, a missing provider or a missing table, surfaces as an exception, so the
      /// method returns only true.
      /// </summary>
      public bool TestDatabaseAcess()
      {
         using (OleDbConnection connection = CreateConnection())
         {
            connection.Open();
            using (OleDbCommand cmd = connection.CreateCommand())
            {
               cmd.CommandText = "SELECT * FROM variables";
               using (OleDbDataReader r = cmd.ExecuteReader())
               {
                  // Reading one row is enough to show that the query ran. An empty table still
                  // passes because the result of Read is not checked.
                  r.Read();
               }
            }
         }

         return true;
      }

   }
}
