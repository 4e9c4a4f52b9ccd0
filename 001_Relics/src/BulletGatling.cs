/*
 * Gatling bullet with no behaviour beyond the Bullet base class.
 */
using UnityEngine;

public class BulletGatling : Bullet
{
}
