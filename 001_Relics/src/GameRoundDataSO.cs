/*
 * Asset recording one round: its index, planet level, ore counts and the wave reached, which
 * starts at 1.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "game round data so", menuName = "SO/game round data so")]
public class GameRoundDataSO : ScriptableObject
{
    public int roundIndex;
    public LevelDataSO planetLevelDataSO;
    public List<OreWithCount> oreWithCountList;
    public int reachedWave = 1;
}
