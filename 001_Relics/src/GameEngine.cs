/*
 * Static helpers shared by the game: text casing, fitting sprites into square UI slots,
 * Fibonacci-style price levels, number formatting with magnitude suffixes, and rarity labels in
 * color tags.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using DG.Tweening;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.Rendering;
using JetBrains.Annotations;
using Steamworks;

public static class GameEngine
{
    //物价曲线，根本上是斐波那契数列
    public static List<float> priceCurveList = new List<float> { 1, 2, 3, 5, 8, 13, 21 };
    public static List<float> valueCurveList = new List<float> { 1, 2, 3, 4, 5, 6, 7 };

    /// <summary>
    /// 字符串首字符转大写
    /// </summary>
    /// <param name="_string"></param>
    /// <returns></returns>
    public static string FirstCharacterUp(string _string)
    {
        // Needs a non-empty string. Only the first character of the upper-cased copy is used and
        // the rest stays as it was, e.g. "gun" gives "Gun".
        string _substring = _string.Substring(1);
        return _string.ToUpper()[0] + _substring;
    }

    /// <summary>
    /// 字符串首字符转小写
    /// </summary>
    /// <param name="_string"></param>
    /// <returns></returns>
    public static string FirstCharacterLow(string _string)
    {
        // Same pattern in lower case, e.g. "GunDesc" gives "gunDesc"; an empty string is not
        // accepted either.
        string _substring = _string.Substring(1);
        return _string.ToLower()[0] + _substring;
    }


    /// <summary>
    /// 将ugui的图片进行修整，使其适配某个较小的值
    /// </summary>
    /// <param name="image"></param>
    /// <param name="size"></param>
    public static void FixImageWithSize(Image image, float size)
    {
        // Keeps the sprite's aspect ratio inside a size×size box: a 200×100 sprite with size 50
        // gets 50×25. Without a sprite the image becomes a square, and a sprite with a zero side
        // leaves it unchanged.
        if (!image) return;

        Sprite _sprite = image.sprite;

        if (!_sprite)
        {
            image.sprite = null;
            image.rectTransform.sizeDelta = new Vector2(size, size);

            return;
        }

        Vector2 _spriteSize = _sprite.rect.size;

        if (_spriteSize.x <= 0 || _spriteSize.y <= 0) return;

        Vector2 _vector = new Vector2(size, size);

        if (_spriteSize.x > _spriteSize.y)
        {
            _vector.y = _spriteSize.y / _spriteSize.x * size;
        }
        else
        {
            _vector.x = _spriteSize.x / _spriteSize.y * size;
        }

        image.gameObject.GetComponent<RectTransform>().sizeDelta = _vector;
    }

    /// <summary>
    /// Level 5 costs FibNth(5) = 8, matching priceCurveList at index 4.
    /// </summary>
    public static float FixPriceWithLevel(int level)
    {
        return FibNth(level);
    }

    public static float FixValueWithLevel(int level)
    {
        return level;
    }
    //计算斐波那契数列的第n项
    public static int FibNth(int n)
    {
        // Starts from 1 and 2 rather than 1 and 1. For n = 5: 1+2=3, 2+3=5, 3+5=8, so it returns
        // 8; n ≤ 0 gives 0.
        if (n <= 0)
        {
            return 0;
        }
        if (n == 1)
        {
            return 1;
        }
        if (n == 2)
        {
            return 2;
        }
        
        int f = 1, s = 2, t;
        for (var i = 3; i <= n; ++i)
        {
            t = f + s;
            f = s;
            s = t;
        }
        return s;
    }

    /// <summary>
    /// At most one decimal, e.g. 2.46 gives "2.5" and 3 gives "3".
    /// </summary>
    public static string FloatToString(float f)
    {
        return f.ToString("0.#");
    }

    /// <summary>
    /// Expects a fraction: 0.125 gives "12.5%".
    /// </summary>
    public static string floatToPercentString(float f)
    {
        return (f*100).ToString("0.#") + "%";
    }

    /// <summary>
    /// 简记float
    /// </summary>
    /// <param name="f"></param>
    /// <returns></returns>
    public static string bigNumToString(float f)
    {
        // Above 1000, divides by the band's power of 1000 and adds K, M, G, T or A with one
        // decimal, e.g. 1,240,000 gives "1.2M". Up to 1000, including negatives, prints the value
        // with at most two decimals.
        if (f == 0)
        {
            return "0";
        }
        if (f > 1000d && f <= 1000000d)
        {
            return (f / 1000d).ToString("0.#") + "K";
        }
        if(f > 1000000d && f <= 1000000000d)
        {
            return (f / 1000000d).ToString("0.#") + "M";
        }
        if(f > 1000000000d && f <= 1000000000000d)
        {
            return (f / 1000000000d).ToString("0.#") + "G";
        }
        if(f > 1000000000000d && f < 1000000000000000d)
        {
            return (f / 1000000000000d).ToString("0.#") + "T";
        }
        if(f > 1000000000000000d)
        {
            return (f / 1000000000000000d).ToString("0.#") + "A";
        }

        return f.ToString("0.##");
    }

    /// <summary>
    /// Same bands for double input; values up to 1000 keep at most one decimal.
    /// </summary>
    public static string bigNumToString(double f)
    {
        if (f == 0)
        {
            return "0";
        }
        if (f > 1000 && f <= 1000000)
        {
            return (f / 1000f).ToString("0.#") + "K";
        }
        if (f > 1000000 && f <= 1000000000)
        {
            return (f / 1000000f).ToString("0.#") + "M";
        }
        if (f > 1000000000 && f <= 1000000000000)
        {
            return (f / 1000000000f).ToString("0.#") + "G";
        }
        if (f > 1000000000000 && f < 1000000000000000)
        {
            return (f / 1000000000000f).ToString("0.#") + "T";
        }
        if (f > 1000000000000000)
        {
            return (f / 1000000000000000f).ToString("0.#") + "A";
        }

        return f.ToString("0.#");
    }

    /// <summary>
    /// Wraps the localized rarity name in a rich-text color tag. Normal gives an empty green tag,
    /// and advanced and myth are both purple. Values not listed return a fixed literal that is not
    /// localized.
    /// </summary>
    public static string GetStringWithRarity(StuffRarity _stuffRarity)
    {
        switch(_stuffRarity)
        {
            case StuffRarity.normal:
                return "<color=green>"+""+"</color>";
            case StuffRarity.rare:
                return "<color=blue>" + LocalizationManager.Instance.Get("rare") + "</color>";
            case StuffRarity.advanced:
                return "<color=purple>" + LocalizationManager.Instance.Get("advanced") + "</color>";
            case StuffRarity.myth:
                return "<color=purple>" + LocalizationManager.Instance.Get("myth") + "</color>";
            case StuffRarity.legend: 
                return "<color=yellow>" + LocalizationManager.Instance.Get("legend") + "</color>";
        }

        return "普通";
    }
}
