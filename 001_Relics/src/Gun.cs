/*
 * Declares a weapon type that adds nothing to its WeaponBase.
 */
using UnityEngine;

public class Gun : WeaponBase
{

}
