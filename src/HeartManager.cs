/*
 * Keeps a static life count that regains one life per LIFE_RECOVERY_SECONDS, stored through
 * EnergyManager and a SaveSlot timer. Start loads the count and timer or sets them on first
 * launch, then listens for recover and subtract events. Every frame, Update credits any whole
 * intervals that have elapsed, and SyncHeartTime clamps the count to five and broadcasts the
 * countdown text and the life number.
 */
using System;
using UnityEngine;
using Telmeno;

public class HeartManager : MonoBehaviour
{
	public const int LIFE_RECOVERY_SECONDS = 1800;
	private const int m_lifeLimit = 5;
	
	/// <summary>
	/// Start of the current recovery interval; Update moves it forward by whole intervals.
	/// </summary>
	public static DateTime m_heartTimer;
	public static int m_playerLife = 0;
	
	void Start()
	{
		if(SaveSlot.instance != null) //使用存檔機制
		{
			int first_time = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.FIRST_STARTUP));
			
			if (first_time == 0) //首次開啟遊戲
			{
				SaveSlot.instance.SaveData(SaveSlot.savetype.FIRST_STARTUP,1);
				SaveSlot.instance.SaveData(SaveSlot.savetype.CHALLENGEPIECE,5);
				
				// Ten lives are granted here, but SyncHeartTime clamps the count to m_lifeLimit
				// (5) straight away.
				m_playerLife = 10;
				m_heartTimer = DateTime.Now;
				SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, m_heartTimer.ToString());
			}
			else //存檔讀取
			{
				m_playerLife = EnergyManager.GetCurrEnergy();
				m_heartTimer = DateTime.Parse((string)SaveSlot.instance.GetData(SaveSlot.savetype.HEART_TIMER));
			}
		}
		else //無使用存檔機制
		{
			m_playerLife = 5;
			m_heartTimer = DateTime.Now;
		}
		
		SyncHeartTime();
		
		EventManager.AddEventListener(gameObject, "RecoverPlayerLife", EventRecoverLife);
		EventManager.AddEventListener(gameObject, "SubtractPlayerLife", EventSubtractLife);
	}

	void OnDestroy()
	{
		EventManager.RemoveEventListener(gameObject, "RecoverPlayerLife", EventRecoverLife);
		EventManager.RemoveEventListener(gameObject, "SubtractPlayerLife", EventSubtractLife);
	}
	
	bool EventRecoverLife(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_playerLife = 10;
		m_heartTimer = DateTime.Now;
		EnergyManager.SetCurrEnergy(m_playerLife);
		SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, m_heartTimer.ToString());
		
		return true;
	}
	
	bool EventSubtractLife(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		
		if(SaveSlot.instance != null) //使用存檔機制
		{
			// The timer restarts only when leaving a full count. Below full, the interval already
			// running continues. Without a SaveSlot the count is left unchanged.
			if(m_playerLife == 5)
			{
				m_heartTimer = DateTime.Now;
				SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, m_heartTimer.ToString());
			}
					
			m_playerLife--;
			EnergyManager.SetCurrEnergy(m_playerLife);
		}
		
		
		return true;
	}
	
	void SyncHeartTime()
	{
		if (m_playerLife >= m_lifeLimit)
		{
			m_playerLife = m_lifeLimit;
			EventManager.Broadcast("SetHeartTimer", gameObject, paramString:"Full");
		}
		else
		{
			// Remaining time in the current interval, e.g. 100 s elapsed gives 1700 s, shown as
			// "28:20".
			TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks - m_heartTimer.Ticks);
			int TimerTotalSeconds = LIFE_RECOVERY_SECONDS - (int)ts1.TotalSeconds;
			
			int sec = TimerTotalSeconds%60;
			int min = TimerTotalSeconds/60;
			
			EventManager.Broadcast("SetHeartTimer", gameObject, paramString:string.Format("{0:D1}:{1:00}", min, sec));
		}
		
		EventManager.Broadcast("SetLifeNumber", gameObject, paramString:m_playerLife.ToString());
	}
	
	void Update()
	{
		TimeSpan ts1 = new TimeSpan(DateTime.Now.Ticks - m_heartTimer.Ticks);
		int TimerTotalSeconds = (int)ts1.TotalSeconds;
		
		// Credits whole intervals and carries the remainder: 3700 s elapsed adds 2 lives and moves
		// the timer 3600 s forward, leaving 100 s. Because the test is strict, exactly 1800 s
		// waits until the next frame.
		if (TimerTotalSeconds > LIFE_RECOVERY_SECONDS)
		{
			int heartCount = TimerTotalSeconds / LIFE_RECOVERY_SECONDS;
			print("Recovered " + heartCount + " Life(s).");
			// May go above five here; SyncHeartTime clamps it later in this same Update.
			m_playerLife += heartCount;
			m_heartTimer = m_heartTimer.AddSeconds(heartCount * LIFE_RECOVERY_SECONDS);
	
			if(SaveSlot.instance != null) //使用存檔機制
			{
				EnergyManager.SetCurrEnergy(m_playerLife);
				SaveSlot.instance.SaveData(SaveSlot.savetype.HEART_TIMER, m_heartTimer.ToString());
			}
		}
		
		SyncHeartTime();
	}
}
