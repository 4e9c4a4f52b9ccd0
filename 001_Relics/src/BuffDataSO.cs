/*
 * Asset that pairs a buff icon with its BuffContainer.BuffType.
 */
using UnityEngine;
using DG.Tweening;

[CreateAssetMenu(fileName = "buff data so", menuName = "SO/buff data so")]
public class BuffDataSO : ScriptableObject
{
    public Sprite buffIcon;
    public BuffContainer.BuffType currentBuffType;
}
