// Stand-in for Mono.Data.Sqlite (SqliteConnection, SqliteCommand, SqliteParameter, SqliteDataReader),
// handing on to Microsoft.Data.Sqlite: the connection, command and parameter are its classes under
// Mono's names, and CreateCommand / ExecuteReader give back the Mono-named types.
using System.Collections;
using System.Data;
using System.Data.Common;

namespace Mono.Data.Sqlite
{
	public class SqliteConnection : Microsoft.Data.Sqlite.SqliteConnection
	{
		public SqliteConnection()
		{
		}

		/// <summary>
		/// Takes "Data Source=file" connection strings.
		/// </summary>
		public SqliteConnection(string connectionString) : base(connectionString)
		{
		}

		/// <summary>
		/// The command joins the connection's open transaction, if any.
		/// </summary>
		public new SqliteCommand CreateCommand()
		{
			using (Microsoft.Data.Sqlite.SqliteCommand template = base.CreateCommand())
			{
				SqliteCommand command = new SqliteCommand();
				command.Connection = this;
				command.CommandTimeout = template.CommandTimeout;
				command.Transaction = template.Transaction;
				return command;
			}
		}

		protected override DbCommand CreateDbCommand()
		{
			return CreateCommand();
		}
	}

	public class SqliteCommand : Microsoft.Data.Sqlite.SqliteCommand
	{
		public SqliteCommand()
		{
		}

		public SqliteCommand(string commandText) : base(commandText)
		{
		}

		public SqliteCommand(string commandText, SqliteConnection connection) : base(commandText, connection)
		{
		}

		public new SqliteDataReader ExecuteReader()
		{
			return ExecuteReader(CommandBehavior.Default);
		}

		public new SqliteDataReader ExecuteReader(CommandBehavior behavior)
		{
			return new SqliteDataReader(base.ExecuteReader(behavior));
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return ExecuteReader(behavior);
		}
	}

	public class SqliteParameter : Microsoft.Data.Sqlite.SqliteParameter
	{
		public SqliteParameter()
		{
		}

		public SqliteParameter(string parameterName)
		{
			ParameterName = parameterName;
		}

		public SqliteParameter(string parameterName, object value) : base(parameterName, value)
		{
		}

		public SqliteParameter(DbType dbType)
		{
			DbType = dbType;
		}

		public SqliteParameter(string parameterName, DbType dbType)
		{
			ParameterName = parameterName;
			DbType = dbType;
		}
	}

	/// <summary>
	/// Reads through the Microsoft.Data.Sqlite reader it wraps.
	/// </summary>
	public class SqliteDataReader : DbDataReader
	{
		private readonly Microsoft.Data.Sqlite.SqliteDataReader reader;

		internal SqliteDataReader(Microsoft.Data.Sqlite.SqliteDataReader reader)
		{
			this.reader = reader;
		}

		public override int Depth { get { return reader.Depth; } }
		public override int FieldCount { get { return reader.FieldCount; } }
		public override bool HasRows { get { return reader.HasRows; } }
		public override bool IsClosed { get { return reader.IsClosed; } }
		public override int RecordsAffected { get { return reader.RecordsAffected; } }
		public override object this[int ordinal] { get { return reader[ordinal]; } }
		public override object this[string name] { get { return reader[name]; } }

		public override bool Read() { return reader.Read(); }
		public override bool NextResult() { return reader.NextResult(); }
		public override void Close() { reader.Close(); }

		public override bool GetBoolean(int ordinal) { return reader.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return reader.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return reader.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return reader.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return reader.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return reader.GetDataTypeName(ordinal); }
		public override System.DateTime GetDateTime(int ordinal) { return reader.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return reader.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return reader.GetDouble(ordinal); }
		public override System.Type GetFieldType(int ordinal) { return reader.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return reader.GetFloat(ordinal); }
		public override System.Guid GetGuid(int ordinal) { return reader.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return reader.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return reader.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return reader.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return reader.GetName(ordinal); }
		public override int GetOrdinal(string name) { return reader.GetOrdinal(name); }
		public override string GetString(int ordinal) { return reader.GetString(ordinal); }
		public override object GetValue(int ordinal) { return reader.GetValue(ordinal); }
		public override int GetValues(object[] values) { return reader.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return reader.IsDBNull(ordinal); }
		public override IEnumerator GetEnumerator() { return reader.GetEnumerator(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				reader.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
