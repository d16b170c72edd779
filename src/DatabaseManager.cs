using UnityEngine;

using Mono.Data.Sqlite; 

public class DatabaseManager : MonoBehaviour {

	public static string tablename = "momo";
	public static string table_coin = "coin";

	public static string dbpath;
	public static DbAccess db;
	// Use this for initialization
	void Start () {

		dbpath =Application.persistentDataPath + "/thelostkids.db";

		// db is static, so the connection opened by the first Start is reused by later instances.
		if(db == null){
				db = new DbAccess("Data Source="+dbpath); //open
		}

		// Column names pair by index with the type strings, seven each.
		db.TableExists(table_coin,new string[]{"acc","coin_change","type","item","cup","total_coin","flag"},
			new string[]{"text","text","text","text","text","text","boolean default false not null"});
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
