/*
 * General helpers: tag checks and EventObject lookup on components, enum value arrays, a
 * best-element search over a list, copying a sprite's pixels, converting underscore-separated
 * names, and flooring vector components.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Butcher.Core;
using UnityEngine;
using Rect = UnityEngine.Rect;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;

public static class ComponentExtensionMethods
{
    /// <summary>
    /// Returns true as soon as any tag matches; an empty array returns false.
    /// </summary>
    public static bool CompareTags(this Component c, string[] tags)
    {
        for (int i = 0; i < tags.Length; i++) {
            if (c.CompareTag(tags[i])) {
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Returns null when the GameObject has no EventObject.
    /// </summary>
    public static EventObject Events(this Component c)
    {
        return c.GetComponent<EventObject>();
    }
}
public static class EnumExt
{
    public static T[] GetValues<T>()
    {
        return EnumExt.GetConvertedValues<T>(typeof(T));
    }
    public static int[] GetNumbers<T>()
    {
        // Unboxes each enum value to int, which works only for enums whose underlying type is int;
        // other underlying types throw InvalidCastException.
        return EnumExt.GetConvertedValues<int>(typeof(T));
    }
    public static int[] GetNumbers(Type t)
    {
        return EnumExt.GetConvertedValues<int>(t);
    }
    public static T[] GetConvertedValues<T>(Type t)
    {
        Array values = Enum.GetValues(t);
        T[] result = new T[values.Length];
        int i = 0;
        int length = result.Length;
        while (i < length) {
            // Each element is cast from its boxed enum value, so T must be the enum type itself or
            // its underlying type.
            result[i] = (T)values.GetValue(i);
            i++;
        }
        return result;
    }
}

public static class ListExtensionMethods
{

    public delegate D ListElementComparison<T, D>(T element1, T element2);
    /// <summary>
    /// Gets best index.
    /// </summary>
    /// <param name="length">if specified sets max item count to search.</param>
    /// <returns></returns>
    public static int BestIndex<T>(this List<T> list, ListElementComparison<T, bool> isElementBetter, int length = -1)
    {
        // A negative length scans the whole list; otherwise at most length items are scanned, and
        // −1 is returned when none are.
        int listCount = length < 0 ? list.Count : Math.Min(list.Count, length);
        if (listCount == 0) {
            return -1;
        }
        int bestIndex = 0;
        for (int i = 1; i < listCount; i++) {
            T element = list[i];
            // Only a strictly better element replaces the current best, so ties keep the earlier
            // index: with (a, b) => a > b, [3, 7, 7, 2] returns 1.
            if (isElementBetter(element, list[bestIndex])) {
                bestIndex = i;
            }
        }
        return bestIndex;
    }
}
public static class SpriteExtensionMethods
{
    public static UnityEngine.Color32[] GetColors32(this UnityEngine.Sprite sprite)
    {
        var texRect = sprite.textureRect;
        // Reads only the sprite's rectangle within its texture; GetPixels requires the texture to
        // be readable.
        var pixels = sprite.texture.GetPixels((int)texRect.x, (int)texRect.y, (int)texRect.width, (int)texRect.height);
        Color32[] pixels32 = new Color32[pixels.Length];
        for (int i = 0; i < pixels.Length; i++) pixels32[i] = pixels[i];
        return pixels32;
    }
}
public static class StringExtensionMethods
{
    public static string UnderlineToCamelCase(this string str)
    {
        // Lower-cases everything, then upper-cases the first letter of each underscore-separated
        // piece: "MAX_HP_VALUE" becomes "MaxHpValue". Empty pieces from doubled or edge
        // underscores are skipped.
        string[] split = str.ToLower().Split(new char[]
        {
            '_'
        });
        StringBuilder stringBuilder = new StringBuilder();
        for (int i = 0; i < split.Length; i++) {
            string word = split[i];
            if (word.Length > 0) {
                stringBuilder.Append(char.ToUpper(word[0]));
                stringBuilder.Append(word, 1, word.Length - 1);
            }
        }
        return stringBuilder.ToString();
    }
}

public static class VectorExtensionMethods
{
    /// <summary>
    /// Works on the copy passed in, so the caller's vector is unchanged; (1.5, −0.5) becomes (1,
    /// −1).
    /// </summary>
    public static Vector2 Floor(this Vector2 x) {
        x.x = Mathf.Floor(x.x);
        x.y = Mathf.Floor(x.y);
        return x;
    }
    public static Vector3 Floor(this Vector3 x)
    {
        x.x = Mathf.Floor(x.x);
        x.y = Mathf.Floor(x.y);
        x.z = Mathf.Floor(x.z);
        return x;
    }
}
