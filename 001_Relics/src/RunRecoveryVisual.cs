/*
 * Declares an empty sealed component with no fields or behaviour.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public sealed class RunRecoveryVisual : MonoBehaviour { }
