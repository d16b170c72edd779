/*
 * Loads a CSV describing data types and builds two lookup maps from it through a lazily created
 * singleton. init chooses the asset bundle file or the plain CSV by ResourceCenter's loading mode
 * and requests it. The rows arrive in onLoadingArrayListFinished, and ParseFinished turns true
 * only after parseFile has filled both maps.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Specialized;

public class DataStructList 
{

    private DataStructList()
    {

    }

    private static DataStructList mInstance = null;

    private bool parseFinished;
    public bool ParseFinished
    {
        get { return parseFinished; }
    }

    public void init()
    {
        // Reset before the request so callers polling ParseFinished wait for the new load; a null
        // result keeps it false.
        parseFinished = false;

        if (ResourceCenter.instance.LoadingMode == ResourceCenter.eLOADINGMODE.ASSET_BUNDLE)
        {
            string fileName = "csvData/DataStructList.txt";

            CSVHandler.instance.loadFileFromAssetBundle(fileName, onLoadingArrayListFinished);
        }
        else
        {
            CSVHandler.instance.loadFile("DataStructList", onLoadingArrayListFinished);
        }
    }

    private void onLoadingArrayListFinished(string name, ArrayList resultList)
    {
        parseFile(resultList);
    }

    private void parseFile(ArrayList data)
    {
        if (data == null)
            return;

        // Each parse builds fresh maps, replacing those from an earlier load.
        mDataTypeMap = new OrderedDictionary();
        mRemarksMap = new Hashtable();

        // Every row needs at least six cells. Rows are grouped by their first cell; within a
        // group, Hashtable and Array rows are stored as map objects under a prefixed key, and any
        // other type is stored as its type string. Example: Hero,skills,Array,Skill,,text puts an
        // ArrayMap with id skills and valueType Skill under "ArrayMap_skills" in the Hero group,
        // and a later row with the same two keys overwrites it.
        foreach (string[] strs in data)
        {
            string key1Str  = strs[0];
            string key2Str  = strs[1];

            string typeStr          = strs[2];
            string nextKeyTypeStr   = strs[3]; // key for Hashtable & class for Array
            string keyTypeStr       = strs[4]; // Array for Hashtable
            string remarksStr       = strs[5];

            OrderedDictionary firstHash = (OrderedDictionary)mDataTypeMap[key1Str];

            if (firstHash == null)
            {
                firstHash = new OrderedDictionary();
            }

            if (typeStr == "Hashtable")
            {
                HashtableMap tmpMapObj = new HashtableMap();
                
                tmpMapObj.id        = key2Str;
                tmpMapObj.valueType = nextKeyTypeStr;
                tmpMapObj.keyType   = keyTypeStr;

                firstHash[("HashtableMap_"+ key2Str)] = tmpMapObj;
            }
            else if (typeStr == "Array")
            {
                ArrayMap tmpMapObj = new ArrayMap();

                tmpMapObj.id        = key2Str;
                tmpMapObj.valueType = nextKeyTypeStr;

                firstHash[("ArrayMap_" + key2Str)] = tmpMapObj;
            }
            else
            {
                firstHash[key2Str] = typeStr;
            }
            // 說明一定要先出現過這個keyword才能繼續對其新增要使用的內容
            if (mRemarksMap[key1Str + "_" + key2Str] == null)
            {
                mRemarksMap[key1Str + "_" + key2Str] = remarksStr;
            }
            
            mDataTypeMap[key1Str] = firstHash;
        }

        // 一定要確保已經準備好第一個塞完才能用來騙
        parseFinished = true;
    }

    public static DataStructList instance {
		get {
			if ( mInstance == null ) {
				mInstance = new DataStructList();
			}
			
			return mInstance;
		}
	}

    private OrderedDictionary mDataTypeMap;
    public OrderedDictionary dataTypeMap {
        get {
            return mDataTypeMap;
        }
    }

    private Hashtable mRemarksMap;
    public Hashtable remarksMap {
        get {
            return mRemarksMap;
        }
    }
}
