using System;

// One ore type and the amount of it that a research upgrade costs.
[Serializable]
public class LabResearchCost
{
    /// <summary>
    /// Ore type paired with its count.
    /// </summary>
    public OreDataSO.OreType oreType;
    public int count;
}
