/*
 * Turns the rows from CSVHandler.makeArrayListFromString into typed objects, reading header rows
 * whose first cell is "#" and the data rows under them. Each header cell has the form name:type.
 * parseClass reads one such cell and its data, recursing one header row down for Hashtable keys
 * and values and for the fields of custom classes, which it fills by reflection. The rows live in
 * the shared parseData field only while CSVParser runs.
 */
using UnityEngine;
using System.Collections;


// column data 格式：
// hashtable: 兩個columns的資訊，以上一個column為key，譬如city:Hashtable 下一個city為int時，list為key(list name)，int為value
// array: 以;表示大小，中間為element

// 每個column row資料格式為：width:Value


public class DataParser{
	
	private static DataParser mInstance = null;
	
	public static DataParser instance {
		get {
			if ( mInstance == null ) {
				mInstance = new DataParser();
			}
			
			return mInstance;
		}
	}

	private bool m_debugLog = false;

	public bool DebugLog
	{
		get { return m_debugLog; }
		set { m_debugLog = value; }
	}

	private DataParser(){
	}

	ArrayList parseData;

	/**
	* 解析CSVHandler.makeArrayListFromString的結果list成遊戲程式可用的結構
	* 主要的目的為將輸入的csv轉換成約定好的hashtable結構
	*/
	public ParserObejectMap CSVParser(ArrayList data)
	{
		parseData = data;

		// Data starts at the first row whose first cell is not "#". With rows 0 and 1 as headers,
		// index is 2, and parsing covers rows 2 to the end from the root cell at row 0, column 1.
		// A sheet with no header row, or with no data row, leaves index at 0.
		int index = 0;
		for (int i=0; i<parseData.Count; i++)
		{
			string[] strs = (string[])parseData[i];
			if (strs[0] != "#")
			{
				index = i;
				break;
			}
		}
		
		// index等於0代表全檔都沒有任何可用區
		if ( index == 0 ) 
		{
			return null;
		}

		ParserObejectMap resultObj = parseClass(0,1,index,parseData.Count - index);

		parseData = null;	
		
		return resultObj;
	}

	/// <summary>
	/// Counts the rows of one entry: dataRow plus each following row whose cell in col is empty,
	/// stopping before endDataRow. Cells "a", "", "", "b" give 3.
	/// </summary>
	private int caculateDataRowNum(int row,int col,int dataRow,int endDataRow)
	{
		// 從一筆data開始往下找找到有東西為止
		int dataRowNum = 1; // 第一筆一為強制存在的，起始算成1
		for (int nextDataRow = dataRow+1; nextDataRow<endDataRow; nextDataRow++)
		{
			string[] strs = (string[])parseData[nextDataRow];

			if (strs[col] != null && strs[col] != string.Empty)
				break;

			dataRowNum++;
		}
		return dataRowNum;
	}

