/*
 * Adds no members to Bullet, so it behaves exactly as Bullet.
 */
using UnityEngine;

public class BulletRevolver : Bullet
{
}
