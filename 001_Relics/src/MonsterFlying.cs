/*
 * A subclass of Monster that adds nothing and behaves exactly like Monster.
 */
using UnityEngine;

public class MonsterFlying : Monster
{
}
