using UnityEngine;

using Mono.Data.Sqlite; 

public class DatabaseManager : MonoBehaviour {

	public static string tablename = "momo";
	public static string table_coin = "coin";
	public static string column_flag = "flag";
	public static string column_acc = "acc";
	/// <summary>
	/// Values of the flag column: a row not yet sent to the server, and one the server has taken.
	/// </summary>
	public static string flag_unsynced = "0";
	public static string flag_synced = "1";

	public static string dbpath;
	public static DbAccess db;
	// Use this for initialization
	void Start () {

		dbpath =Application.persistentDataPath + "/thelostkids.db";

		// db is static, so the connection opened by the first Start is reused by later instances.
		if(db == null){
				db = new DbAccess("Data Source="+dbpath); //open
		}

		// Column names pair by index with the type strings, eight each. create_time fills itself
		// when a row is inserted, and goes to the server with the rest of the row.
		db.TableExists(table_coin,new string[]{"acc","coin_change","type","item","cup","total_coin","flag","create_time"},
			new string[]{"text","text","text","text","text","text","boolean default false not null","text default current_timestamp"});
	}
	// Update is called once per frame
	void Update () {
	}

	public static string ChangeToString(object obj)
	{
		// Quotes embedded in the value are doubled, so it's becomes 'it''s'. A null obj throws.
		string str = "'"+obj.ToString().Replace("'", "''")+"'";
		return str;
		
	}



}
