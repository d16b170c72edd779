/*
 * Plain data holders for map grid cells and for a per-level record of piece ids.
 */
using UnityEngine;
// map grid info

public class MapGridBox
{
    public int pieceId;
    public GameObject boxObject;
}

public class RecorderGridBox
{
    public int pieceId;
    public bool onceArrow;
}

public class PieceRecorder
{
    public int currLevel = -1;
    public RecorderGridBox[,] mapPiece;
}
