/*
 * Asset that pairs one bullet type with the icon shown for it.
 */
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu(menuName = "SO/bullet type data so", fileName = "bullet type data so")]
public class BulletTypeDataSO : ScriptableObject
{
    public Bullet.BulletType thisBulletType;
    public Sprite bulletTypeIcon;
}
