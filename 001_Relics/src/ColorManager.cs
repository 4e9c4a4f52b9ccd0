/*
 * Holds colours set in the inspector for affordability and monster life sliders, reachable through
 * a static instance set in Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class ColorManager : MonoBehaviour
{
    public static ColorManager instance;
    public Color containerMoneyEnoughColor;
    public Color containerMoneyNotEnoughColor;
    public List<Color> monsterLifeSliderColorList;
    private void Awake()
    {
        instance = this;
    }
}
