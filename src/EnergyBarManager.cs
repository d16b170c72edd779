/*
 * Decides each frame whether an energy bar should be shown, and broadcasts a ShowEnergyBar event
 * carrying the new flag only when that decision changes. The bar is wanted while any of several
 * menu, win, lose or stage info panels exists, unless an avatar, loading or story panel is present
 * or a PuzzleGameF instance is in a state other than Result or Lose. Outside release builds, a
 * touch with key 4 entering its Began phase logs which of these conditions currently hold.
 */
using UnityEngine;
using com.ValmeTor.Data;
using com.ValmeTor.App;
using com.ValmeTor;
using Telmeno;

public class EnergyBarManager : MonoBehaviour {

    /// <summary>
    /// The last value broadcast; it starts false, so nothing is sent until the bar first needs
    /// showing.
    /// </summary>
    bool showed = false;

	void Update () {
        DORTARENTouch touch;
        // This block only logs: it reads the same panels as the decision below but never changes
        // showFlag.
        if (!DebugMenu.isRelease && DORTARENControl.touches.TryGetValue(4, out touch) && touch.phase == TouchPhase.Began)
        {
            if (UISystem.GetObject("MenuSidePanel") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| MenuSidePanel exist");
            if (UISystem.GetObject("WinPanel2") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| WinPanel2 exist");
            if (UISystem.GetObject("WinPanelChallenge") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| WinPanelChallenge exist");
            if (UISystem.GetObject("WinPanel_ExtraStage") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| WinPanel_ExtraStage exist");
            if (UISystem.GetObject("LosePanel") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| LosePanel exist");
            if (UISystem.GetObject("LosePanel_ExtraStage") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| LosePanel_ExtraStage exist");
            if (UISystem.GetObject("StageInfoPanel2") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| StageInfoPanel2 exist");
            if (UISystem.GetObject("StageInfoPanel_ExtraStage") != null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| StageInfoPanel_ExtraStage exist");
            if (UISystem.GetObject("AvatarPanel") == null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| AvatarPanel null");
            if (UISystem.GetObject("LoadingScreenPanel") == null)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| LoadingScreenPanel null");
            if (PuzzleGameF.Instance != null && PuzzleGameF.Instance.currState != PuzzleGameF.GameState.Result && PuzzleGameF.Instance.currState != PuzzleGameF.GameState.Lose)
                DebugMenu.AddDebugMessage("Debug EnergyBar|| PuzzleGameF exist and state not Result or Lose");
        }
		
        // Any listed panel being present turns the flag on; each blocking check after it can only
        // turn it off.
        bool showFlag = false;
        showFlag = showFlag || UISystem.GetObject("MenuSidePanel") != null;
        showFlag = showFlag || UISystem.GetObject("WinPanel2") != null;
        showFlag = showFlag || UISystem.GetObject("WinPanelChallenge") != null;
        showFlag = showFlag || UISystem.GetObject("WinPanel_ExtraStage");
        showFlag = showFlag || UISystem.GetObject("LosePanel") != null;
        showFlag = showFlag || UISystem.GetObject("LosePanel_ExtraStage") != null;
        showFlag = showFlag || UISystem.GetObject("StageInfoPanel2") != null;
        showFlag = showFlag || UISystem.GetObject("StageInfoPanel_ExtraStage") != null;
        showFlag = showFlag && UISystem.GetObject("AvatarPanel") == null;
        showFlag = showFlag && UISystem.GetObject("LoadingScreenPanel") == null;
        showFlag = showFlag && UISystem.GetObject("EnterStoryPanel") == null;
        showFlag = showFlag && UISystem.GetObject("LeaveStoryPanel") == null;
        // A running puzzle hides the bar even while a listed panel is open; only the Result and
        // Lose states allow it.
        if (PuzzleGameF.Instance != null && PuzzleGameF.Instance.currState != PuzzleGameF.GameState.Result && PuzzleGameF.Instance.currState != PuzzleGameF.GameState.Lose)
            showFlag = false;
        
        // Listeners get one event per change, not one per frame: when LosePanel appears, the bar
        // is shown once, and it is hidden once when the panel goes.
        if(showed != showFlag)
        {
            if(showFlag == true)
                EventManager.Broadcast("ShowEnergyBar", this, showFlag);
            else
                EventManager.Broadcast("ShowEnergyBar", this, showFlag);
            showed = showFlag;
        }
	}
}
