/// <summary>Which runs may post a leaderboard wave: none played with a gameplay cheat switched on.</summary>
public static class EndlessLeaderboardRules
{
    /// <summary>
    /// True while any testing toggle that changes combat, economy, supplies or unlocks is on, or
    /// auto play is enabled. Display-only toggles and the checkpoint entry (judged by
    /// EndlessCheckpoint.TestResumedRun) do not count.
    /// </summary>
    public static bool DebugRun()
    {
        DebugManager d = DebugManager.instance;
        return d && (d.monsterOneHitDead || d.skipMiningTime || d.justMining || d.rich || d.richInPlanet ||
            d.monsterCantHurt || d.baseOneHitDestroy || d.baseInvincible || d.fiveTimeSpeedWhenMining ||
            d.weaponsEqualityDamage || d.allUnlocked || d.tenTimesBullet || d.tenTimesMonster ||
            d.noLimitRefresh || d.skipToLastWave || d.oneWavePass || d.freeToGetAllWeapons ||
            d.upgradeTenTimesUnlockRelicCount || d.unlockAllRelic || d.fiveTimesRelicGet ||
            d.tenTimesMiningRobot || d.enableAutoPlay);
    }
}
