using UnityEngine;
using System.Collections.Generic;
using System;

public class GameNormal : PuzzleGameD
{
	public GameObject m_prefabChallengeTutorial;
	public GameObject m_prefabChallengeStar;
	
	const float m_loseExpMultiply = 0.5f;
	
	bool m_bPause;
	float m_thinkTime;
	
	int m_starAmount,m_starFound;
	
	public float m_challengeStarRatio = 0.8f;
	
	public float m_winFireworkDelay = 4.8f;

	bool isRevertSatge = false;

	private bool m_readyUnlockStar;
	private bool m_readyUnlockShare;
	private bool m_firstUnlockChallenge;
	
    void SetPieceText(int i, string str)
    {
        Telmeno.EventManager.Broadcast("SetPieceText" + i, this, true, str);
    }
    void OnGUI()
    {
    }

	void Awake()
	{
		InitAwake();
        Telmeno.EventManager.AddEventListener(gameObject, "CinmaticMode", OnCinmaticMode);
        Telmeno.EventManager.AddEventListener(gameObject, "ExitCinmaticMode", OnExitCinmaticMode);
		Telmeno.EventManager.AddEventListener(gameObject, "UIGame.Lose", OnGameLose);

		string now_play = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "StageName").ToString();
		if (now_play != "0" && !string.IsNullOrEmpty(now_play))
		{
			isRevertSatge = true;
		}

