using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Mono.Data.Sqlite;

/// <summary>
/// The game's SQLite file (see DatabaseManager). Table and column names are written into the SQL,
/// quoted; every value is bound as a parameter. A value given as an SQL string literal, the way
/// DatabaseManager.ChangeToString writes it ('it''s'), is bound as the text it stands for.
/// </summary>
public class DbAccess
{
	private SqliteConnection dbConnection;

	/// <summary>
	/// Opens the database at once, e.g. "Data Source=/path/file.db"; the file is made if missing.
	/// </summary>
	public DbAccess(string connectionString)
	{
		dbConnection = new SqliteConnection(connectionString);
		dbConnection.Open();
	}

	/// <summary>
	/// Makes the table with these columns, each name paired with the type at the same index, unless
	/// a table of that name is there already. Returns whether it was there.
	/// </summary>
	public bool TableExists(string tableName, string[] col, string[] colType)
	{
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			command.CommandText = "SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = @name";
			command.Parameters.AddWithValue("@name", tableName);
			if (Convert.ToInt64(command.ExecuteScalar()) > 0)
			{
				return true;
			}
		}

		StringBuilder sql = new StringBuilder("CREATE TABLE " + Quote(tableName) + " (");
		for (int i = 0; i < col.Length; i++)
		{
			if (i > 0)
			{
				sql.Append(", ");
			}
			sql.Append(Quote(col[i]) + " " + colType[i]);
		}
		sql.Append(")");
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			command.CommandText = sql.ToString();
			command.ExecuteNonQuery();
		}
		return false;
	}

	/// <summary>
	/// Inserts one row: the values fill the table's columns in their order, and columns beyond the
	/// last value take their defaults.
	/// </summary>
	public int InsertInto(string tableName, params object[] values)
	{
		List<string> columns = GetColumns(tableName);
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			StringBuilder names = new StringBuilder();
			StringBuilder holders = new StringBuilder();
			for (int i = 0; i < values.Length; i++)
			{
				if (i > 0)
				{
					names.Append(", ");
					holders.Append(", ");
				}
				names.Append(Quote(columns[i]));
				holders.Append("@v" + i);
				command.Parameters.AddWithValue("@v" + i, ToValue(values[i]));
			}
			command.CommandText = "INSERT INTO " + Quote(tableName) + " (" + names + ") VALUES (" + holders + ")";
			return command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// Sets cols[i] to colsvalues[i] on the rows where every selectkeys[j] equals selectvalues[j].
	/// Returns the number of rows changed.
	/// </summary>
	public int UpdateInto(string tableName, string[] cols, string[] colsvalues, string[] selectkeys, string[] selectvalues)
	{
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			StringBuilder sql = new StringBuilder("UPDATE " + Quote(tableName) + " SET ");
			for (int i = 0; i < cols.Length; i++)
			{
				if (i > 0)
				{
					sql.Append(", ");
				}
				sql.Append(Quote(cols[i]) + " = @s" + i);
				command.Parameters.AddWithValue("@s" + i, ToValue(colsvalues[i]));
			}
			for (int i = 0; i < selectkeys.Length; i++)
			{
				sql.Append(i == 0 ? " WHERE " : " AND ");
				sql.Append(Quote(selectkeys[i]) + " = @w" + i);
				command.Parameters.AddWithValue("@w" + i, ToValue(selectvalues[i]));
			}
			command.CommandText = sql.ToString();
			return command.ExecuteNonQuery();
		}
	}

	/// <summary>
	/// The items of the rows where every col[i] compares to values[i] by operation[i] ("=", "&lt;",
	/// ...). Each row is a dictionary from item name to value: text as string, integers as long,
	/// SQL null as null.
	/// </summary>
	public ArrayList SelectWhere(string tableName, string[] items, string[] col, string[] operation, string[] values)
	{
		ArrayList rows = new ArrayList();
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			StringBuilder sql = new StringBuilder("SELECT ");
			for (int i = 0; i < items.Length; i++)
			{
				if (i > 0)
				{
					sql.Append(", ");
				}
				sql.Append(Quote(items[i]));
			}
			sql.Append(" FROM " + Quote(tableName));
			for (int i = 0; i < col.Length; i++)
			{
				sql.Append(i == 0 ? " WHERE " : " AND ");
				sql.Append(Quote(col[i]) + " " + operation[i] + " @w" + i);
				command.Parameters.AddWithValue("@w" + i, ToValue(values[i]));
			}
			command.CommandText = sql.ToString();
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					Dictionary<string, object> row = new Dictionary<string, object>();
					for (int i = 0; i < reader.FieldCount; i++)
					{
						row[reader.GetName(i)] = reader.IsDBNull(i) ? null : reader.GetValue(i);
					}
					rows.Add(row);
				}
			}
		}
		return rows;
	}

	private List<string> GetColumns(string tableName)
	{
		List<string> columns = new List<string>();
		using (SqliteCommand command = dbConnection.CreateCommand())
		{
			command.CommandText = "SELECT name FROM pragma_table_info(@table)";
			command.Parameters.AddWithValue("@table", tableName);
			using (SqliteDataReader reader = command.ExecuteReader())
			{
				while (reader.Read())
				{
					columns.Add(reader.GetString(0));
				}
			}
		}
		return columns;
	}

	private static string Quote(string name)
	{
		return "\"" + name.Replace("\"", "\"\"") + "\"";
	}

	/// <summary>
	/// 'it''s' gives it's; any other value is bound as it is, null as SQL null.
	/// </summary>
	private static object ToValue(object value)
	{
		string text = value as string;
		if (text != null && text.Length >= 2 && text[0] == '\'' && text[text.Length - 1] == '\'')
		{
			return text.Substring(1, text.Length - 2).Replace("''", "'");
		}
		return value ?? DBNull.Value;
	}
}
