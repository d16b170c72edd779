/*
 * Drives the settings button. Start finds the grandparent object used as the lock target,
 * subscribes to toggle and dialog events, hooks the UIGame state machine's MainMenu enter and
 * leave, and restores music and sound on/off from the save slot. Each toggle flips a flag, shows
 * or hides the disabled overlay through widget alpha, saves the value as 1 or 0, sends it to the
 * server session, then mutes or unmutes audio. Opening a dialog locks four UI lockers and closing
 * it unlocks the same four.
 */
using UnityEngine;
using Telmeno;

public partial class OptionButton : MonoBehaviour
{
  /// <summary>
  /// Toggled by SetActivate or set outright by ForceSetActivate; it starts false, so Start first
  /// sends SetActivate with false.
  /// </summary>
  bool m_setActivate;
  private bool musicEnable = true;
  private bool soundEnable = true;
  
  public GameObject musicDisableUI;
  public GameObject soundDisableUI;
  /// <summary>
  /// Grandparent of this object, or null when the hierarchy is shallower; Update in the Shelf half
  /// uses it as the MainMenuLocker target.
  /// </summary>
  private GameObject rootObj;
  
  
  /// <summary>
  /// Unsubscribes the named handlers that Start registered on this object.
  /// </summary>
  void OnDestroy()
  {
    EventManager.RemoveEventListener(gameObject, "ActivateOptionItem", SetActivate);
    EventManager.RemoveEventListener(gameObject, "ForceActivateOptionItem", ForceSetActivate);
    EventManager.RemoveEventListener(gameObject, "ToggleSound", ToggleSound);
    EventManager.RemoveEventListener(gameObject, "ToggleMusic", ToggleMusic);
    EventManager.RemoveEventListener(gameObject, "SpawnDialogPanelOption", OnSpawnDialogPanelOption);
    EventManager.RemoveEventListener(gameObject, "CloseDialogPanel_Setting", OnCloseDialogPanelOption);
  }
  
