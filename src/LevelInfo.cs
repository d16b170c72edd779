/*
 * Plain record for one level: its chapter, stage and name, the level that follows, three score
 * thresholds grouped under stars, energy costs, story names played on entry and exit, trophy
 * awards, unlock cost and difficulty.
 */
using System.Collections;

public class LevelInfo
{
    //basic
    public string Chapter;
    public int Stage;
    public string LevelName;
    public string Enable;
    #region next stage
    public string NextChapter;
    public int NextStage;
    public string NextLevelName;
    #endregion
    public string Mode;
    #region stars
    public int Score1;
    public int Score2;
    public int Score3;
    #endregion

    #region energy
    public int PlayEnergy;
    public int RetryEnergy;
    public int PlayEnergyMin;
    public int ChallengeEnergy;
    #endregion

    #region stage story list
    /// <summary>
    /// Untyped lists of story names; each element must be cast by whatever reads them.
    /// </summary>
    public ArrayList enterStageStoryName;
    public ArrayList leaveStageStoryName;
    public int storyTime;
    #endregion

    #region Trophy Award
    public int TrophyAwardCopper;
    public int TrophyAwardSilver;
    public int TrophyAwardGold;
    #endregion

    public int UnlockCost;
    public int Difficulty;
}
