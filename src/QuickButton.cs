/*
 * Gives a UI button a click sound, an optional looping press sound, press styling and a short
 * input lock. Start hooks the click and press callbacks and, when buttonHack is set, adds or
 * configures tint and scale components. A click plays a sound and starts AutoLock, which locks the
 * enclosing panel (or this object) under a per-button key for a set time and then unlocks it.
 * OnEnable, OnDisable and OnDestroy each release that same key.
 */
using UnityEngine;
using System.Collections;
using Telmeno;

public class QuickButton : MonoBehaviour
{
  public string overrideClickSound = string.Empty;
  public string pressSound = string.Empty;
  public bool autoLock = true;
  public bool buttonHack = true;
  
  public bool usePress = false;
  public bool fastButton = false;

  private string clickSound = "UI_ButtonClick";
  private float autoLockTime = 1.5f;
  private float fastAutoLockTime = 0.2f;
  private string lockSound;
  private UIPanel panel;
  private SoundGroupVariation currSound;
  private bool origEnabled;
  /// <summary>
  /// Ensures origEnabled captures the enabled state only on the first Init, so OnRecycleEnd
  /// restores that first value.
  /// </summary>
  private bool setOrigEnabled = true;
  private bool bRegister;
  
  
  void Init()
  {
    if( setOrigEnabled )
    {
      origEnabled = enabled;
      setOrigEnabled = false;
    }
    
    EventManager.AddObjectEventListener(gameObject, "RiseComplete", OnRecycleEnd);
  }
  
  bool OnRecycleEnd(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
  {
    // Restores the enabled state captured in the first Init when RiseComplete arrives.
    enabled = origEnabled;
    return true;
  }
  
	void Awake()
	{
    Init();
    
  }
  void Start()
  {
    Telmeno.NGUIListener listener = Telmeno.NGUIListener.Get(gameObject);
		// With usePress the click handler is not hooked, so there is no click sound and no
		// auto-lock; press is hooked either way.
		if( !usePress )
      listener.onClick += EventOnClick;
    listener.onPress += EventOnPress;
    bRegister = true;
    
    panel = UIPanel.Find(transform);
        
    if( buttonHack )
    {
      UIButton button = GetComponent<UIButton>();
      // A UIButton is added only when none exists and no EventToButtonDisable component is
      // present.
      if( button == null ) // do not add this again even if we have destroyed it
      if( GetComponent<EventToButtonDisable>() == null)
        button = gameObject.AddComponent<UIButton>();
			
      if( button != null )
      {
        UISprite buttonSprite = GetComponentInChildren<UISprite>();
				button.tweenTarget = buttonSprite != null ? buttonSprite.gameObject : null;
				if( button.tweenTarget == null )
				{
					Destroy(button); // tween target missing, cannot do anything, kill it.
				}
				else
				{
					button.enabled = true;
	        button.defaultColor = Color.white;
	        button.disabledColor = Color.white;
	        button.hover = Color.white;
	        button.pressed = Color.gray;
	        button.isEnabled = true;
	        // A button that is already locked at start gets its collider disabled.
	        if( UILocker.IsLock(gameObject) && collider )
	          collider.enabled = false;
				}
			}
			
			UIButtonScale buttonScale = GetComponent<UIButtonScale>();
      if( buttonScale == null )
        buttonScale = gameObject.AddComponent<UIButtonScale>();
			
      if( buttonScale != null )
      {
        buttonScale.enabled = true;
        buttonScale.pressed = Vector3.one*1.1f;
        buttonScale.hover = Vector3.one;
      }      
    }
	}
  
  void Update()
  {
    if(currSound != null)
    {
      // A looping press sound is stopped as soon as the button's collider is missing or disabled.
      if(collider == null || !collider.enabled)
        currSound.Stop(false);
    }
  }

  void OnDestroy()
  {
    GameObject bindGameObject = panel != null ? panel.gameObject : gameObject;
    UILocker.LockRecursive(bindGameObject, "QuickButton-"+gameObject.name, false);
    if(currSound != null)
    {
      currSound.Stop(false);
    }
    
    if(bRegister)
    {
      var listener = Telmeno.NGUIListener.Get(gameObject);
      if( !usePress && listener.onClick != null)
        listener.onClick -= EventOnClick;
      if(listener.onPress != null)
        listener.onPress -= EventOnPress;
      bRegister = false;
    }
    
    EventManager.RemoveObjectEventListener(gameObject, "RiseComplete", OnRecycleEnd);
  }

  private void EventOnPress(GameObject go, bool isAct)
  {
    if(isAct)
		{
      DORTARENControl.LockControl(0);
    }
    
    // The call above runs on every press down, even while this component is disabled. Releases
    // still pass while disabled, so a playing loop can still be stopped.
    if(!enabled && isAct)
      return;
    
    if(!usePress)
      return;
    
    if(pressSound == null || pressSound == string.Empty)
      return;
    
    PlaySoundResult result = new PlaySoundResult();
    if(isAct)
    {
      result = MasterAudio.PlaySound(pressSound);
      currSound = result.ActingVariation;
			if( currSound != null )
	      currSound.audio.loop = true;
    }
    else
    {
      if(currSound != null)
        currSound.Stop(false);
    }
  }
  
	private void EventOnClick(GameObject go)
	{
    if(!enabled)
      return;

    PlaySoundResult result = new PlaySoundResult();
		if( overrideClickSound != null && overrideClickSound != string.Empty )
		{
			result= MasterAudio.PlaySound(overrideClickSound);
		}
		else
		{
      result = MasterAudio.PlaySound(clickSound);
		}
    
    // With fastButton the lock lasts about 0.2 seconds of TimeManager time; otherwise it lasts
    // about 1.5.
    this.StartCoroutine(AutoLock(fastButton? fastAutoLockTime: autoLockTime)); 
  }
  
  private IEnumerator AutoLock(float lockTime)
  {
    if(!autoLock)
      yield break;
    
    GameObject bindGameObject = panel != null ? panel.gameObject : gameObject;
    UILocker.LockRecursive(bindGameObject, "QuickButton-"+gameObject.name, true);
    float timer = 0;
    // Uses <=, so the lock holds for one more frame once timer reaches lockTime. For example, at
    // 0.1 s per frame and a lockTime of 0.2, timer goes 0.1, 0.2, 0.3, and the loop ends after
    // roughly three frames.
    while(timer <= lockTime)
    {
      timer += TimeManager.deltaTime;
      yield return null;
    }
    
    UILocker.LockRecursive(bindGameObject, "QuickButton-"+gameObject.name, false);
  }
  
  void OnEnable()
  {
    GameObject bindGameObject = panel != null ? panel.gameObject : gameObject;
    UILocker.LockRecursive(bindGameObject, "QuickButton-"+gameObject.name, false);
  }
  void OnDisable()
  {
    GameObject bindGameObject = panel != null ? panel.gameObject : gameObject;
    UILocker.LockRecursive(bindGameObject, "QuickButton-"+gameObject.name, false);
  }
}
