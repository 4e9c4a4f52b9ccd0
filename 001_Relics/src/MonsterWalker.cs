using UnityEngine;

/// <summary>
/// Uses the base monster behaviour unchanged.
/// </summary>
public class MonsterWalker : Monster
{
}
