/*
 * Plain data holder for one post sent from the server: text, image and button identifiers, extra
 * events and goods, reward counts that default to zero, and start and stop times.
 */
using UnityEngine;
using System.Collections;
using solmetoTool;
using LitJson;

public class ServerPost
{
    public string ImageID;
    public string TitleTextID;
    public string TextID;
    public string TextOverwrite;
    public string ButtonID;
    public ArrayList ExtraEvent;
    public string Dialog;
    public string Command;

    public ArrayList GoodsNum;
    public int NumHints = 0;
    public int NumArrows = 0;
    public int NumChapterUnlock = 0;
    public int NumCoins = 0;

    public string NextCheck;

    public string StartTime;
    public string StopTime;
}
