/*
 * Turns one level-construction record into a single CSV row and writes it to a file in the
 * configured local CSV folder. A separate manager, reached through a static instance field, looks
 * these records up by string ID in a hashtable. Scalar fields are written as they are. Each
 * ArrayList field is joined with semicolons, so commas separate only the top-level columns. The
 * column order is fixed: width, height, Backgrounds, BGM, MainCamera, Dir, GameClass, TileIndex,
 * SpecialData, SlotStatus, ArrowAmount, Others. Anything that reads the row back must expect that
 * same order.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using UnityEngine;

public class ConstructLevelInfo
{       
    public int GroundWidth;//地圖寬 x
    public int GroundHeight;//地圖高 y
    public ArrayList    Backgrounds;//環境區分: 背景圖
    public string       BGM;//背景音樂
    public string MainCamera;//相機型態:一般;拖移;自動............
    public ArrayList    Dir;
    public string GameClass;//遊戲型態:休閒;消除..............
    public ArrayList    TileIndex;
    public ArrayList    SpecialData;
    public ArrayList    SlotStatus;
    public ArrayList    ArrowAmount;
    public ArrayList    Others;

    /// <summary>
    /// Returns true once the line is written. If any step throws, it logs the message with the
    /// target path and returns false; a null ArrayList field is one such case. With append true the
    /// row goes at the end of the file; with false the file is overwritten.
    /// </summary>
    public bool SaveToCSV(string name, bool append)
    {
        string fileName = name + ".csv";

        try
        {
            FileInfo file = new FileInfo(UtilityConfig.instance.csvDataPathLocal
                                         + fileName
                                         );

            StreamWriter writer = new StreamWriter(UtilityConfig.instance.csvDataPathLocal
                                                   + fileName
                                                   , append, System.Text.Encoding.UTF8);

            string newLevelInfo = string.Empty;

            newLevelInfo += GroundWidth.ToString();
            newLevelInfo += ",";
            newLevelInfo += GroundHeight.ToString();
            newLevelInfo += ",";

            // An empty list writes nothing, so its column stays in the row but is empty between
            // two commas. For example, Backgrounds {"a","b"} produces "a;b".
            for (int i = 0; i < Backgrounds.Count; i++)
            {
                newLevelInfo += Backgrounds[i];
                if (i < Backgrounds.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";
            newLevelInfo += BGM;
            newLevelInfo += ",";
            newLevelInfo += MainCamera;
            newLevelInfo += ",";

            for (int i = 0; i < Dir.Count; i++)
            {
                newLevelInfo += Dir[i];
                if (i < Dir.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";
            newLevelInfo += GameClass;
            newLevelInfo += ",";

            for (int i = 0; i < TileIndex.Count; i++)
            {
                newLevelInfo += TileIndex[i];
                if (i < TileIndex.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";

            for (int i = 0; i < SpecialData.Count; i++)
            {
                newLevelInfo += SpecialData[i];
                if (i < SpecialData.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";

            for (int i = 0; i < SlotStatus.Count; i++)
            {
                newLevelInfo += SlotStatus[i];
                if (i < SlotStatus.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";

            for (int i = 0; i < ArrowAmount.Count; i++)
            {
                newLevelInfo += ArrowAmount[i];
                if (i < ArrowAmount.Count - 1)
                    newLevelInfo += ";";
            }

            newLevelInfo += ",";

            for (int i = 0; i < Others.Count; i++)
            {
                newLevelInfo += Others[i];
                if (i < Others.Count - 1)
                    newLevelInfo += ";";
            }

            // WriteLine ends the row with a newline, so each appended record takes exactly one
            // line.
            writer.WriteLine(newLevelInfo);
            writer.Close();
        }
        catch (Exception e)
        {
            Debug.Log("PC Cannot wirte CSV file: " + e.Message + " to " + UtilityConfig.instance.csvDataPathLocal + fileName);
            return false;
        }

        return true;
    }


}






/// <summary>
/// Neither instance nor ConstructLevelInfoList is assigned in this class, so both must be set
/// before GetAConstructRecord is called.
/// </summary>
public class ConstructLevelInfoManager
{
    public Hashtable ConstructLevelInfoList;
    public static ConstructLevelInfoManager instance;

    /// <summary>
    /// Returns the record stored under sID, or null when the key is absent. The as-cast also yields
    /// null if the stored value is of another type.
    /// </summary>
    public ConstructLevelInfo GetAConstructRecord(string sID)
    {
        if (ConstructLevelInfoList.ContainsKey(sID))
        {
            ConstructLevelInfo tmp = ConstructLevelInfoList[sID] as ConstructLevelInfo;

            return tmp;
        }
        else
        {
            return null;
        }
    }

}