	private ParserObejectMap parseClass(int row,int col,int dataRow,int dataRowNum)
	{
		string[] strs = (string[])parseData[row];

        if (strs == null)
        {
            return null;
        }

       

        string nameTypeStr = strs[col];
		string[] ini = nameTypeStr.Split(':');
		

        if (ini.Length != 2)
        {
            return null;
        }
		
		// parse element and assign value
		if (m_debugLog)
		{
			// data-debug	
			string referenceStr = null;
			string[] dataStrs = (string[])parseData[dataRow];
			foreach (string tmpStr in dataStrs)
				referenceStr += tmpStr;
	
			Debug.Log("Row:"+dataRow+", col:"+col+", Data:"+referenceStr);
		}

		ParserObejectMap newClass = new ParserObejectMap();

		string name	= ini[0];	
		string type = ini[1];
		newClass.name = name;

		// Empty cells give the type's zero value; a cell that does not parse makes Parse throw.
		if (type == "int")
		{
			strs = (string[])parseData[dataRow];
			if (strs[col] != string.Empty)
			{
				newClass.targetObj = int.Parse (strs[col]);	
			}
			else
				newClass.targetObj = 0;
		}
		else if (type == "bool")
		{
			strs = (string[])parseData[dataRow];
			if (strs[col] != string.Empty)
			{
				newClass.targetObj = bool.Parse (strs[col]);
			}
			else
				newClass.targetObj = false;
		}
		else if (type == "float")
		{
			strs = (string[])parseData[dataRow];

			if (strs[col] != string.Empty)
			{
				newClass.targetObj = float.Parse (strs[col]);
			}
			else
				newClass.targetObj = 0f;
		}
		else if (type == "string")
		{
			strs = (string[])parseData[dataRow];
				
			newClass.targetObj = strs[col];
		}
		else if (type == "Hashtable")
		{
			// 封裝hashtable的資訊，key為column先指定的data
			Hashtable targetHashTable = new Hashtable();

			// key為下一個row的同一個column，value則為下一個column
			// datatype為hashtable下一個row直開始解析各項資訊

			int nextDataRow = dataRow;
			// Each key is read one header row down, in the same column, from a single row. Its
			// value comes from the next column over every row up to the next non-empty key cell; a
			// repeated key makes Add throw.
			int dataMaxRow = dataRow + dataRowNum;
			while(nextDataRow<dataMaxRow)
			{
				int nextRowNum = caculateDataRowNum(row,col,nextDataRow,dataMaxRow);

				ParserObejectMap key = parseClass(row+1,col,nextDataRow,1);	
				ParserObejectMap value =  parseClass(row+1,col+1,nextDataRow,nextRowNum);

				targetHashTable.Add(key.targetObj,value.targetObj);

				nextDataRow += nextRowNum;
			}

			newClass.targetObj = targetHashTable;
		}
		else if (type == "Array")
		{
			// string pare collection with values
			ArrayList targetArray = new ArrayList();
			strs = (string[])parseData[dataRow];
			if (strs[col] != string.Empty)
			{
				string str = strs[col];

				string[] strArray = str.Split(';');

				int a;
				float b;
				// "1;2.5;x" gives 1, 2.5f and "x": int is tried before float, and anything else
				// stays a string.
				foreach (string oneStr in strArray)
				{
					if ( int.TryParse(oneStr, out a) == true) {
						targetArray.Add(a);
					}
					else if (float.TryParse(oneStr, out b) == true) {
						targetArray.Add(b);
					}
					else
						targetArray.Add(oneStr);
				}
			}
			newClass.targetObj = targetArray;
		}
		else  
		{
			//自訂型別格式
			System.Type targetType = System.Type.GetType(type);

			if (targetType != null)
			{
				object targetObject = System.Activator.CreateInstance(targetType);

				// 往右找出此class佔用的columns範圍（header為空的columns）
				int lastCol = col;
				// strs is still the header row. The class owns its column plus the empty header
				// cells to its right, so "pos:Vec" in column 2, with columns 3 and 4 empty and 5
				// filled, reads columns 2 to 4 one header row down as fields.
				int newCol = col + 1;
				for (;newCol<strs.Length;newCol++)
				{
					if (strs[newCol] != null && strs[newCol] != string.Empty)
						break;

					lastCol = newCol;
				}
				newCol = col;
				for (;newCol<=lastCol;newCol++)
				{
					ParserObejectMap subClass = parseClass(row+1,newCol,dataRow,dataRowNum);
					
					if (subClass == null || subClass.name == null || subClass.targetObj == null)
						continue;
							
					// Fields are found by the name half of each child header; children that
					// produced no value are skipped.
					System.Reflection.FieldInfo fieldInfo = targetType.GetField(subClass.name);
					if (fieldInfo == null)
					{
						Debug.Log (type+" has no member named "+subClass.name);
						continue;
					}
					
					fieldInfo.SetValue(targetObject,subClass.targetObj);	
				}

				newClass.targetObj = targetObject;
			}
		}

        if (newClass.targetObj == null)
        {
            Debug.Log(name + " is not a " + type);
        }

        return newClass;
	}

	// 附帶的外部用功能
	/**
	 * 此方法將傳入來的string轉成system type 
	 * 若strt不存在的type則會回傳null
	 * @param typeName
	 * @return 
	 */
	public System.Type getCustomType(string typeName)
	{
		return System.Type.GetType(typeName);
	}

} 
