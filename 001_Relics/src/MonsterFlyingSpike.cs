/*
 * A flying monster whose movement just defers to the base Monster logic.
 */
using UnityEngine;

public class MonsterFlyingSpike : Monster
{
    public override void MovingLogic()
    {
        base.MovingLogic();
    }
}
