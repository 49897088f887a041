/*
 * Draws dialogue text with Unity TextMesh objects, one per line, and measures strings from the
 * glyph data of the TextMesh prefab's font. initFont stores the dialogue object that every created
 * TextMesh is parented under. Each draw pass calls beginDrawText, which grows the pool to the line
 * count and hides the previous pass's meshes, and then one updateDrawText per line, which hands
 * out pooled meshes in order. Active meshes always form a prefix of the pool, so the reset and
 * opacity loops stop at the first inactive one.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class GDialogueDynamicFont : GDialogue.Font
{
    /// <summary>
    /// Template that is cloned for each line and whose font, size, style and character size drive
    /// the width and height measurements.
    /// </summary>
    public TextMesh textFontPrefab;

    private GameObject dialogueObj;

    /// <summary>
    /// Pooled TextMesh instances in hand-out order, created lazily on first use.
    /// </summary>
    private ArrayList textFontPool;

    /// <summary>
    /// Index of the next pooled mesh that getTextFont hands out in the current pass.
    /// </summary>
    private int usingFontIndex;

    public override void initFont(GameObject dialogueObject)
    {
        dialogueObj = dialogueObject;
    }

    public override void prepareText(string text)
    {
        if (textFontPrefab != null)
        {
            textFontPrefab.text = text;
        }
    }

    public override float getStringWidth(string text)
    {
        if (textFontPrefab == null)
        {
            return 0;
        }

        // Each glyph's advance is scaled by characterSize / 10, so advances of 10 and 12 at
        // characterSize 1 give 1 + 1.2 = 2.2.
        float w = 0;
        for (int i = 0; i < text.Length; i++)
        {
            CharacterInfo ch;
            textFontPrefab.font.GetCharacterInfo(text[i], out ch, textFontPrefab.fontSize, textFontPrefab.fontStyle);
            w += ch.advance * textFontPrefab.characterSize / 10;
        }

        return w;
    }

    public override float getStringHeight(string text)
    {
        if (textFontPrefab == null)
        {
            return 0;
        }

        // An empty string is measured as "0" so an empty line still gets a nonzero height.
        if (text == string.Empty)
        {
            text = "0";
        }

        float h = 0;
        for (int i = 0; i < text.Length; i++)
        {
            CharacterInfo ch;
            textFontPrefab.font.GetCharacterInfo(text[i], out ch, textFontPrefab.fontSize, textFontPrefab.fontStyle);
            // The height is the tallest glyph's extent: maxY 8 and minY -2 at characterSize 0.5
            // give 10 * 0.5 / 10 = 0.5.
            h = Mathf.Max(h, (ch.maxY - ch.minY) * textFontPrefab.characterSize / 10);
        }

        return h;
    }

    public override void setDrawTextOpacity(float alpha)
    {
        if (textFontPool == null)
        {
            return;
        }

        for (int i = 0; i < textFontPool.Count; i++)
        {
            TextMesh text = (TextMesh)textFontPool[i];
            if (text.gameObject.activeSelf == true)
            {
                Color textColor = text.color;
                textColor.a = alpha;
                text.color = textColor;
            }
            else
            {
                break;
            }
        }
    }

    public override void beginDrawText(int totalLineCount)
    {
        if (textFontPrefab == null)
        {
            return;
        }

        // Growing the pool first means updateDrawText can take every line's mesh without creating
        // objects mid-pass.
        extendPool(totalLineCount);
        resetPool();
    }

    public override void updateDrawText(int lineIndex, string text, float x, float y, Color textColor)
    {
        if (textFontPrefab == null)
        {
            return;
        }

        // Meshes are taken sequentially, so the calls must follow a beginDrawText that reset the
        // index.
        TextMesh textFont = getTextFont();
        textFont.gameObject.SetActive(true);
        textFont.text = text;
        textFont.color = textColor;
        textFont.transform.localPosition = new Vector3(x, y, 0);
    }

    public override void endDrawText()
    {
    }


    private TextMesh createFont()
    {
        GameObject obj = GameObject.Instantiate(textFontPrefab.gameObject);
        obj.transform.parent = dialogueObj.transform;
        obj.transform.localPosition = Vector3.zero;
        obj.transform.localEulerAngles = Vector3.zero;
        obj.transform.localScale = new Vector3(1, 1, 1);
        TextMesh tm = obj.GetComponent<TextMesh>();
        tm.text = string.Empty;
        obj.SetActive(false);
        return tm;
    }

    private TextMesh getTextFont()
    {
        if (textFontPool == null)
        {
            textFontPool = new ArrayList();
        }

        if (usingFontIndex >= textFontPool.Count)
        {
            textFontPool.Add(createFont());
        }

        TextMesh f = (TextMesh)textFontPool[usingFontIndex];
        usingFontIndex++;
        return f;
    }

    private void extendPool(int size)
    {
        if (textFontPool == null)
        {
            textFontPool = new ArrayList();
        }

        if (size <= textFontPool.Count)
        {
            return;
        }

        for (int i = size - textFontPool.Count; i > 0; i--)
        {
            textFontPool.Add(createFont());
        }
    }

    private void resetPool()
    {
        usingFontIndex = 0;
        for (int i = 0; i < textFontPool.Count; i++)
        {
            TextMesh text = (TextMesh)textFontPool[i];
            if (text.gameObject.activeSelf == true)
            {
                text.text = string.Empty;
                text.gameObject.SetActive(false);
            }
            else
            {
                break;
            }
        }
    }
}
