/// <summary>
/// Each stage carries a StringValueAttribute whose text differs from the member name, for example
/// STAGE_MAIN maps to "MainStage", so reading that text needs the attribute rather than ToString.
/// </summary>
public enum StageType
{
    [StringValueAttribute("PreDownloadStage")]
    STAGE_PREDOWNLOAD,
    [StringValueAttribute("InitStage")]
    STAGE_INIT,
    [StringValueAttribute("OverviewStage")]
    STAGE_OVERVIEW,
    [StringValueAttribute("LoginStage")]
    STAGE_LOGIN,
    [StringValueAttribute("MainStage")]
	STAGE_MAIN,
    [StringValueAttribute("BattleStage")]
    STAGE_BATTLE,
    [StringValueAttribute("PVEKillLionStage")]
    STAGE_PVE_KILL_LION,
    [StringValueAttribute("PVEWorldBossStage")]
    STAGE_PVE_WORLD_BOSS,
    [StringValueAttribute("CreatePlayerStage")]
    STAGE_CREATE_PLAYER
}
