/*
 * Static helpers that recolor Unity UI graphics. The Graphic and GameObject overloads first build
 * an array, holding either every Graphic under the object, inactive ones included, or just the one
 * graphic, and then hand it to the array overloads, which do the writes and skip null entries.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUI
{

    public static void SetColor(Graphic graphic, Color value, bool recursively = true)
    {
        Graphic[] graphics;
        if (recursively == true) {
            graphics = graphic.GetComponentsInChildren<Graphic>(true);
        }
        else {
            graphics = new [] { graphic };
        }
        SetColor(graphics, value);
    }

    public static void SetColor(GameObject targetObj, Color value, bool recursively = true)
    {
        Graphic[] graphics;
        if (recursively == true) {
            graphics = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            // GetComponent may return null here; the array overload skips that entry.
            graphics = new [] { targetObj.GetComponent<Graphic>() };
        }
        SetColor(graphics, value);
    }

    /// <summary>
    /// The whole color is replaced, so any alpha set earlier is overwritten by value's alpha.
    /// </summary>
    public static void SetColor(Graphic[] graphics, Color value)
    {
        for (var i = 0; i < graphics.Length; i++) {
            if (graphics[i] == null) {
                continue;
            }
            graphics[i].color = value;
        }
    }

    public static void SetAlpha(Graphic graphic, float alpha, bool recursively = true)
    {
        Graphic[] graphics;
        if (recursively == true) {
            graphics = graphic.GetComponentsInChildren<Graphic>(true);
        }
        else {
            graphics = new [] { graphic };
        }
        SetAlpha(graphics, alpha);
    }

    public static void SetAlpha(GameObject targetObj, float alpha, bool recursively = true)
    {
        Graphic[] graphics;
        if (recursively == true) {
            graphics = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            graphics = new [] { targetObj.GetComponent<Graphic>() };
        }
        SetAlpha(graphics, alpha);
    }

    public static void SetAlpha(Graphic[] graphics, float alpha)
    {
        for (var i = 0; i < graphics.Length; i++) {
            if (graphics[i] == null) {
                continue;
            }
            // Color is a struct, so the copy is edited and assigned back; for example (1, 0, 0, 1)
            // with alpha 0.5 becomes (1, 0, 0, 0.5).
            var color = graphics[i].color;
            color.a = alpha;
            graphics[i].color = color;
        }
    }

}
