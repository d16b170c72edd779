/*
 * Runs the per-frame half of OptionButton: it watches the puzzle game's state and the set of open
 * UI panels and tutorial flags, and sends events only when something changes. Update compares the
 * current game state with prevState and, on a change into Place or Run, unlocks the main menu at
 * rootObj (set in Start). UpdateShelf then recomputes whether the option panel may show and
 * broadcasts ShowOptionPanel only when that answer flips, tracked in isShow.
 */
using UnityEngine;
using Telmeno;

public partial class OptionButton : MonoBehaviour
{
  /// <summary>
  /// Last seen game state; None means nothing has been compared yet, so the first Place or Run
  /// frame still sends the unlock.
  /// </summary>
  PuzzleGameD.GameState prevState = PuzzleGameD.GameState.None;
  /// <summary>
  /// Starts true, so no broadcast is sent until some blocking panel or flag first appears.
  /// </summary>
  bool isShow = true;
  
  void Update()
  {
    if(rootObj != null)
    {
      PuzzleGameD game = PuzzleGameD.s_PuzzleGame;
      if(game != null)
      {
        PuzzleGameD.GameState state = game.GetCurrState();
        if(state != prevState)
        {
          if(state == PuzzleGameD.GameState.Place || state == PuzzleGameD.GameState.Run)
            EventManager.SendObjectEvent(rootObj, "MainMenuLocker", this, false);
        }
        prevState = state;
      }
    }
    else
    {
      if(prevState != PuzzleGameD.GameState.None)
        prevState = PuzzleGameD.GameState.None;
    }
    
    UpdateShelf();
  }
  
  void EnterTitle(object curr, object next)
  {
    CheckExitButton();
  }
  
  void LeaveTitle(object curr, object next)
  {
    CheckExitButton();
  }
  
  void UpdateShelf()
  {
    bool show = true;
    show &= UISystem.GetObject("EnterStoryPanel") == null
        && UISystem.GetObject("LeaveStoryPanel") == null
        && UISystem.GetObject("WinPanel2") == null
        && UISystem.GetObject("LosePanel") == null
        && UISystem.GetObject("LosePanel_ExtraStage") == null
        && UISystem.GetObject("StageInfoPanel2") == null
        && UISystem.GetObject("StageInfoPanel_ExtraStage") == null
        && UISystem.GetObject("MsgPanel") == null
        && UISystem.GetObject("DialogConversationPanel") == null
        && UISystem.GetObject("DialogConversationTutorialPanel") == null
        && UISystem.GetObject("BuyExtraPanel") == null
        && UISystem.GetObject("BuyHintPanel") == null
        && UISystem.GetObject("ChapterUnlockPanel") == null
        && !MainMenuSystem.m_isEnergyTutorial
        && !MainMenuSystem.m_isAvatarTutorial
        && !MainMenuSystem.m_isExtraStageTutorial
        && !PuzzleGameF.m_hideOptionPanel;
    
    if(show != isShow)
    {
      EventManager.Broadcast("ShowOptionPanel", this, show, string.Empty);
      isShow = show;
    }
  }
}
