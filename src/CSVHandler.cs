/*
 * Reads and writes comma-separated tables as lists of string arrays through a lazily created
 * singleton. Writing goes straight to a local folder, and only on PC. Reading is asynchronous: a
 * load call stores the caller's callback in a static table under the name and asks ResourceCenter
 * for the text. onLoadingStringFinished then parses that text and passes the rows to the stored
 * callback.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

public class CSVHandler {

    private CSVHandler() 
    {
    }

    private ZipLoader settingZip;

	private static CSVHandler mInstance = null;

    public static CSVHandler instance
    {
        get
        {
            if ( mInstance == null ) {
                mInstance = new CSVHandler();
            }
            
            return mInstance;
        }
    }
	// Wrie CSV
	public bool makeFile( string name , ArrayList data , bool append ) {

        // Each string[] becomes one line with its cells joined by commas and no quoting, so a cell
        // holding a comma splits apart when read back. Returns false only when the PC write
        // throws.
        string fileName = name + ".csv";
        
        if (UtilityConfig.instance.isPC())
		{   
			try
			{
                FileInfo file = new FileInfo(UtilityConfig.instance.csvDataPathLocal + fileName);
                
                // Overwriting an existing file first makes a timestamped copy in the backup
                // folder; appending skips the copy.
                if ( file.Exists == true && !append) {

                    file.CopyTo( UtilityConfig.instance.getCSVDataBackupPath()
                                 + name + "_" + CommonFunc.getNowDateString() + ".csv" , true );
                }

                using (StreamWriter sw = new StreamWriter(UtilityConfig.instance.csvDataPathLocal + fileName , append, Encoding.UTF8)) 
                {
					foreach (string[] rows in data) 
					{
						string lineString = string.Empty;

						for (int i = 0 ; i < rows.Length ; i++)
						{
							if (i == (rows.Length-1))                        
							{
								lineString += rows[i];
							}
							else
							{
								lineString += rows[i] + ",";
							}
						}
						sw.WriteLine(lineString);
					}
                    
					sw.Close();
				}
			}
			catch (System.Exception e)
			{
				Debug.Log("PC Cannot wirte CSV file: " + e.Message + " to " + UtilityConfig.instance.csvDataPathLocal + fileName);
				return false;
            }
		} 
		else
		{
            Debug.LogError("makeFile(2 args) function only support in PC platform");
		}
        return true;
	}

    public void loadFile(string name, LoadingDelegate.LoadingArrayListFinishedDelegate finishDelegate, ZipLoader ziploader = null)
    {
        // Only one callback is kept per name, so a second load of the same name before the first
        // finishes replaces the first callback.
        if (loadingArrayListFinishedTable.ContainsKey(name))
        {
            loadingArrayListFinishedTable[name] = finishDelegate;
        }
        else
        {
            loadingArrayListFinishedTable.Add(name, finishDelegate);
        }

        string fileName = name + ".csv";

        // load file
        ResourceCenter.instance.LoadFile(fileName, new LoadingDelegate.LoadingStringFinishedDelegate(onLoadingStringFinished), ziploader);
    }
    public void loadFileFromAssetBundle(string name, LoadingDelegate.LoadingArrayListFinishedDelegate finishDelegate, ZipLoader ziploader = null)
    {
        if (loadingArrayListFinishedTable.ContainsKey(name))
        {
            loadingArrayListFinishedTable[name] = finishDelegate;
        }
        else
        {
            loadingArrayListFinishedTable.Add(name, finishDelegate);
        }

        // No ".csv" is added here; the name, path and extension included, is passed as is and is
        // also the callback key.
        string fileName = name;

        // load file
        ResourceCenter.instance.LoadFileFromAssetBundle(fileName, new LoadingDelegate.LoadingStringFinishedDelegate(onLoadingStringFinished), ziploader);
    }

	// Load CSV
	public ArrayList makeArrayListFromString(string csvString) {
		
		ArrayList resultList = null;

		if ( csvString != null ) {
			resultList = new ArrayList();
			
				// Splits on any line ending, then on every comma. Blank lines are dropped and a
				// literal backslash-n becomes a newline, so "a,b\nc" CRLF CRLF "d" gives
				// ["a","b<newline>c"] and ["d"]. Null input returns null.
				string[] linesString = Regex.Split(csvString, "\r\n|\r|\n");
				
				string[] oneRowString = null;
				
				for (int i = 0; i < linesString.Length; i++)
				{
					oneRowString = linesString[i].Split(',');

					if ( oneRowString == null ) {
						continue;
					}

					// null row not allow
					if (oneRowString.Length == 1 && oneRowString[0] == string.Empty) 
					{
						continue;
					}

					for ( int j = 0 ; j < oneRowString.Length ; j ++ ) {
						oneRowString[j] = oneRowString[j].Replace("\\n" , "\n");
					}

					resultList.Add(oneRowString);
				}
			}
		return resultList;
	}

	/// <summary>
	/// Static, so callbacks registered through either load method share one table.
	/// </summary>
	private static Hashtable loadingArrayListFinishedTable = new Hashtable();
	
    private void onLoadingStringFinished(string fileName, string result)
    {
        // Removes ".csv" from the reported name before the lookup, matching keys that loadFile
        // stored without it; a name with no registered callback is ignored.
        string nameStr = fileName.Replace(".csv", string.Empty);

        if (loadingArrayListFinishedTable.ContainsKey(nameStr))
        {
            ArrayList resultList = makeArrayListFromString(result);

            LoadingDelegate.LoadingArrayListFinishedDelegate finishDelegate = (LoadingDelegate.LoadingArrayListFinishedDelegate)loadingArrayListFinishedTable[nameStr];
            finishDelegate(nameStr, resultList);
        }
    }
}