		if (isRevertSatge && GlobalValue.challengeFlag == false)
		{
			int extra_count = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseArrowExtraCount").ToString());

			for(int i=0;i<m_numPieceCount.Length;i++){

				m_numPieceCount[i] += extra_count;

				Debug.Log("Revert m_numPieceCount[i]=" + m_numPieceCount[i]);
			}
		}

		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, Application.loadedLevelName, "StageName");
		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, GlobalValue.challengeFlag.ToString(), "ChallengeFlag");
	}
	void Start()
	{
		m_challengeMode = GlobalValue.challengeFlag;
		
		GameSetup();

		

		if (APUIGame.s_UIGame == null)
		{
			if (m_UIGame != null)
				Instantiate(m_UIGame);
			if(APUIGame.s_UIGame != null)
				APUIGame.s_UIGame.ForceStart("UIGame.Gameplay");
		}
		Telmeno.EventManager.Broadcast("DestroyStageInfoPanel", this.gameObject, true, string.Empty);
		
		if(m_challengeMode)
		{
			m_challengePiece = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGEPIECE, null, 5));
			if (isRevertSatge)
			{
				int extra_count = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ChallengePiece").ToString());
				m_challengePiece += extra_count;
				Debug.Log("Revert m_challengePiece=" + m_challengePiece);
			}
			
			// remove all star in pickup group
			GameObject[] itemObj = GameObject.FindGameObjectsWithTag("Pickup");
			foreach(GameObject obj in itemObj) { Destroy(obj); }
			
			// gen star
			List<iVector2> starList = new List<iVector2>();
			for(int i=0; i<m_mapWidth; i++)
			{
				for(int j=0; j<m_mapLength; j++)
				{
					if(m_challengeStarMap[i, j] == true) { starList.Add(new iVector2(i, j)); }
				}
			}
			
			m_starAmount = (int)(starList.Count * m_challengeStarRatio);
			for(int i=m_starAmount; i>0; i--)
			{
				int id = UnityEngine.Random.Range(0, starList.Count);
				iVector2 pos = starList[id];
				
				Vector3 starPos = new Vector3(pos.x * m_gridSize, 0, pos.y * m_gridSize);
				Instantiate(m_prefabChallengeStar, starPos, m_prefabChallengeStar.transform.rotation);
				
				starList.RemoveAt(id);
			}
		}
		else
		{
			// count all star in pickup group
			GameObject[] itemObj = GameObject.FindGameObjectsWithTag("Pickup");
			m_starAmount = itemObj.Length;
		}

		m_nextLevel = string.Empty;
		if(LevelInfoManager.instance != null)
		{
			m_nextLevel = LevelInfoManager.instance.GetNextLevelName(Application.loadedLevelName);
		}

		if(!m_challengeMode)
			Telmeno.EventManager.Broadcast("UIGame.Gameplay", this);
		else
		{
			Telmeno.EventManager.Broadcast("UIGame.Challengeplay", this);
            if (Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "FirstChallenge", 0)) == 0)
			{
				SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "FirstChallenge");
				ServerSessionMgr.UpdateChapterLock("FirstChallenge", 1);
                Instantiate(m_prefabChallengeTutorial);
			}
			else
			{
                Telmeno.EventManager.Broadcast("LoadChallengeStartPanel", this.gameObject, true, string.Empty);
			}
		}
		
		if(DebugMenu.isRelease == true)
		{
			Telmeno.EventManager.Broadcast("SetLevelName", this, true, string.Empty);
		}
		else
		{
			Telmeno.EventManager.Broadcast("SetLevelName", this, true, Application.loadedLevelName);
		}
		
		Telmeno.EventManager.Broadcast("ChangePlayButton", gameObject, true, string.Empty);
		Telmeno.EventManager.Broadcast("ChangeResetButton", gameObject, true, string.Empty);
		
		SyncPieceUI(false);
		m_thinkTime = 0;
		
		Telmeno.EventManager.AddEventListener(gameObject, "GamePlayGo", UIEventStart);
		Telmeno.EventManager.AddEventListener(gameObject, "GamePlayRestart", UIEventReset);
		Telmeno.EventManager.AddEventListener(gameObject, "GameFastForward", UIEventFastForward);
		Telmeno.EventManager.AddEventListener(gameObject, "GameHome", UIEventBack);
		Telmeno.EventManager.AddEventListener(gameObject, "ArrowDrag", UIEventArrowDrag);
		Telmeno.EventManager.AddEventListener(gameObject, "ItemHint", UIEventHint);
		Telmeno.EventManager.AddEventListener(gameObject, "ItemExtra", UIEventExtra);
		Telmeno.EventManager.AddEventListener(gameObject, "ItemFree", UIEventGetFree);
        Telmeno.EventManager.AddEventListener(gameObject, "RecyclePiece", UIEventRecycle);
		Telmeno.EventManager.AddEventListener(gameObject, "ArrowSelected", UIEventArrowSelected);
		
		Telmeno.EventManager.AddEventListener(gameObject, "TutorialOK", UIEventTutorialOK);
		Telmeno.EventManager.AddEventListener(gameObject, "StartTutorial", EventStartTutorial);
		Telmeno.EventManager.AddEventListener(gameObject, "TutorialHintStart", EventTutorialHintStart);
		Telmeno.EventManager.AddEventListener(gameObject, "SkipVictoryAnim", EventSkipVictoryAnim);
		
		Telmeno.EventManager.AddEventListener(gameObject, "ChallengePlayStart", EventChallengePlayStart);
		
		Telmeno.EventManager.AddEventListener(gameObject, "GameShowResult", ShowResult);
		Telmeno.EventManager.AddEventListener(gameObject, "PlayerGetStar", MessagePlayerGetStar);
		Telmeno.EventManager.AddEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);
		Telmeno.EventManager.AddEventListener(gameObject, "NextStageInfo", EventNextStageInfo);
		Telmeno.EventManager.AddEventListener(gameObject, "Win-Map", WinToMap);
		Telmeno.EventManager.AddEventListener(gameObject, "Win-Retry", WinToRetry);
		Telmeno.EventManager.AddEventListener(gameObject, "Win-Next", WinToNext);
		Telmeno.EventManager.AddEventListener(gameObject, "Win-Challenge", WinToChallenge);
        Telmeno.EventManager.AddEventListener(gameObject, "EnterWinState", EventEnterWinState);

		Telmeno.EventManager.AddEventListener(gameObject, "WinUnlockChallenge", EventWinUnlockChallenge);

        Telmeno.EventManager.AddEventListener(gameObject, "LosePanelStart", EventLosePanelStart);
		Telmeno.EventManager.AddEventListener(gameObject, "Lose-Retry", LoseToRetry);
		Telmeno.EventManager.AddEventListener(gameObject, "Lose-Map", LoseToMap);
		Telmeno.EventManager.AddEventListener(gameObject, "UIGameLocker", SetGamePause);

		if(m_currState == GameState.Idle)
		{
			if(!m_challengeMode)
				SetState(GameState.Place);
			else
				SetState(GameState.PrepareChallenge);
		}

		if (isRevertSatge)
		{
			string isHintUse = SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseHint").ToString();
			if (isHintUse != "0" && bool.Parse(isHintUse))
			{
				PuzzleGameD.s_PuzzleGame.SetHintUsed(true);
				Telmeno.EventManager.Broadcast("ItemHint", gameObject, true, string.Empty);
			}
		}

	}
	
	protected override void OnDestroy()
	{
		base.OnDestroy();
		Telmeno.EventManager.Broadcast("DestroyWinCameraPanel", this.gameObject, true, string.Empty);
		
		Telmeno.EventManager.RemoveEventListener(gameObject, "GamePlayGo", UIEventStart);
		Telmeno.EventManager.RemoveEventListener(gameObject, "GamePlayRestart", UIEventReset);
		Telmeno.EventManager.RemoveEventListener(gameObject, "GameFastForward", UIEventFastForward);
		Telmeno.EventManager.RemoveEventListener(gameObject, "GameHome", UIEventBack);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ArrowDrag", UIEventArrowDrag);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ItemHint", UIEventHint);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ItemExtra", UIEventExtra);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ItemFree", UIEventGetFree);
        Telmeno.EventManager.RemoveEventListener(gameObject, "RecyclePiece", UIEventRecycle);
		Telmeno.EventManager.RemoveEventListener(gameObject, "ArrowSelected", UIEventArrowSelected);
		
		Telmeno.EventManager.RemoveEventListener(gameObject, "TutorialOK", UIEventTutorialOK);
		Telmeno.EventManager.RemoveEventListener(gameObject, "StartTutorial", EventStartTutorial);
		Telmeno.EventManager.RemoveEventListener(gameObject, "TutorialHintStart", EventTutorialHintStart);
		Telmeno.EventManager.RemoveEventListener(gameObject, "SkipVictoryAnim", EventSkipVictoryAnim);
		
		Telmeno.EventManager.RemoveEventListener(gameObject, "ChallengePlayStart", EventChallengePlayStart);
		
		Telmeno.EventManager.RemoveEventListener(gameObject, "GameShowResult", ShowResult);
		Telmeno.EventManager.RemoveEventListener(gameObject, "PlayerGetStar", MessagePlayerGetStar);
		Telmeno.EventManager.RemoveEventListener(gameObject, "OnPlayerDead", EventOnPlayerDead);
		Telmeno.EventManager.RemoveEventListener(gameObject, "NextStageInfo", EventNextStageInfo);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Win-Map", WinToMap);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Win-Retry", WinToRetry);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Win-Next", WinToNext);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Win-Challenge", WinToChallenge);
		Telmeno.EventManager.RemoveEventListener(gameObject, "EnterWinState", EventEnterWinState);

		Telmeno.EventManager.RemoveEventListener(gameObject, "WinUnlockChallenge", EventWinUnlockChallenge);

        Telmeno.EventManager.RemoveEventListener(gameObject, "LosePanelStart", EventLosePanelStart);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Lose-Retry", LoseToRetry);
		Telmeno.EventManager.RemoveEventListener(gameObject, "Lose-Map", LoseToMap);
        Telmeno.EventManager.RemoveEventListener(gameObject, "CinmaticMode", OnCinmaticMode);
        Telmeno.EventManager.RemoveEventListener(gameObject, "ExitCinmaticMode", OnExitCinmaticMode);
		Telmeno.EventManager.RemoveEventListener(gameObject, "UIGame.Lose", OnGameLose);
        
		if(m_currState == GameState.Place)
		{
			APAnalytics.LogLevelThinkTime(false, Application.loadedLevelName);
		}
	}
	
	bool UIEventBack(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		LoadLevel("MainMenu");
		return true;
	}
	
	bool UIEventHint(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "True", "UseHint");
		
		if(m_bStart == false)
		{
			for(int i=0; i<m_answerSize; i++)
			{
				Transform ansPiece = m_answerParent.GetChild(i);
				ansPiece.position = m_answerPiece[i];
			}
			APAnalytics.LogLevelUseItem(Application.loadedLevelName, "Hint");
		}
		
		if(m_currState == GameState.Tutorial)
		{
			Telmeno.EventManager.Broadcast("NextConversationForWait", this.gameObject, true, string.Empty, null, new Vector2(0.2f, 0.2f));
			SetState(GameState.Place);
		}
		
		return true;
	}
	
	bool UIEventExtra(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_bStart == false)
		{
			if(m_challengeMode == false)
			{
				for(int i=0; i<m_numPieceCount.Length; i++)
				{
					m_numPieceCount[i]++;
				}
				
				int api_param = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "UseArrowExtraCount").ToString());
				api_param++;
				SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, api_param, "UseArrowExtraCount");
			}
			else
			{
				m_challengePiece += 5;
				int remaninghp = int.Parse(SaveSlot.instance.GetData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, "ChallengePiece").ToString());
				remaninghp += 5;
				SaveSlot.instance.SaveData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2, remaninghp, "ChallengePiece");
			}
			
			APAnalytics.LogLevelUseItem(Application.loadedLevelName, "Extra");
		}
		
		return true;
	}
	
	bool UIEventGetFree(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_bStart == false)
		{
			int i = 5;
			m_numPieceCount[i] += 3;
			
			APAnalytics.LogLevelUseItem(Application.loadedLevelName, "Free");
		}
		return true;
	}
	
	bool ShowResult(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		SetState(GameState.End);
		return true;
	}
	
	bool EventSkipVictoryAnim(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_currState != GameState.Result)
		{
			SetState(GameState.Result);
		}
		
		return true;
	}
	
	bool EventChallengePlayStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_currState == GameState.PrepareChallenge)
		{
			SetState(GameState.Place);
		}
		
		return true;
	}

	void DeadReset(bool isDead = true)
	{
		if(SaveSlot.instance == null)
		{
			LoadLevel(Application.loadedLevel);
			return;
		}
		
		float clear_time = System.Convert.ToSingle(SaveSlot.instance.GetData(SaveSlot.savetype.CLEAR_TIME, Application.loadedLevelName));
		clear_time += m_thinkTime;
		SaveSlot.instance.SaveData(SaveSlot.savetype.CLEAR_TIME, clear_time, Application.loadedLevelName);
		
		Telmeno.EventManager.Broadcast("SubtractPlayerLife", this.gameObject, true, string.Empty);
		
		int energy = EnergyManager.GetCurrEnergy();
		if(energy > 0) 
		{
			if(m_challengeMode) 
			{
				GlobalValue.challengeFlag = true;
				if (isDead)
					SetState(GameState.Lose);
				else
					LoadLevel(Application.loadedLevel);
			}
			else
				LoadLevel(Application.loadedLevel);
		}
		else
		{
			if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0)
			{
				Telmeno.EventManager.Broadcast("LoadNoLifeWithoutBook", this.gameObject, true, string.Empty);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LoadNoLifePanel", this.gameObject, true, string.Empty);
			}
			
			Telmeno.EventManager.Broadcast("GamePause", this.gameObject, true, string.Empty);
			Telmeno.EventManager.Broadcast("LockGameplayPanel", this.gameObject, true, string.Empty);
		}
	}
	
	bool EventOnPlayerDead(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
        APAnalytics.LogLevelFail(Application.loadedLevelName);
		SetState(GameState.Lose);
		return true;
	}
	
	bool UIEventStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_currState == GameState.Place)
		{
			SetState(GameState.Run);
			APAnalytics.LogLevelPlay(Application.loadedLevelName);
		}

		SaveSlot.instance.DelData(SaveSlot.savetype.CURRENT_PLAYING_STAGE2);

		return true;
	}
	
	bool UIEventReset(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_bStart == true)
		{
			APAnalytics.LogLevelReset(Application.loadedLevelName);
			SetState(GameState.Lose);
		}
		return true;
	}
	
	bool MessagePlayerGetStar(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		m_starFound ++;
		return true;
	}
	
	bool WinToRetry(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogLevelWinRetry(Application.loadedLevelName);
		GlobalValue.challengeFlag = m_challengeMode;
		
		
		
		TryLoadLevel(Application.loadedLevelName, false);
		return true;
	}
	
	bool WinToNext(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogLevelWinNext(Application.loadedLevelName);

		if (m_nextLevel == "StageClear")
		{
			GlobalValue.goChapterFlag = true;
			Telmeno.EventManager.Broadcast("GoMainMenu", this);

			Debug.Log("askForReview begin");
			#if UNITY_IPHONE
			Debug.Log("askForReview iPhone");
			#elif UNITY_ANDROID
			Debug.Log("askForReview Android");
			EtceteraAndroid.askForReview(1, 0, 1, ConversationTextManager.GetText("ReviewTitle", true), ConversationTextManager.GetText("ReviewMessage", true), false);
			#endif

			Debug.Log("askForReview end");

			return true;
		}
		else if (m_nextLevel == string.Empty)
		{
			LoadLevel(Application.loadedLevel + 1);
			return true;		
		}

		MakeSureEnergyEnoughForNextLevel(m_nextLevel);
		
		return true;
	}
	
	bool WinToChallenge(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		GlobalValue.challengeFlag = true;
		
		TryLoadLevel(Application.loadedLevelName, false);
		
		return true;
	}

	bool EventEnterWinState(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(m_challengeMode == false)
		{
			Telmeno.EventManager.Broadcast("LoadWinPanel", this.gameObject, true, string.Empty);
		}
		else
		{
			Telmeno.EventManager.Broadcast("LoadChallengeWinPanel", this.gameObject, true, string.Empty);
		}
		
		return true;
	}
	
	bool EventWinUnlockChallenge(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(paramString == "star")
		{
			m_readyUnlockStar = true;
		}
		else if(paramString == "share")
		{
			m_readyUnlockShare = true;
		}
		
		if(m_readyUnlockStar == true && m_readyUnlockShare == true && m_firstUnlockChallenge == true)
		{
			Telmeno.EventManager.Broadcast("EnableUnlockChallengeAnim", this.gameObject, true, string.Empty);
			
			int challengeEnergy = LevelInfoManager.instance.GetChallengeEnergy(Application.loadedLevelName);
			Telmeno.EventManager.Broadcast("SetChallengeEnergy", this.gameObject, true, challengeEnergy.ToString());
		}
		
		return true;
	}
	
	bool EventNextStageInfo(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		Telmeno.EventManager.Broadcast("DestroyWhiteMask", this.gameObject, true, string.Empty);
		Telmeno.EventManager.Broadcast("DestroyWinPanel", this.gameObject, true, string.Empty);
		
		if(LevelInfoManager.instance != null)
		{
			if(m_nextLevel != "StageClear")
			{
				Telmeno.EventManager.Broadcast("Ads-ShowInterstitial");
				Telmeno.EventManager.Broadcast("ActiveStageInfo", null, true, m_nextLevel);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LeaveStory", this.gameObject, true, string.Empty);
			}
		}
		
		return true;
	}
	
	bool WinToMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		APAnalytics.LogLevelWinMap(Application.loadedLevelName);

		GlobalValue.goMapFlag = true;
		Telmeno.EventManager.Broadcast("GoMainMenu", this);
		return true;
	}
	
	void TryLoadLevel(string levelName, bool isLoseRetry = false)
	{
		if(LevelInfoManager.instance == null)
		{
			LoadLevel(levelName);
			return;
		}
		
		int playEnergy;
		
		if(GlobalValue.challengeFlag == true)
		{
			playEnergy = LevelInfoManager.instance.GetChallengeEnergy(levelName);
		}
		else if(isLoseRetry == true)
		{
			playEnergy = LevelInfoManager.instance.GetRetryEnergy(levelName);
		}
		else
		{
			if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, levelName, 0)) >= 3)
			{
				playEnergy = LevelInfoManager.instance.GetPlayEnergyMin(levelName);
			}
			else
			{
				playEnergy = LevelInfoManager.instance.GetPlayEnergy(levelName);
			}
		}
		
		if(playEnergy < 0) { playEnergy = 0; }
		
		if(EnergyManager.TrySubCurrEnergy(playEnergy) == true)
		{
			EnergyManager.SubCurrEnergy(playEnergy);
			Telmeno.EventManager.Broadcast("UIGame.StageLoading", this);
			LoadLevel(levelName);
		}
		else
		{
			if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0)
			{
				Telmeno.EventManager.Broadcast("LoadNoLifeWithoutBook", null, true, string.Empty);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LoadNoLifePanel", null, true, string.Empty);
			}
		}
	}
	
	void MakeSureEnergyEnoughForNextLevel(string levelName)
	{
		if(LevelInfoManager.instance == null)
		{
			return;
		}
		
		int playEnergy;
		
		if(GlobalValue.challengeFlag == true)
		{
			playEnergy = LevelInfoManager.instance.GetChallengeEnergy(levelName);
		}
		else
		{
			if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, levelName, 0)) >= 3)
			{
				playEnergy = LevelInfoManager.instance.GetPlayEnergyMin(levelName);
			}
			else
			{
				playEnergy = LevelInfoManager.instance.GetPlayEnergy(levelName);
			}
		}
		
		if(EnergyManager.TrySubCurrEnergy(playEnergy) == true)
		{
			Telmeno.EventManager.Broadcast("ActiveStageInfo", null, true, m_nextLevel);
		}
		else
		{
			if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "EnergyTutorial", 0)) == 0)
			{
				Telmeno.EventManager.Broadcast("LoadNoLifeWithoutBook", null, true, string.Empty);
			}
			else
			{
				Telmeno.EventManager.Broadcast("LoadNoLifePanel", null, true, string.Empty);
			}
		}
	}

    bool EventLosePanelStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		string level_name = Application.loadedLevelName;
		Telmeno.EventManager.Broadcast("SetStageName", origSource, true, level_name, paramEX);
		
		int score = 0;
		if(m_challengeMode == true)
		{
			score += m_starFound * 2000;
		}
		else
		{
			score += m_starFound * 3000;
		}
		
		Telmeno.EventManager.Broadcast("SetResultScore", origSource, true, score.ToString(), paramEX);
		
		int highScore = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.HIGH_SCORE, Application.loadedLevelName, 0));
		
		Telmeno.EventManager.Broadcast("SetResultHighScore", this, false, highScore.ToString());
		
		// EXP for every stage.
		int gameExp = (int)(LevelManager.instance.GetEXP(score) * m_loseExpMultiply);
		
		// EXP to player total EXP.
		SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, gameExp);
		
		int exp = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.EXP, Application.loadedLevelName, 0));
		SaveSlot.instance.SaveData(SaveSlot.savetype.EXP, exp + gameExp, Application.loadedLevelName);
		
		Telmeno.EventManager.Broadcast("SetResultScoreToServer", this, true, null, new object[]{0, 0, (exp + gameExp), 0});
		
		Telmeno.EventManager.Broadcast("SetResultExp", this, true, gameExp.ToString());
		
		if(LevelInfoManager.instance != null)
		{
			int retryEnergy;
			
			if(m_challengeMode == true)
			{
				retryEnergy = LevelInfoManager.instance.GetChallengeEnergy(Application.loadedLevelName);
			}
			else
			{
				retryEnergy = LevelInfoManager.instance.GetRetryEnergy(Application.loadedLevelName);
			}
			
			Telmeno.EventManager.Broadcast("SetPlayEnergy", this.gameObject, true, retryEnergy.ToString());
		}
		return true;
	}
	
	bool LoseToRetry(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		GlobalValue.challengeFlag = m_challengeMode;
		TryLoadLevel(Application.loadedLevelName, true);
		return true;
	}
	
	bool SetGamePause(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(paramBool == true)
		{
			m_bPause = true;
		}
		else
		{
			m_bPause = false;
		}
		return true;
	}
	
	bool LoseToMap(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		GlobalValue.goMapFlag = true;
		Telmeno.EventManager.Broadcast("GoMainMenu", null, true, string.Empty);
		return true;
	}
	
	bool UIEventTutorialOK(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		SetState(GameState.Place);
		return true;
	}

    bool OnCinmaticMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
		if (m_currState != GameState.Cinmaitc)
			SetState(GameState.Cinmaitc);
        if(m_challengeMode)
        {
            Telmeno.EventManager.Broadcast("DestroyChallengeStartPanel", this.gameObject, true, string.Empty);
            Telmeno.EventManager.Broadcast("GiveArrow", this.gameObject, true, string.Empty);
        }
        return true;
    }
    bool EventStartTutorial(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_tutorialID = paramString;
        SetState(GameState.Tutorial);
        return true;
    }
    
	bool EventTutorialHintStart(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "HintTutorial", 0)) == 0)
		{
			SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "HintTutorial");
			Telmeno.EventManager.Broadcast("AddHints", this.gameObject, true, "2");
		}
		
        Telmeno.EventManager.Broadcast("NextConversationForWait", this.gameObject, true, string.Empty, null, new Vector2(0.2f, 0.2f));
        Telmeno.EventManager.Broadcast("SpawnTutorialHint", this.gameObject, true, string.Empty);
        SetState(GameState.Place);
        return true;
    }
    bool OnExitCinmaticMode(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if(m_challengeMode == false)
            SetState(GameState.Place);
        else{
            Telmeno.EventManager.Broadcast("LoadChallengeStartPanel", this.gameObject, true, string.Empty);
            SetState(GameState.PrepareChallenge);
        }
        PuzzleCamera.SetEnable(true);
        return true;
    }
    bool OnGameLose(string eventID, UnityEngine.Object origSource, bool paramBool, string paramString, object[] paramEX)
	{
		float clear_time = System.Convert.ToSingle(SaveSlot.instance.GetData(SaveSlot.savetype.CLEAR_TIME, Application.loadedLevelName));
		clear_time += m_thinkTime;
		SaveSlot.instance.SaveData(SaveSlot.savetype.CLEAR_TIME, clear_time, Application.loadedLevelName);
		return true;
	}
    void SetState(GameState nextState)
    {
        // Call Leave State
        switch (m_currState)
        {
            case GameState.Idle:
                break;
            case GameState.Run:
                {
                    LeaveRunning();
                    break;
                }
            case GameState.Cinmaitc:
                {
                    LeaveCinematic();
                    break;
                }
            case GameState .Tutorial:{
                break;
            }
            case GameState.Place:
                APAnalytics.LogLevelThinkTime(false, Application.loadedLevelName);
                break;
            case GameState .End:{
                Telmeno.EventManager.Broadcast("DestroyWinCameraPanel", this.gameObject, true, string.Empty);
                break;
            }
        }

        // Call Setup New State
        switch (nextState)
        {
            case GameState.Idle:
                {
                    
                    break;
                }
            case GameState .Tutorial:{
                Telmeno.EventManager.Broadcast("TutorialLocker", this.gameObject, true, string.Empty);
                Telmeno.EventManager.Broadcast("ShowStartArrow", this.gameObject, true, string.Empty);
                Telmeno.EventManager.Broadcast("RecyclePiece", this.gameObject, true, string.Empty);
                break;
            }
            case GameState.Cinmaitc:
                {
                    EnterCinematic();
                    Telmeno.EventManager.Broadcast("LockGameplayPanel", this.gameObject, true, string.Empty);
                    Telmeno.EventManager.Broadcast("LockItemPanel", this.gameObject, true, string.Empty);
                    Telmeno.EventManager.Broadcast("UISystemLocker", this.gameObject, true, string.Empty);
                    Telmeno.EventManager.Broadcast("TutorialLocker", this.gameObject, true, string.Empty);
                    Telmeno.EventManager.Broadcast("ShowStartArrow", this.gameObject, false, string.Empty);
                    Telmeno.EventManager.Broadcast("RecyclePiece", this.gameObject, true, string.Empty);
                    LockArrow(true);
                    break;
                }
            case GameState.PrepareChallenge:
                {
				SyncPieceUI(true);
				int highScore = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.TOTAL_HIGH_SCORE));
				int lv = EXPInfoManager.instance.GetEXPLevel(highScore);
				Telmeno.EventManager.Broadcast("SetLV", this.gameObject, true, lv.ToString());
				
                Telmeno.EventManager.Broadcast("HideGamePlay", this.gameObject, true, string.Empty);
                Telmeno.EventManager.Broadcast("ShowGameplayArrow", this.gameObject, true, string.Empty);
                break;
            }
            case GameState.Place:
                {
                    EnterPlacing();
                    m_thinkTime = 0;
                Telmeno.EventManager.Broadcast("GamePause", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("LockGameplayPanel", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("LockItemPanel", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("UISystemLocker", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("TutorialLocker", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("MainMenuLocker", this.gameObject, false, string.Empty);
                Telmeno.EventManager.Broadcast("ShowStartArrow", this.gameObject, true, string.Empty);
                SyncPieceUI(true);
                APAnalytics.LogLevelThinkTime(true, Application.loadedLevelName);
                if (prevStageName != Application.loadedLevelName)
                {
                    prevStageName = Application.loadedLevelName;
                    APAnalytics.LogLevelStartEnd(true, Application.loadedLevelName);
                }
						
                break;
            }
            case GameState.Run:
                {
                    EnterRunning();
                    Telmeno.EventManager.Broadcast("ChangePlayButton", this.gameObject, false, string.Empty);
                    Telmeno.EventManager.Broadcast("ChangeResetButton", this.gameObject, false, string.Empty);
                    Telmeno.EventManager.Broadcast("LockItemPanel", this.gameObject, true, string.Empty);
                    LockArrow(true);
                    break;
                }
            case GameState.End:
                {
                    Telmeno.EventManager.Broadcast("LoadWinCameraPanel", this.gameObject, true, string.Empty);
                    Telmeno.EventManager.Broadcast("ShowWinFirework", this.gameObject, true, string.Empty, null, new Vector2(m_winFireworkDelay, m_winFireworkDelay));
                    m_bStageClear = true;
                    m_pieceRecorder.currLevel = -1;
                    break;
                }
            case GameState.Lose:
                {
					// Show lose panel
					m_speedUp = false;
					Telmeno.EventManager.Broadcast("GamePause",this.gameObject, true, string.Empty);
					Telmeno.EventManager.Broadcast("UIGame.Lose", this.gameObject, true, string.Empty);

                    break;
                }
	        case GameState.Result:
		        {
				Telmeno.EventManager.Broadcast("UIGame.Win", this);
		        if(m_nextLevel == "StageClear")
		        {
					string next_chapter_name = LevelInfoManager.instance.GetLevelInfo(Application.loadedLevelName).NextChapter;
					ChapterInfo next_chapter_info = LevelInfoManager.instance.GetChapterInfo(next_chapter_name);
					foreach(LevelInfo levelInfo in next_chapter_info.stageList)
					{
						if(levelInfo.Stage == 1)
						{
							if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, levelInfo.LevelName, 0)) == 0)
							{
								SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, levelInfo.LevelName);
								ServerSessionMgr.UpdateChapterLock(levelInfo.LevelName, 1);
								SaveSlot.instance.SaveData(SaveSlot.savetype.PLAYER_POSITION, levelInfo.LevelName);
							}
							break;
						}
					}
		        }
		        else if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, m_nextLevel, 0)) == 0)
		        {
					SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, m_nextLevel);
					ServerSessionMgr.UpdateChapterLock(m_nextLevel, 1);
					SaveSlot.instance.SaveData(SaveSlot.savetype.PLAYER_POSITION, m_nextLevel);
				}
				
				if(LevelInfoManager.instance != null)
				{
					LevelInfo info = LevelInfoManager.instance.GetLevelInfo(Application.loadedLevelName);
					if(info != null && info.Chapter != info.NextChapter)
					{
						SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, info.NextChapter);
						ServerSessionMgr.UpdateChapterLock(info.NextChapter, 1);
					}
				}
				
				Dictionary<string, object> scoreMemo = new Dictionary<string, object>();
				scoreMemo["scoretype"] = "gamenormal_win";
	            int totalScore = 3000;
				scoreMemo["clearscore"] = totalScore;
				if(m_challengeMode == false)
				{
					int starScore = m_starFound * 3000;
					totalScore += starScore;
					scoreMemo["starscore"] = starScore;
				}
				else
				{
					int starScore = m_starFound * 2000;
					totalScore += starScore;
					scoreMemo["starscore"] = starScore;
				}
				
				float deltaTime = System.Convert.ToSingle(SaveSlot.instance.GetData(SaveSlot.savetype.CLEAR_TIME, Application.loadedLevelName));
				m_thinkTime += deltaTime;
				
				if(m_thinkTime < 100)
				{
					int thinkingScore = (int)((100 - m_thinkTime) * 30);
					totalScore += thinkingScore;
					scoreMemo["thinktimescore"] = thinkingScore;
				}
				
				int enemyScore = m_numEnemyDefeated * 1000;
				totalScore += enemyScore;
				scoreMemo["enemydefeatscore"] = enemyScore;
				
				int numPieceHave = GetNumPieceHave();
				int unusePieceScore = numPieceHave * 400;
				if(unusePieceScore > 4000) {
					unusePieceScore = 4000;
				}
				totalScore += unusePieceScore;
				scoreMemo["usedpiecescore"] = unusePieceScore;
				
				if(totalScore < 0) { totalScore = 0; }
				
				Telmeno.EventManager.Broadcast("SetResultScore", this, true, totalScore.ToString(), new object[]{scoreMemo});
				
				Telmeno.EventManager.Broadcast("SetClearTime", this, true, ((int)m_thinkTime).ToString() + " sec.");
				
				SaveSlot.instance.DelData(SaveSlot.savetype.CLEAR_TIME, Application.loadedLevelName);
				if(m_challengeMode == true)
				{
					SaveSlot.instance.SaveData(SaveSlot.savetype.CHALLENGE_CLEAR, 1, Application.loadedLevelName);
				}
				
				int highScore = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.HIGH_SCORE, Application.loadedLevelName, 0));
				
				if(totalScore > highScore)
				{
					highScore = totalScore;
					SaveSlot.instance.SaveData(SaveSlot.savetype.HIGH_SCORE, highScore, Application.loadedLevelName);
					Telmeno.EventManager.Broadcast("SetResultHighScore", this, true, highScore.ToString());
				}
				else
				{
					Telmeno.EventManager.Broadcast("SetResultHighScore", this, false, highScore.ToString());
				}
				
				Telmeno.EventManager.Broadcast("SetStageName", this.gameObject, true, Application.loadedLevelName);
				
				// EXP for every stage.
				int gameExp = LevelManager.instance.GetEXP(totalScore);
				
				// EXP to player total EXP.
				SaveSlot.instance.SaveData(SaveSlot.savetype.TOTAL_HIGH_SCORE, gameExp);
				
				int exp = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.EXP, Application.loadedLevelName, 0));
				SaveSlot.instance.SaveData(SaveSlot.savetype.EXP, exp + gameExp, Application.loadedLevelName);
				
				Telmeno.EventManager.Broadcast("SetResultExp", this, true, gameExp.ToString());
				
				Telmeno.EventManager.Broadcast("SetResultStar", this.gameObject, true, m_starFound.ToString());
				
				int gameGrade;

				if(m_challengeMode == false)
				{
					gameGrade = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, Application.loadedLevelName, 0));
					if(m_starAmount > 0)
					{
						int currGrade = m_starFound * 3 / m_starAmount;
						if(currGrade > gameGrade)
						{
							gameGrade = currGrade;
							SaveSlot.instance.SaveData(SaveSlot.savetype.STARFOUND, currGrade, Application.loadedLevelName);
							
							if(gameGrade >= 3)
							{
								m_firstUnlockChallenge = true;
								Telmeno.EventManager.Broadcast("LockRetryButton", this.gameObject, true, string.Empty);
							}
						}
						
						for(int i=1; i<=3; i++)
						{
							Telmeno.EventManager.Broadcast("ReachStar" + i, this.gameObject, i <= currGrade, string.Empty);
						}
					}
					
					if(gameGrade >= 3 && m_firstUnlockChallenge == false)
					{
						Telmeno.EventManager.Broadcast("ShowChallengeButton", this.gameObject, true, string.Empty);
						Telmeno.EventManager.Broadcast("ShowRetryButton", this.gameObject, false, string.Empty);
					}
					else
					{
						Telmeno.EventManager.Broadcast("ShowChallengeButton", this.gameObject, false, string.Empty);
						Telmeno.EventManager.Broadcast("ShowRetryButton", this.gameObject, true, string.Empty);
					}
				}
				else
				{
					gameGrade = Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.CHALLENGE_GRADE, Application.loadedLevelName, 0));
					if(m_starAmount > 0)
					{
						int currGrade = 0;

						if (m_starFound < m_starAmount * 0.5f)
						{
							currGrade = 1;
						}
						else if(m_starFound < m_starAmount * 0.9f)
						{
							currGrade = 2;
						}
						else
						{
							currGrade = 3;
						}

						if(currGrade > gameGrade)
						{
							gameGrade = currGrade;
							SaveSlot.instance.SaveData(SaveSlot.savetype.CHALLENGE_GRADE, currGrade, Application.loadedLevelName);
						}
						Telmeno.EventManager.Broadcast("SetTrophyRank" + currGrade, this.gameObject, true, string.Empty);
						
						Telmeno.EventManager.Broadcast("ShowChallengeButton", this.gameObject, false, string.Empty);
						Telmeno.EventManager.Broadcast("ShowRetryButton", this.gameObject, true, string.Empty);
					}
				}
				
				Telmeno.EventManager.Broadcast("SetResultScoreToServer", this, true, null, new object[]{totalScore, m_starFound, (exp + gameExp), gameGrade});
				
				if(gameGrade < 3 || m_challengeMode == true)
				{
					Telmeno.EventManager.Broadcast("DisableChallengeButton", this.gameObject, true, string.Empty);

					if(LevelInfoManager.instance != null)
					{
						if(m_challengeMode == true)
						{
							int retryEnergy = LevelInfoManager.instance.GetChallengeEnergy(Application.loadedLevelName);
							Telmeno.EventManager.Broadcast("SetRetryEnergy", this.gameObject, true, retryEnergy.ToString());
						}
						else if(Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, Application.loadedLevelName, 0)) >= 3)
						{
							int retryEnergyMin = LevelInfoManager.instance.GetPlayEnergyMin(Application.loadedLevelName);
							Telmeno.EventManager.Broadcast("SetRetryEnergy", this.gameObject, true, retryEnergyMin.ToString());
						}
						else
						{
							int retryEnergy = LevelInfoManager.instance.GetPlayEnergy(Application.loadedLevelName);
							Telmeno.EventManager.Broadcast("SetRetryEnergy", this.gameObject, true, retryEnergy.ToString());
						}
					}
				}
				else
				{
					Telmeno.EventManager.Broadcast("DisableRetryButton", this.gameObject, true, string.Empty);
					
					int retryEnergy = LevelInfoManager.instance.GetChallengeEnergy(Application.loadedLevelName);
					Telmeno.EventManager.Broadcast("SetRetryEnergy", this.gameObject, true, retryEnergy.ToString());
					
					if(LevelInfoManager.instance != null)
					{
						int challengeEnergy = LevelInfoManager.instance.GetChallengeEnergy(Application.loadedLevelName);
						Telmeno.EventManager.Broadcast("SetChallengeEnergy", this.gameObject, true, challengeEnergy.ToString());
					}
				}
				
				APAnalytics.LogLevelComplete(Application.loadedLevelName, totalScore, m_starFound, (int)m_thinkTime);
				APAnalytics.LogLevelStartEnd(false, Application.loadedLevelName);
				
				PuzzleGameD.prevStageName = null;
		        break;
		        }

		}

        // Update State Info
        m_currState = nextState;
        m_debugState = m_currState.ToString();
    }
	
	void UpdateState()
	{

        switch (m_currState)
        {
            case GameState .Tutorial:{
                if(m_tutorialID == "Stage01-02A" || m_tutorialID == "Stage01-07")
                {
                    // Update PlayerController
                    UpdateControl();
                    // Sync Piece Num on UI
                    SyncPieceUI();
                }
                break;
            }
            case GameState.Place:
                {
                    if(m_bPause == false)
					{
						m_thinkTime += Time.deltaTime;
					if(m_thinkTime > m_showUseHintTime && m_bUseHintPanelShowed == false && m_challengeMode == false){
						Telmeno.EventManager.Broadcast("HighlightUseHint", this.gameObject, true, string.Empty);
						m_bUseHintPanelShowed = true;
					}
					
                    // Update PlayerController
                    UpdateControl();
                    // Sync Piece Num on UI
						SyncPieceUI();
					}
                    break;
                }
        }
	}

	protected override void OnEventGameStateEndFinished()
	{
		if(m_currState != GameState.Result)
		{
			SetState(GameState.Result);
		}
	}
	
	void Update()
	{
		UpdateFastForward();
		UpdateState();
	}
}
