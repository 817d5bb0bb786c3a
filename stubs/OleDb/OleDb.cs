// Stand-in for the Access database engine behind System.Data.OleDb (Mono has no OleDb, and the
// ACE provider is Windows-only). It holds the members DatabaseWrapper calls and hands its SQL on
// unchanged to SQLite through Mono.Data.Sqlite, so a project database here is an SQLite file.
using System;
using System.Collections.Generic;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	/// <summary>Provider and data source, written as "Provider=...;Data Source=...".</summary>
	public class OleDbConnectionStringBuilder
	{
		public string Provider { get; set; }
		public string DataSource { get; set; }

		public OleDbConnectionStringBuilder()
		{
		}

		public OleDbConnectionStringBuilder(string connectionString)
		{
			foreach (string part in connectionString.Split(';'))
			{
				int equals = part.IndexOf('=');
				if (equals < 0)
					continue;
				string key = part.Substring(0, equals).Trim();
				string value = part.Substring(equals + 1).Trim();
				if (key.Equals("Provider", StringComparison.OrdinalIgnoreCase))
					Provider = value;
				else if (key.Equals("Data Source", StringComparison.OrdinalIgnoreCase))
					DataSource = value;
			}
		}

		public override string ToString()
		{
			return "Provider=" + Provider + ";Data Source=" + DataSource;
		}
	}

	public class OleDbConnection : IDisposable
	{
		readonly string mDataSource;
		SqliteConnection mConnection;

		public OleDbConnection(string connectionString)
		{
			// Only the data source is used, so the Provider in the string is ignored; the real
			// connection loads the named provider.
			mDataSource = new OleDbConnectionStringBuilder(connectionString).DataSource;
		}

		/// <summary>Fails on a missing file, as the engine does, instead of creating an empty database.</summary>
		public void Open()
		{
			if (!File.Exists(mDataSource))
				throw new OleDbException("Could not find file '" + mDataSource + "'.");
			mConnection = new SqliteConnection("Data Source=" + mDataSource + ";FailIfMissing=True");
			mConnection.Open();
		}

		public OleDbCommand CreateCommand()
		{
			// This stub needs Open first, since the SQLite connection exists only after it,
			// whereas the real OleDbConnection.CreateCommand works before Open.
			return new OleDbCommand(mConnection.CreateCommand());
		}

		public void Dispose()
		{
			if (mConnection != null)
				mConnection.Dispose();
		}
	}

	public class OleDbCommand : IDisposable
	{
		readonly SqliteCommand mCommand;

		internal OleDbCommand(SqliteCommand command)
		{
			mCommand = command;
			Parameters = new OleDbParameterCollection(command);
		}

		public string CommandText
		{
			get { return mCommand.CommandText; }
			set { mCommand.CommandText = value; }
		}

		public OleDbParameterCollection Parameters { get; private set; }

		public OleDbDataReader ExecuteReader()
		{
			try
			{
				return new OleDbDataReader(mCommand.ExecuteReader());
			}
			catch (SqliteException e)
			{
				throw new OleDbException(e.Message);
			}
		}

		public void Dispose()
		{
			mCommand.Dispose();
		}
	}

	public class OleDbParameterCollection
	{
		readonly SqliteCommand mCommand;

		internal OleDbParameterCollection(SqliteCommand command)
		{
			mCommand = command;
		}

		public void AddWithValue(string parameterName, object value)
		{
			// SQLite binds parameters by name here, while the OleDb provider binds them by
			// position and ignores their names.
			mCommand.Parameters.AddWithValue(parameterName, value);
		}
	}

	public class OleDbDataReader : IDisposable
	{
		readonly SqliteDataReader mReader;

		internal OleDbDataReader(SqliteDataReader reader)
		{
			mReader = reader;
		}

		public int FieldCount { get { return mReader.FieldCount; } }

		public bool Read()
		{
			return mReader.Read();
		}

		public string GetName(int i)
		{
			return mReader.GetName(i);
		}

		public object GetValue(int i)
		{
			return mReader.GetValue(i);
		}

		public void Dispose()
		{
			mReader.Dispose();
		}
	}

	public class OleDbException : Exception
	{
		public OleDbException(string message) : base(message)
		{
		}
	}
}
