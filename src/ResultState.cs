/*
 * Runs the result screen shown after a stage as a per-frame state machine. Event handlers
 * registered in Awake store the incoming score, exp, coins, trophy rank and high-score data, and
 * record confirmations from the UI. Update asks UpdateState whether the current phase is done and,
 * on a change, runs LeaveState for the old state and EnterState for the new one. The main path
 * counts up the score, then the exp, then plays the level animation. From there it goes to an
 * optional level-up message and then to coin and trophy awards for challenges, an extra chapter
 * reward for extra stages, or straight to Share or Finish. The single timer currtime is shared by
 * every timed phase and is reset to 0 at the transitions that need it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Telmeno;


//this is manager of result state
public class ResultState : MonoBehaviour
{
    /// <summary>
    /// The numeric order matters: OnNextState and OnResultBackButton use currState+1 to move from
    /// Share to Finish, so Finish must stay directly after Share.
    /// </summary>
    enum ResState : int
    {
        Idle = 0,
        Init,                 //UI entrance & waitting 
        Score_Scoring,        //update score display
        Exp_Scoring,          //update exp display
        Coin_Scoring,
        Coin_Scoring_Wait,
        Extra_Reward,
        FirstAwardMsg,
        FirstAwardMsg_Wait,
        LV_Anim,              //show level up animation
        LVUpMsg,                //level up msg
        Share,
        Finish,               //leave
    }

    /// <summary>
    /// Seconds the score and coin count-up takes; with 0 or less the count finishes on the first
    /// frame and no scoring sound is started.
    /// </summary>
    public float ScoringScoreTime;
    /// <summary>
    /// Seconds the exp count-up takes; 0 or less shows the full exp on the first frame.
    /// </summary>
    public float ScoringExpTime;
    
    /// <summary>
    /// Seconds for the coin label to move from the base coins to the bonus total in the
    /// Coin_Scoring state.
    /// </summary>
    public float ScoringBonusCoinTime = 0.3f;
    /// <summary>
    /// World position where the floating exp animation starts; Start falls back to this object's
    /// transform when unset.
    /// </summary>
    public Transform m_posFloatingExp;
    /// <summary>
    /// World position where floating coin animations start; Start falls back to this object's
    /// transform when unset.
    /// </summary>
    public Transform m_posFloatingCoin;

    //UI variables
    public EventArray m_InitOnEnter = null;
    /// <summary>
    /// Broadcast when the Score_Scoring state is entered.
    /// </summary>
    public EventArray m_ScoreScoringOnEnter = null;
    /// <summary>
    /// Broadcast when the LV_Anim state is entered.
    /// </summary>
    public EventArray m_LV_AnimOnEnter = null;
    /// <summary>
    /// Broadcast when the level-up message state is entered.
    /// </summary>
    public EventArray m_LVUpOnEnter = null;

    /// <summary>
    /// Broadcast on entering Share; m_ShareOnLeave below is broadcast by LeaveState when Share is
    /// left.
    /// </summary>
    public EventArray m_ShareOnEnter = null;
    public EventArray m_ShareOnLeave = null;
    /// <summary>
    /// Broadcast when the final state is entered.
    /// </summary>
    public EventArray m_FinishOnEnter = null;

    /// <summary>
    /// Looping scoring sound started on entering Score_Scoring; LeaveState stops it when that state
    /// ends.
    /// </summary>
    SoundGroupVariation currSound;
    /// <summary>
    /// Timer in seconds shared by the scoring and wait phases; whoever moves into a timed phase
    /// must reset it first.
    /// </summary>
    float currtime;

    /// <summary>
    /// Update compares this with nextState; because they start as Idle and Init, the first Update
    /// enters Init.
    /// </summary>
    ResState currState = ResState.Idle;
    ResState nextState = ResState.Init;

    /// <summary>
    /// -1 means no score has arrived yet; the Init state waits until both score and exp are 0 or
    /// more.
    /// </summary>
    int score = -1;
    /// <summary>
    /// Base coins earned, set by SetResultCoin with paramBool false; the coin count-up lerps toward
    /// it.
    /// </summary>
    int m_getCoins = -1;
    /// <summary>
    /// Coin total after the trophy bonus, set by SetResultCoin with paramBool true; Coin_Scoring
    /// lerps from m_getCoins to this value.
    /// </summary>
    int m_bonusCoins = -1;
    /// <summary>
    /// Previous trophy rank, used to compute the first-trophy award and the trophy amount shown.
    /// </summary>
    int m_trophyPrevRank = 0;
    int m_trophyRank = 0;
    int m_trophyAward = 0;
    /// <summary>
    /// Set only by SetShowFirstTrophyAward; it routes the coin wait state into the first-award
    /// message.
    /// </summary>
    bool m_isFirstTrophy = false;
    bool m_firstTrophyConfirmed = false;
    /// <summary>
    /// Set by the FloatingCoinToNextState event so a coin wait state can end before the 2-second
    /// timeout in m_endFloatingTimeout.
    /// </summary>
    bool m_endFloatingCoin = false;
    float m_endFloatingTimeout = 2f;

    /// <summary>
    /// Last score value sent to the label, so the label is only rebroadcast when the counted value
    /// changes.
    /// </summary>
    int currscore = 0;
    int highscore = 0;
    /// <summary>
    /// Best score before this play; the score count-up shows a new high score once the counted
    /// value passes it.
    /// </summary>
    int prevHighScore = 0;
    /// <summary>
    /// Remembers that the count-up passed prevHighScore, so the new-high-score tween plays once
    /// when counting ends.
    /// </summary>
    bool m_highScoreUpdated = false;
    /// <summary>
    /// Taken from the paramBool of SetResultHighScore; it is one of the conditions for entering
    /// Share.
    /// </summary>
    bool bShowShare = false;

    /// <summary>
    /// -1 until SetResultExp arrives; the same sentinel as score for the Init gate.
    /// </summary>
    int exp = -1;
    int currexp = 0;
    /// <summary>
    /// Once set, both ScoreScoring and ExpScoring jump to their final values; only Init clears it,
    /// so a skip during the score count also skips the exp count.
    /// </summary>
    bool bSkip = false;
    /// <summary>
    /// Set by OpenLevelUpMsg; LV_Anim then goes to LVUpMsg instead of choosing the next branch
    /// itself.
    /// </summary>
    bool bShowLvUpMsg = false;

    /// <summary>
    /// Score breakdown passed with SetResultScore; UpdateScoreInfo reads it to show the bonus
    /// lines.
    /// </summary>
    Dictionary<string, object> scoreinfo = null;
    bool m_levelUpConfirmed = false;
    bool m_extraRewardConfirmed = false;

    /// <summary>
    /// Resets the machine so the next Update enters Init again; trophy ranks, prevHighScore,
    /// bShowShare and the confirm flags are not touched and keep their values.
    /// </summary>
    void Init()
    {
        currState = ResState.Idle;
        nextState = ResState.Init;

        score = -1;
        m_getCoins = -1;
        m_bonusCoins = -1;
        m_trophyAward = 0;
        m_isFirstTrophy = false;
        m_firstTrophyConfirmed = false;
        currscore = 0;
        highscore = 0;
        m_highScoreUpdated = false;

        exp = -1;
        currexp = 0;
        bSkip = false;
        bShowLvUpMsg = false;
    }

    /// <summary>
    /// When true, the share condition holds without checking login or network; it is cleared as
    /// soon as Share is chosen.
    /// </summary>
    bool bTest = false;
    /// <summary>
    /// Runs from the component's Inspector context menu: it resets, fills in sample score, coin and
    /// exp values so the Init gate opens, enables the component and turns on bTest.
    /// </summary>
    [ContextMenu("Test")]
    void Test()
    {
        Init();

        score = 99999;
        m_getCoins = 99;

        exp = 99999;

        enabled = true;
        bTest = true;
    }

    /// <summary>
    /// Resets the fields before any event can arrive, then registers every handler on this game
    /// object; OnDestroy removes the same set, so a listener added here must also be removed there.
    /// </summary>
    void Awake()
    {
        Init();

        //Handle Event
        EventManager.AddEventListener(gameObject, "SetResultExp", OnSetResultExp);
        EventManager.AddEventListener(gameObject, "SetResultHighScore", OnSetResultHighScore);
        EventManager.AddEventListener(gameObject, "SetResultScore", OnSetResultScore);
        EventManager.AddEventListener(gameObject, "SetResultCoin", OnSetResultCoin);
        EventManager.AddEventListener(gameObject, "OpenLevelUpMsg", OnOpenLevelUpMsg);

        EventManager.AddEventListener(gameObject, "ShareToFB", OnShareToFB);

        //Skip (finish the scoring immediately
        EventManager.AddEventListener(gameObject, "ResultSkip", OnResultSkip);
        //Jump to Next State
        EventManager.AddEventListener(gameObject, "ResultStateNextState", OnNextState);

        //award
        EventManager.AddEventListener(gameObject, "SetResultRank", OnSetResultRank);
        EventManager.AddEventListener(gameObject, "SetShowFirstTrophyAward", OnSetShowFirstTrophyAward);
        EventManager.AddEventListener(gameObject, "FirstAwardConfirm", OnFirstAwardConfirm);
        EventManager.AddEventListener(gameObject, "FloatingCoinToNextState", OnFloatingCoinToNextState);
        EventManager.AddEventListener(gameObject, "LevelUpConfirm", OnLevelUpConfirm);

        EventManager.AddEventListener(gameObject, "ResultBackButton", OnResultBackButton);
        EventManager.AddEventListener(gameObject, "ExtraRewardConfirm", OnExtraRewardConfirm);

        EventManager.AddEventListener(gameObject, "SetPrevHighScore", OnSetPrevHighScore);
    }
    
    /// <summary>
    /// Uses this object's position for unset floating anchors, then clears the score, high-score
    /// and exp labels before counting starts.
    /// </summary>
    void Start()
    {
        if (m_posFloatingExp == null)
        {
            m_posFloatingExp = transform;
    	}
        if (m_posFloatingCoin == null)
        {
            m_posFloatingCoin = transform;
        }

        //set ui
        EventManager.Broadcast("SetResultCurr", gameObject, false, "0", null);
        EventManager.Broadcast("SetResultHigh", gameObject, false, "0", null);
        EventManager.Broadcast("SetUIExp", gameObject, false, string.Empty, null);
    }

    /// <summary>
    /// Removes exactly the listeners Awake added, so events are not delivered to a destroyed
    /// object.
    /// </summary>
    void OnDestroy()
    {
        //Handle Event
        EventManager.RemoveEventListener(gameObject, "SetResultExp", OnSetResultExp);
        EventManager.RemoveEventListener(gameObject, "SetResultHighScore", OnSetResultHighScore);
        EventManager.RemoveEventListener(gameObject, "SetResultScore", OnSetResultScore);
        EventManager.RemoveEventListener(gameObject, "SetResultCoin", OnSetResultCoin);
        EventManager.RemoveEventListener(gameObject, "OpenLevelUpMsg", OnOpenLevelUpMsg);

        EventManager.RemoveEventListener(gameObject, "ShareToFB", OnShareToFB);

        //Skip (finish the scoring immediately
        EventManager.RemoveEventListener(gameObject, "ResultSkip", OnResultSkip);
        //Jump to Next State
        EventManager.RemoveEventListener(gameObject, "ResultStateNextState", OnNextState);


        EventManager.RemoveEventListener(gameObject, "SetResultRank", OnSetResultRank);
        EventManager.RemoveEventListener(gameObject, "SetShowFirstTrophyAward", OnSetShowFirstTrophyAward);
        EventManager.RemoveEventListener(gameObject, "FirstAwardConfirm", OnFirstAwardConfirm);
        EventManager.RemoveEventListener(gameObject, "FloatingCoinToNextState", OnFloatingCoinToNextState);
        EventManager.RemoveEventListener(gameObject, "LevelUpConfirm", OnLevelUpConfirm);

        EventManager.RemoveEventListener(gameObject, "ResultBackButton", OnResultBackButton);

        EventManager.RemoveEventListener(gameObject, "ExtraRewardConfirm", OnExtraRewardConfirm);

        EventManager.RemoveEventListener(gameObject, "SetPrevHighScore", OnSetPrevHighScore);
    }

    /// <summary>
    /// Only acts in Share, where it moves to the next enum value, Finish; in every other state the
    /// event is ignored.
    /// </summary>
    bool OnNextState(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (currState == ResState.Share)
            nextState = currState+1;

        return true;
    }
    /// <summary>
    /// Only ScoreScoring and ExpScoring read this flag, so a skip has no effect in the later
    /// waiting states.
    /// </summary>
    bool OnResultSkip(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        bSkip = true;
        return true;
    }

    /// <summary>
    /// Fills the share text with the extra stage name or the loaded scene name, and with the high
    /// score, before asking the Facebook manager to share; nothing is shared when that manager does
    /// not exist.
    /// </summary>
    bool OnShareToFB(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (GlobalValue.extraStageFlag)
            ConversationTextManager.SetOverrideText("HIGH_SCORE_LEVELNAME", GlobalValue.currExtraStage);
        else
            ConversationTextManager.SetOverrideText("HIGH_SCORE_LEVELNAME", Application.loadedLevelName);
        ConversationTextManager.SetOverrideText("HIGH_SCORE_LEVELSCORE", highscore.ToString());

        if (FBMgr.instance != null)
            FBMgr.instance.ShareHighScore();

        return true;
    }

    /// <summary>
    /// The breakdown dictionary is optional and is taken from the first extra parameter; int.Parse
    /// throws on text that is not an integer.
    /// </summary>
    bool OnSetResultScore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (paramEX != null)
            scoreinfo = paramEX[0] as Dictionary<string, object>;

        score = int.Parse(paramString);
        return true;
    }
    /// <summary>
    /// paramBool picks the field: false gives the base coins, true gives the bonus total used as
    /// the end value of the coin count-up.
    /// </summary>
    bool OnSetResultCoin(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (!paramBool)
        {
            m_getCoins = System.Convert.ToInt32(paramString);
        }
        else if (paramBool)
        {
            m_bonusCoins = System.Convert.ToInt32(paramString);
        }

        return true;
    }

    /// <summary>
    /// A rank above 0 makes Coin_Scoring show the trophy multiplier; rank 1 maps to copper, 2 to
    /// silver, and 3 or more to gold.
    /// </summary>
    bool OnSetResultRank(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_trophyRank = System.Convert.ToInt32(paramString);

        return true;
    }

    /// <summary>
    /// Needs two non-null extra parameters holding boxed ints, the new rank and the previous rank;
    /// the award is then looked up for the loaded scene and the first-trophy path is switched on.
    /// </summary>
    bool OnSetShowFirstTrophyAward(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (paramEX != null && paramEX.Length >= 2 &&
            paramEX[0] != null && paramEX[1] != null)
        {
            m_trophyRank = (int)paramEX[0];
            m_trophyPrevRank = (int)paramEX[1];

            m_isFirstTrophy = true;
            m_trophyAward = LevelInfoManager.instance.GetTrophyAward(Application.loadedLevelName, m_trophyRank, m_trophyPrevRank);
        }

        return true;
    }

    /// <summary>
    /// Lets the FirstAwardMsg state start the coin animation and move on.
    /// </summary>
    bool OnFirstAwardConfirm(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_firstTrophyConfirmed = true;
        return true;
    }

    /// <summary>
    /// Lets LVUpMsg move on; it is cleared again each time LVUpMsg is entered.
    /// </summary>
    bool OnLevelUpConfirm(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_levelUpConfirmed = true;
        return true;
    }

    /// <summary>
    /// Marks the extra reward panel as closed and refreshes the money shown, so the Extra_Reward
    /// state can move on.
    /// </summary>
    bool OnExtraRewardConfirm(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_extraRewardConfirmed = true;

        MoneyMgr.UpdateMoney();

        return true;
    }

    bool OnFloatingCoinToNextState(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        m_endFloatingCoin = true;
        return true;
    }

    /// <summary>
    /// paramBool decides whether sharing is offered; the parsed value is shown in Init and used as
    /// the shared score.
    /// </summary>
    bool OnSetResultHighScore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        bShowShare = paramBool;
        highscore = int.Parse(paramString);
        return true;
    }
    bool OnSetPrevHighScore(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        prevHighScore = int.Parse(paramString);
        return true;
    }

    /// <summary>
    /// exp must be 0 or more for Init to let scoring start.
    /// </summary>
    bool OnSetResultExp(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        exp = int.Parse(paramString);
        return true;
    }

    bool OnOpenLevelUpMsg(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        bShowLvUpMsg = true;
        return true;
    }

    /// <summary>
    /// In Share the back button goes to Finish, in Finish it sends Win-Map, and in any other state
    /// it acts as skip.
    /// </summary>
    bool OnResultBackButton(string eventID, Object origSource, bool paramBool, string paramString, object[] paramEX)
    {
        if (currState == ResState.Share)
            nextState = currState+1;
        else if (currState == ResState.Finish)
            EventManager.Broadcast("Win-Map",gameObject,true);
        else
            bSkip = true;


        return true;
    }

    /// <summary>
    /// UpdateState only chooses nextState; the transition follows, and LeaveState reads currState
    /// while EnterState reads nextState, so currState must be assigned last.
    /// </summary>
    void Update()
    {
        UpdateState();

        //next state
        if (currState != nextState)
        {
            //leave
            LeaveState();

            //entering
            EnterState();

            //next transit
            currState = nextState;
        }

    }

    /// <summary>
    /// Only Share and Score_Scoring have exit work: the share leave events, and stopping the
    /// looping scoring sound.
    /// </summary>
    void LeaveState()
    {
        switch (currState)
        {
            case ResState.Share:
                m_ShareOnLeave.Broadcast(gameObject, this);
                break;
            case ResState.Score_Scoring:
                if(currSound != null)
                    currSound.Stop();

                break;
        }
    }

    //scoring
    bool ScoreScoring()
    {
        // Counts the score and base coins up from 0 together and returns true when the count is
        // done. For example, with ScoringScoreTime 2, currtime 0.5, score 1000 and 40 coins,
        // percent is 0.25, so the labels show 250 and 10.
        float deltaTime = TimeManager.adaptedDeltaTime;
        currtime += deltaTime;

        // The clamp keeps percent at 1 or below, so the counted value never passes the final
        // score.
        if (currtime > ScoringScoreTime)
            currtime = ScoringScoreTime;

        //skip
        if (bSkip)
        {
            // A skip shows the final score and coins at once; the high-score label and tween
            // appear only if the score beats prevHighScore.
            currtime = ScoringScoreTime;
            EventManager.Broadcast("SetResultCurr", gameObject, false, score.ToString(), null);
            EventManager.Broadcast("SetLabelCoin", gameObject, true, m_getCoins.ToString(), null);
            
            if (score > prevHighScore)
            {
                EventManager.Broadcast("SetLabelHighScore", gameObject, true, score.ToString(), null);
                EventManager.Broadcast("TweenNewHighScore", gameObject, true);
            }

            return true;
        }

        // The guard avoids dividing by zero; a time of 0 or less means the count is already
        // complete.
        var percent = (ScoringScoreTime <= 0)
                          ? 1f
                          : currtime / ScoringScoreTime;

        var scorevalue = (int)Mathf.Lerp(0f, (float)score, percent);
        if (scorevalue != currscore)
        {
            currscore = scorevalue;
            EventManager.Broadcast("SetResultCurr", gameObject, false, currscore.ToString(), null);
        }
        // Once the counted value passes the old best, the high-score label follows the count each
        // frame.
        if (scorevalue > prevHighScore)
        {
            EventManager.Broadcast("SetLabelHighScore", gameObject, true, scorevalue.ToString(), null);
            m_highScoreUpdated = true;
        }

        // The coin label is rebroadcast every frame, even when the value has not changed.
        var coinvalue = (int)Mathf.Lerp(0f, (float)m_getCoins, percent);
        EventManager.Broadcast("SetLabelCoin", gameObject, true, coinvalue.ToString(), null);

        // The new-high-score tween plays once, here on the last frame of the count, and not while
        // counting.
        if (currtime >= ScoringScoreTime)
        {
            if (m_highScoreUpdated)
                EventManager.Broadcast("TweenNewHighScore", gameObject, true);

            //finish
            return true;
        }

        return false;
    }

    //exp scoring
    bool ExpScoring()
	{
		// Uses RealTime.deltaTime, while the score and coin phases use
		// TimeManager.adaptedDeltaTime.
		float deltaTime = RealTime.deltaTime;
		currtime += deltaTime;
		if (currtime > ScoringExpTime)
			currtime = ScoringExpTime;

        //skip
        if (bSkip)
        {
            currtime = ScoringScoreTime;
            // A skip shows the full exp at once and ends the phase.
            EventManager.Broadcast("SetUIExp", gameObject, false, "+" + exp.ToString(), null);
            return true;
        }

        var percent = (ScoringExpTime <= 0)
                          ? 1f
                          : currtime / ScoringExpTime;
        // With exp 0 the first frame gives expvalue 0, which equals currexp 0, so the phase ends
        // at once.
        var expvalue = (int)Mathf.Lerp(0f, (float)exp, percent);
        if (expvalue != currexp)
        {
            currexp = expvalue;
            EventManager.Broadcast("SetUIExp", gameObject, false, "+" + currexp.ToString(), null);
        }

        // The end test compares the shown value with the target; the target is reached when
        // percent reaches 1, because the clamp above holds currtime at ScoringExpTime.
        if (currexp == exp)
        {
            EventManager.Broadcast("SetUIExp", gameObject, false, "+" + currexp.ToString(), null);
            //finish
            return true;
        }

		
		return false;
    }

    /// <summary>
    /// Moves the coin label from the base coins to the bonus total. For example, with 40 and 60
    /// coins, a time of 0.3 and currtime 0.15, percent is 0.5 and the label shows 50. Mathf.Lerp
    /// clamps percent, so overshooting the time shows 60.
    /// </summary>
    bool CoinBonusScoring()
    {
        currtime += TimeManager.adaptedDeltaTime;
        // A time of 0 or less jumps straight to the bonus total.
        var percent = ScoringBonusCoinTime > 0 ? currtime / ScoringBonusCoinTime : 1f;
        var value = (int)Mathf.Lerp((float)m_getCoins, (float)m_bonusCoins, percent);
        EventManager.Broadcast("SetLabelCoin", gameObject, true, value.ToString(), null);
        
        if (percent >= 1.0f)
            return true;
        
        return false;
    }

    /// <summary>
    /// For a normal win, shows each bonus part that is above 0 as a staggered floating line.
    /// Whatever part of the score is not clear, star, think-time or kill bonus counts as the arrow
    /// bonus.
    /// </summary>
    void UpdateScoreInfo()
    {
        //score info
        if (scoreinfo != null && scoreinfo.ContainsKey("scoretype"))
        {
            string scoretype = (string)scoreinfo["scoretype"];
            if (scoretype == "gamenormal_win")
            {
                //clear bonus
                int clearBonus = 0;
                int starBonus = 0;
                int timeBonus = 0;
                int killBonus = 0;

                if (scoreinfo.ContainsKey("clearscore"))
                    clearBonus = System.Convert.ToInt32(scoreinfo["clearscore"]);

                if (scoreinfo.ContainsKey("starscore"))
                    starBonus = System.Convert.ToInt32(scoreinfo["starscore"]);

                if (scoreinfo.ContainsKey("thinktimescore"))
                    timeBonus = System.Convert.ToInt32(scoreinfo["thinktimescore"]);

                //kill bonus
                if (scoreinfo.ContainsKey("enemydefeatscore"))
                    killBonus = System.Convert.ToInt32(scoreinfo["enemydefeatscore"]);
                
                //arrow
                int arrowBonus = score - clearBonus - starBonus - timeBonus - killBonus;

                // Each shown line moves the next one up by this amount and starts 0.3 seconds
                // later, so three shown lines get delays of 0.3, 0.6 and 0.9.
                float fOffset = 28.0f / 288.0f;  //y offset
                float TweenDelay = 0.3f;
                float TweenTime = 0.3f;
                Vector3 vOffset = Vector3.zero;

                if(clearBonus > 0)
                {
                    EventManager.Broadcast("ShowClearBonus", gameObject, false, "+" + clearBonus.ToString(),
                            new object[] { transform, vOffset }, new Vector2(TweenDelay, TweenDelay), false);
                    TweenDelay += TweenTime;

                    vOffset.y += fOffset;
                }

                if (starBonus > 0)
                {
                    EventManager.Broadcast("ShowStarBonus", gameObject, false, "+" + starBonus.ToString(),
                            new object[] { transform, vOffset }, new Vector2(TweenDelay, TweenDelay), false);
                    TweenDelay += TweenTime;

                    vOffset.y += fOffset;
                }

                if (timeBonus > 0)
                {
                    EventManager.Broadcast("ShowTimeBonus", gameObject, false, "+" + timeBonus.ToString(),
                            new object[] { transform, vOffset }, new Vector2(TweenDelay, TweenDelay), false);
                    TweenDelay += TweenTime;

                    vOffset.y += fOffset;
                }

                if (killBonus > 0)
                {
                    EventManager.Broadcast("ShowKillBonus", gameObject, false, "+" + killBonus.ToString(),
                            new object[] { transform, vOffset }, new Vector2(TweenDelay, TweenDelay), false);
                    TweenDelay += TweenTime;

                    vOffset.y += fOffset;
                }

                if (arrowBonus > 0)
                {
                    EventManager.Broadcast("ShowArrowBonus", gameObject, false, "+" + arrowBonus.ToString(),
                            new object[] { transform, vOffset }, new Vector2(TweenDelay, TweenDelay), false);
                    TweenDelay += TweenTime;

                    vOffset.y += fOffset;
                }

            }
        }
    }

    void EnterState()
    {
        // Logs the state being entered; the switch acts on nextState because currState still holds
        // the old state.
        Debug.Log("ResultState: " + nextState.ToString());

        switch (nextState)
        {
            case ResState.Init:
                // Sends the queued analytics events when the result screen opens.
                APAnalytics.SendQueueLogEvent();

                m_InitOnEnter.Broadcast(gameObject, this);

                // The bonus breakdown only appears if SetResultScore arrived before this point,
                // because scoreinfo is read once here.
                UpdateScoreInfo();
                //highscore
                EventManager.Broadcast("SetResultHigh", gameObject, false, highscore.ToString(), null);
                currtime = 0;
                break;
            case ResState.Score_Scoring:        //score scoring
                m_ScoreScoringOnEnter.Broadcast(gameObject, this);
                // The scoring sound plays only when the count-up takes time; looping keeps it
                // going until LeaveState stops it.
                if (ScoringScoreTime > 0f)
                {
                    var result = new PlaySoundResult();
                    result = MasterAudio.PlaySound("UI_Scoring");
                    currSound = result.ActingVariation;
                    if(currSound != null)
                        currSound.audio.loop = true;
                }
                break;
            case ResState.Exp_Scoring:        //exp scoring
                // The floating exp animation and the AddEXP event happen only when some exp was
                // earned.
                if (exp > 0)
                {
                    EventManager.Broadcast("SetLvUpAnim", gameObject, true, exp.ToString(),
                        new object[] { m_posFloatingExp.position }, Vector2.zero);

                    EventManager.Broadcast("AddEXP", this, true, null);
                }

                break;
            case ResState.Coin_Scoring:
                // Without a trophy rank the multiplier is not shown and the state only counts the
                // coins.
                if (m_trophyRank > 0)
                {
                    EventManager.Broadcast("ShowCoinMultiply", gameObject, true);
                    EventManager.Broadcast("SetTrophyRank" + m_trophyRank.ToString(), gameObject, true);

                    float fMultiply = 1.0f;
                    if (m_trophyRank == 1)
                        fMultiply = PuzzleGameF.m_trophyMultiplyCopper;
                    else if (m_trophyRank == 2)
                        fMultiply = PuzzleGameF.m_trophyMultiplySilver;
                    else if (m_trophyRank >= 3)
                        fMultiply = PuzzleGameF.m_trophyMultiplyGold;

                    // The multiplier is shown with one decimal, for example 1.5 becomes "x1.5".
                    EventManager.Broadcast("SetCoinMultiplyLabel", gameObject, true,
                        string.Format("x{0:0.0}", fMultiply));
                }
                break;
            // Clears the coin-animation flag and the timer so the wait starts fresh.
            case ResState.Coin_Scoring_Wait:
                m_endFloatingCoin = false;
                currtime = 0;
                break;
            case ResState.FirstAwardMsg:
                EventManager.Broadcast("LoadFirstTrophyAward", gameObject, true);
                // Shows the award amount computed in OnSetShowFirstTrophyAward.
                EventManager.Broadcast("SetFirstAwardLabel", gameObject, true, string.Format("+{0}", m_trophyAward));

                // The event name carries the number of ranks gained, for example rank 3 after rank
                // 1 sends "SetTrophyAmount2".
                EventManager.Broadcast("SetTrophyAmount" + (m_trophyRank - m_trophyPrevRank).ToString(), gameObject, true);
                EventManager.Broadcast("SetFirstAwardTrophy" + m_trophyRank.ToString(), gameObject, true);
                break;
            // Clears the flag and the timer for the wait after the award coin animation.
            case ResState.FirstAwardMsg_Wait:
                m_endFloatingCoin = false;
                currtime = 0;
                break;
            case ResState.Extra_Reward:
                // The reward is granted at most once per extra chapter, because the UNLOCK entry
                // "Reward" plus the chapter name is saved as 1 below.
                if (System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.UNLOCK, "Reward" + GlobalValue.currExtraChapter, 0)) == 0)
                {
                    var extraStages = SaveSlot.instance.GetData(SaveSlot.savetype.EXTRA_STAGES_IN_CHAPTER_LIST, GlobalValue.currExtraChapter, 0) as ArrayList;
                    if (extraStages.Count > 0)
                    {
                        bool flag = true;
                        // The reward needs 3 or more stars on every extra stage of the chapter;
                        // the loop stops at the first stage with fewer.
                        foreach (Dictionary<string, object> item in extraStages)
                        {
                            string stageName = System.Convert.ToString(item["stage_name"]);
                            int stars = System.Convert.ToInt32( SaveSlot.instance.GetData(SaveSlot.savetype.STARFOUND, stageName, 0) );
                            if(stars < 3)
                            {
                                flag = false;
                                break;
                            }
                        }

                        // When the reward is not granted, the confirm flag is set here so
                        // UpdateState can move on without waiting for the panel.
                        if (flag)
                        {
                            var dtExtraChapter = SaveSlot.instance.GetDataDirctionary(SaveSlot.savetype.EXTRA_CHAPTER_SETTING_LIST);
                            if (dtExtraChapter.ContainsKey(GlobalValue.currExtraChapter))
                            {
                                EventManager.Broadcast("LoadExtraRewardPanel", gameObject, true);
                                m_extraRewardConfirmed = false;

                                var dtCurrChapter = dtExtraChapter[GlobalValue.currExtraChapter] as Dictionary<string, object>;
                                string rewardType = System.Convert.ToString(dtCurrChapter["reward_type"]);
                                string reward = System.Convert.ToString(dtCurrChapter["reward"]);

                                // Each reward type sets its icon and amount and grants the reward.
                                // The Avatar type only sets the icon here, and an unknown type
                                // shows nothing but is still saved as granted.
                                switch (rewardType)
                                {
                                    case "Coin":
                                        EventManager.Broadcast("SetItemRewardIcon", gameObject, true, "0");
                                        EventManager.Broadcast("SetRewardAmount", gameObject, true, "x" + reward);
                                        MoneyMgr.Add(reward, MoneyType.CHAPTER, false);
                                        break;
                                    case "Hint":
                                        EventManager.Broadcast("SetItemRewardIcon", gameObject, true, "2");
                                        EventManager.Broadcast("SetRewardAmount", gameObject, true, "x" + reward);
                                        EventManager.Broadcast("AddHints", gameObject, true, reward);
                                        break;
                                    case "ExtraArrow":
                                        EventManager.Broadcast("SetItemRewardIcon", gameObject, true, "1");
                                        EventManager.Broadcast("SetRewardAmount", gameObject, true, "x" + reward);
                                        EventManager.Broadcast("AddArrows", gameObject, true, reward);
                                        break;
                                    case "Avatar":
                                        EventManager.Broadcast("SetAvatarRewardIcon", gameObject, true, reward);
                                        EventManager.Broadcast("SetRewardAmount", gameObject, true, string.Empty);
                                        break;
                                    case "Pass":
                                        EventManager.Broadcast("SetItemRewardIcon", gameObject, true, "3");
                                        EventManager.Broadcast("SetRewardAmount", gameObject, true, "x" + reward);
                                        EventManager.Broadcast("AddSkipToken", gameObject, true, reward);
                                        break;
                                }
                                // Saving the unlock flag after the grant stops the reward from
                                // being given again on later results.
                                SaveSlot.instance.SaveData(SaveSlot.savetype.UNLOCK, 1, "Reward" + GlobalValue.currExtraChapter);
                            }
                            else
                                m_extraRewardConfirmed = true;
                        }
                        else
                            m_extraRewardConfirmed = true;
                    }
                }
                else
                    m_extraRewardConfirmed = true;
                break;
            case ResState.LV_Anim:
                m_LV_AnimOnEnter.Broadcast(gameObject, this);
                // Resets the timer on entering the level animation state.
                currtime = 0f;
                break;
            case ResState.LVUpMsg:

                // Cleared on entry so that only a confirmation made during this message lets the
                // state move on.
                m_levelUpConfirmed = false;

			    // Reads the saved player level, defaulting to 1, to pick the message key, for
			    // example "LevelUp_5".
			    int cur_level = System.Convert.ToInt32(SaveSlot.instance.GetData(SaveSlot.savetype.LEVEL, string.Empty, 1));
			
			    string msgLevel = "LevelUp_" + cur_level.ToString();

			    ConversationTextManager.SetOverrideText("LevelTrans", "$" + msgLevel + "$");
			    EventManager.Broadcast("ShowLvUpMsg", gameObject, true, "Level_Up_Msg");
			    // The skip button is disabled because skipping has no effect from here on.
			    EventManager.Broadcast("DisableResultSkipButton", gameObject, false);

			    m_LVUpOnEnter.Broadcast(gameObject, this);

			    break;
            case ResState.Share:
                m_ShareOnEnter.Broadcast(gameObject, this);
                break;
            case ResState.Finish:
                // Besides the finish events, this sends the share unlock event and disables skip;
                // UpdateState then disables the component.
                m_FinishOnEnter.Broadcast(gameObject, this);
                EventManager.Broadcast("WinUnlockChallenge", gameObject, true, "share");
                EventManager.Broadcast("DisableResultSkipButton", gameObject, false);
                break;
        }
    }

    
    /// <summary>
    /// Decides each frame whether the current state is done and sets nextState; the transition
    /// itself happens in Update.
    /// </summary>
    void UpdateState()
    {
        switch (currState)
        {
            case ResState.Init:
                // Scoring waits until both SetResultScore and SetResultExp have arrived.
                if (score < 0 || exp < 0)
                    break;

                nextState = ResState.Score_Scoring;
                break;
            case ResState.Score_Scoring:
                if (!ScoreScoring())
                    break;

                nextState = ResState.Exp_Scoring;
                currtime = 0f;
                break;
            case ResState.Exp_Scoring:
                if (!ExpScoring())
                    break;

                nextState = ResState.LV_Anim;
                currtime = 0f;
                break;
            case ResState.Coin_Scoring:
                // After the count, the floating coin animation shows the bonus total, but only
                // when some base coins were earned.
                if (CoinBonusScoring())
                {
                    if (m_getCoins > 0)
                    {
                        EventManager.Broadcast("SetGetCoinAnim", gameObject, true, m_bonusCoins.ToString(),
                            new object[] { m_posFloatingCoin.position }, Vector2.zero);
                    }

                    nextState = ResState.Coin_Scoring_Wait;
                    currtime = 0;
                }
                break;
            case ResState.Coin_Scoring_Wait:
                currtime += TimeManager.adaptedDeltaTime;
                // The wait ends after m_endFloatingTimeout seconds or when the coin animation
                // reports its end.
                if (currtime >= m_endFloatingTimeout || m_endFloatingCoin)
                {
                    if (m_isFirstTrophy)
                        nextState = ResState.FirstAwardMsg;
                    else
                    {
                        // Share needs a Facebook login, a network connection and the share flag
                        // from the high-score event; in test mode bTest short-circuits these
                        // checks.
                        if (bTest || (FBMgr.instance.CheckLogin() && HttpHandler.instance.CheckNetwork() && bShowShare))
                        {
                            nextState = ResState.Share;
                            bTest = false;
                        }
                        else
                            nextState = ResState.Finish;
                    }
                }
                break;
            case ResState.FirstAwardMsg:
                // Waits for the award dialog to be confirmed, then floats the award coins and
                // starts the timed wait.
                if (m_firstTrophyConfirmed)
                {
                    EventManager.Broadcast("SetGetCoinAnim", gameObject, true, m_trophyAward.ToString(),
                            new object[] { m_posFloatingCoin.position }, Vector2.zero);
                    nextState = ResState.FirstAwardMsg_Wait;
                }
                break;
            case ResState.FirstAwardMsg_Wait:
                currtime += TimeManager.adaptedDeltaTime;
                if (currtime >= m_endFloatingTimeout || m_endFloatingCoin)
                {
                    if (bTest || (FBMgr.instance.CheckLogin() && HttpHandler.instance.CheckNetwork() && bShowShare))
                    {
                        nextState = ResState.Share;
                        bTest = false;
                    }
                    else
                        nextState = ResState.Finish;
                }
                break;
            case ResState.LV_Anim:
                // A level-up message takes priority; otherwise challenges go to coins, extra
                // stages go to the extra reward, and other stages go to Share or Finish.
                if (bShowLvUpMsg)
                {
                    nextState = ResState.LVUpMsg;
                    break;
                }
                else
                {
                    if (GlobalValue.challengeFlag)
                    {
                        nextState = ResState.Coin_Scoring;
                        currtime = 0;
                    }
                    else if (GlobalValue.extraStageFlag)
                    {
                        nextState = ResState.Extra_Reward;
                        currtime = 0;
                    }
                    else
                    {
                        if (bTest || (FBMgr.instance.CheckLogin() && HttpHandler.instance.CheckNetwork() && bShowShare))
                        {
                            nextState = ResState.Share;
                            bTest = false;
                        }
                        else
                            nextState = ResState.Finish;
                    }
                }
                break;
            case ResState.LVUpMsg:

                // Challenges and extra stages wait for the level-up confirmation before moving on.
                if (GlobalValue.challengeFlag)
                {
                    if (m_levelUpConfirmed)
                    {
                        nextState = ResState.Coin_Scoring;
                        currtime = 0;
                    }
                }
                else if (GlobalValue.extraStageFlag)
                {
                    if (m_levelUpConfirmed)
                    {
                        nextState = ResState.Extra_Reward;
                        currtime = 0;
                    }
                }
                else
                {
                    // In the last branch Share is chosen as soon as it is possible, without
                    // waiting for the confirmation; Finish does wait for it.
                    if (bTest || (FBMgr.instance.CheckLogin() && HttpHandler.instance.CheckNetwork() && bShowShare))
                    {
                        nextState = ResState.Share;
                        bTest = false;
                    }
                    else if(m_levelUpConfirmed)
                        nextState = ResState.Finish;
                }
                break;

            case ResState.Extra_Reward:
                // Waits until the reward panel is confirmed, or until EnterState set the flag
                // because there was nothing to grant.
                if (m_extraRewardConfirmed)
                {
                    if (bTest || (FBMgr.instance.CheckLogin() && HttpHandler.instance.CheckNetwork() && bShowShare))
                    {
                        nextState = ResState.Share;
                        bTest = false;
                    }
                    else if(m_extraRewardConfirmed)
                        nextState = ResState.Finish;
                }
                break;

            // Stays here until ResultStateNextState or the back button moves to Finish.
            case ResState.Share:
                break;
            case ResState.Finish:
                // Disabling the component stops Update, so the machine stays in Finish until Test
                // enables it again.
                enabled = false;
                break;
        }
    }
}