  void Start()
  {
    // Walks up two levels; if either parent is missing, rootObj stays null and the Shelf Update
    // skips the game-state check.
    Transform parent = transform.parent;
    if (parent != null)
    {
      parent = parent.parent;
      if (parent != null)
        rootObj = parent.gameObject;
    }
    
    
    EventManager.AddEventListener(gameObject, "U", SetActivate);
    EventManager.AddEventListener(gameObject, "ActivateOptionItem", SetActivate);
    EventManager.AddEventListener(gameObject, "ForceActivateOptionItem", ForceSetActivate);
    EventManager.AddEventListener(gameObject, "ToggleSound", ToggleSound);
    EventManager.AddEventListener(gameObject, "ToggleMusic", ToggleMusic);
    EventManager.AddEventListener(gameObject, "SpawnDialogPanelOption", OnSpawnDialogPanelOption);
    EventManager.AddEventListener(gameObject, "CloseDialogPanel_Setting", OnCloseDialogPanelOption);
    
    Telmeno.EventStateMachine sm = EventStateMachine.Get("UIGame");
    if (sm != null)
    {
      sm.RegisterOnLeave("MainMenu", new EventStateDelegate(LeaveTitle));
      sm.RegisterOnEnter("MainMenu", new EventStateDelegate(EnterTitle));
    }
    
    //---------------------- music enable
    if(System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "MusicEnable", 1)) == 1)
      musicEnable = true;
    else
      musicEnable = false;
    
    // Missing save data defaults to 1 (enabled), and any stored value other than 1 reads as
    // disabled. The overlay is fully visible (alpha 1) only while music is off.
    if( musicDisableUI != null )
    {
      UIWidget[] widgets = musicDisableUI.GetComponentsInChildren<UIWidget>();
      foreach(var widget in widgets) 
        widget.alpha = musicEnable ? 0: 1;
    }
    
    // Applied even when there is no overlay object, so audio always follows the saved setting.
    MasterAudio.PlaylistsMuted = !musicEnable;
    //---------------------- sound enable
    if(System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "SoundEnable", 1)) == 1)
      soundEnable = true;
    else 
      soundEnable = false;
    
    if( soundDisableUI != null )
    {
      UIWidget[] widgets = soundDisableUI.GetComponentsInChildren<UIWidget>();
      foreach(var widget in widgets) widget.alpha = soundEnable ? 0: 1;
    }
    
    MasterAudio.MixerMuted = !soundEnable;
    
    SetUIActivate();
  }
  
  void OnEnable()
  {
    
  }
  
  void CheckExitButton()
  {
    // Always sends false with parameter "1", so entering and leaving MainMenu produce the same
    // event.
    EventManager.SendObjectEvent(gameObject, "DisableExitButton", this, false, "1");
  }
  
  void CheckSettingButton()
  {
    // The setting button is disabled only while a TitlePanel object exists; the string parameter
    // mirrors the flag as "1" or "0".
    if (UISystem.GetObject("TitlePanel") != null)
      EventManager.SendObjectEvent(gameObject, "DisableSetButton", this, true, "1");
    else
      EventManager.SendObjectEvent(gameObject, "DisableSetButton", this, false, "0");
  }
  
  void SetUIActivate()
  {
    EventManager.SendObjectEvent(gameObject, "SetActivate", this, m_setActivate, string.Empty);
    CheckExitButton();
  }
  
  bool SetActivate(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    // Ignores the event's bool and flips the current state, so two events in a row return it to
    // where it was.
    m_setActivate = !m_setActivate;
    SetUIActivate();
    
    return true;
  }
  
  bool ForceSetActivate(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    m_setActivate = paramBool;
    SetUIActivate();
    
    return true;
  }
  
  bool ToggleMusic(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    musicEnable = !musicEnable;
    
    if( musicDisableUI != null )
    {
      UIWidget[] widgets = musicDisableUI.GetComponentsInChildren<UIWidget>();
      foreach(var widget in widgets) 
        widget.alpha = musicEnable ? 0: 1;
    }
    
    // Stored as an int under the same key Start reads, so the next launch restores this choice.
    SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, musicEnable ? 1 : 0, "MusicEnable");
    ServerSessionMgr.UpdateChapterLock("MusicEnable", musicEnable ? 1 : 0);

    MasterAudio.PlaylistsMuted = !musicEnable;
    
    return true;
  }
  
  bool ToggleSound(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    soundEnable = !soundEnable;
    
    if( soundDisableUI != null )
    {
      UIWidget[] widgets = soundDisableUI.GetComponentsInChildren<UIWidget>();
      foreach(var widget in widgets) widget.alpha = soundEnable ? 0: 1;
    }
    
    SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, soundEnable ? 1 : 0, "SoundEnable");
    ServerSessionMgr.UpdateChapterLock("SoundEnable", soundEnable ? 1 : 0);

    MasterAudio.MixerMuted = !soundEnable;
    
    return true;
  }
  
  bool OnCloseDialogPanelOption(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    // Releases the same four lockers that OnSpawnDialogPanelOption sets; the two must be paired or
    // those UIs stay locked.
    EventManager.Broadcast("UIGameLocker", gameObject, false);
    EventManager.Broadcast("MainMenuLocker", gameObject, false);
    EventManager.Broadcast("EnergyBookLocker", gameObject, false);
    EventManager.Broadcast("PuzzleGameLocker", gameObject, false);
    
    return true;
  }
  
  bool OnSpawnDialogPanelOption(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    EventManager.Broadcast("UIGameLocker", gameObject, true);
    EventManager.Broadcast("MainMenuLocker", gameObject, true);
    EventManager.Broadcast("EnergyBookLocker", gameObject, true);
    EventManager.Broadcast("PuzzleGameLocker", gameObject, true);
    
    return true;
  }
}
