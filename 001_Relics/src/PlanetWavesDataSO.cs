/*
 * Defines a Unity asset type holding a planet's waves as multi-line text entries; LevelDataSO
 * counts them for its wave total.
 */
using System.Collections.Generic;
using UnityEngine;

[CreateAssetMenu(fileName = "planet wave data so s", menuName = "SO/planet wave data so s")]
public class PlanetWavesDataSO : ScriptableObject //波次关卡配置数据
{
    public int planetIndex;

    [TextArea(6, 10)]
    public List<string> waveDatas;
}
