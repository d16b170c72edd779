/*
 * Carries the stage a transition comes from, plus an optional Value action that defaults to NONE
 * when omitted.
 */
using UnityEngine;

public class ChangeStageParamater
{
    public enum Value
    {
        NONE = 0,
        OPEN_PVEUI,
        OPEN_ENHANCE,
    }

    public StageType sourceStage;
    public Value value;

    public ChangeStageParamater(StageType sourceStage, Value value = Value.NONE)
    {
        this.sourceStage = sourceStage;
        this.value = value;
    }
}
