// Stand-in for Mono.Data.Sqlite (SqliteConnection, SqliteCommand, SqliteDataReader), handing on to
// Microsoft.Data.Sqlite: the connection and command are its classes under Mono's names, and
// CreateCommand / ExecuteReader give back the Mono-named types.
using System;

namespace Mono.Data.Sqlite
{
	public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
	{
		/// <summary>
		/// Takes "Data Source=file" connection strings.
		/// </summary>
		public SqliteConnection(string connectionString) : base(connectionString)
		{
		}

		public new SqliteCommand CreateCommand()
		{
			SqliteCommand command = new SqliteCommand();
			command.Connection = this;
			return command;
		}
	}

	public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
	{
		public new SqliteDataReader ExecuteReader()
		{
			return new SqliteDataReader(base.ExecuteReader());
		}
	}

	/// <summary>
	/// Reads through the Microsoft.Data.Sqlite reader it wraps.
	/// </summary>
	public class SqliteDataReader : IDisposable
	{
		private readonly Microsoft.Data.Sqlite.SqliteDataReader reader;

		internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public int FieldCount { get { return reader.FieldCount; } }

		public bool Read() { return reader.Read(); }
		public string GetName(int ordinal) { return reader.GetName(ordinal); }
		public string GetString(int ordinal) { return reader.GetString(ordinal); }
		public object GetValue(int ordinal) { return reader.GetValue(ordinal); }
		public bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }

		public void Dispose()
		{
			reader.Dispose();
		}
	}
}
