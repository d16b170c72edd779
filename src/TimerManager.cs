/*
 * Runs Timer objects under integer ids through a lazily created singleton, driven by update with a
 * time step. init must run first to create the collections. Newly registered timers wait in
 * addList and join timerList at the start of the next update. Timers whose own update returns true
 * are collected during the loop and removed after it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TimerManager {
	
	private static TimerManager mInstance = null;
	
	public static TimerManager instance {
		get {
			if ( mInstance == null ) {
				mInstance = new TimerManager();
			}
			
			return mInstance;
		}
	}

	private Hashtable timerList;
	private List<int> removeKeyList;
	private Hashtable addList; // Collection was modified; enumeration operation may not execute. 問題
	
	//using to alloc new index of new timer
	private int flagIndex;

	private TimerManager() {
	
	}

	public void init()
	{
		timerList = new Hashtable();
		removeKeyList = new List<int>();
		addList = new Hashtable();
		
		flagIndex = 0;
	}

	public bool checkEventExist( int index ) {
		if (timerList.ContainsKey(index))
			return true;

		return false;
	}

    /***
     * @brief: 註冊一個能被此物件保持並順序passby duration時間的timer
     * @param duration 此次timer的長度時間
     * @param cb 回呼形式的註冊TimerDelagate
     * @param times 重複次數，請隨instance構成時的需求做調整
     * @param needDelay 是否需要延遲時間。若一次性需要將同時間產生的instance先delay最後再做invoke的用法才需要將其設為true
     * $return
     */
    public int register(float duration, Timer.TimerDelegete cb, 
                        int times = -1, bool needDelay = true, 
                        object paramsObj = null)
	{
		Timer newInstance = new Timer(duration, cb, times, needDelay, paramsObj);
		
		// Ids start at 1 and grow by one per registration. Until the next update the new id is not
		// in timerList, so checkEventExist, getElapsedTime and the setters treat it as unknown.
		flagIndex++;

		addList.Add(flagIndex, newInstance);
		return flagIndex;
	}

	public void unregister(int index) 
	{
		if ( !checkEventExist(index) )
			return;
		
        Timer timerObj = timerList[index] as Timer;
        timerObj.forceRemove();
        
		timerList.Remove(timerObj);
	}


	public float getElapsedTime(int index)
	{		
		// Unknown ids, including ones still waiting in addList, give 0.
		if ( !checkEventExist(index) )
			return 0.0f;

        Timer timerObj = timerList[index] as Timer;
		return timerObj.elapsedTime;
	}

	public void setTimerInfo(int index , float duration , float disposableDuration , int times = -1)
	{
		if ( !checkEventExist(index) )
			return;
		
        Timer timerObj = timerList[index] as Timer;
		
		timerObj.durationTime	= duration;
		timerObj.disposableDurationTime = disposableDuration;
		timerObj.repeatTimes	= times;
	}

	public void resetTimer( int index ) {
		if ( !checkEventExist(index) )
			return;
		
		Timer newInstance = timerList[index] as Timer;
		newInstance.elapsedTime = 0;
	}


	public void update(float deltaTime) 
	{

		// Pending timers are moved in before ticking, so a timer registered since the last update
		// gets its first tick now.
		if ( addList != null ) {
			foreach(DictionaryEntry entry in addList) {
				Timer newInstance = entry.Value as Timer;
				
				if ( newInstance != null )
					timerList.Add ( (int)entry.Key , newInstance );
			}
			
			addList.Clear();
		}

		if( timerList != null && removeKeyList != null ) {
			foreach( DictionaryEntry entry in timerList ) {
                Timer timerObj = entry.Value as Timer;

                // A timer whose update returns true is removed once the loop ends.
                if ( timerObj.update(deltaTime) )
					removeKeyList.Add ( (int)entry.Key ) ;
			}

			for( int i = 0; i < removeKeyList.Count ; i ++ ) {
				int key = removeKeyList[i] ;
				timerList.Remove ( key ) ;
			}
			
			removeKeyList.Clear() ;
		}
	}

}
