/*
 * Draws an axis-aligned connector between two talent nodes using one or two UISprite segments, and
 * tints it to show whether it is active. setWiringLine works in the parent's local space. It makes
 * one straight segment when the nodes share an x or y, and otherwise an L-shaped bend whose first
 * leg depends on LinkType. It then grows or shrinks the sprite list to match the number of
 * segments. Finally it centres and sizes each sprite on its segment.
 */
using UnityEngine;

public class MonoTalentWiringLine : MonoBehaviour{

    public UISprite linePrototypeSprite;
    public UISprite[] lineSprites;

    /// <summary>
    /// Active lines are white; inactive ones are dark grey at full alpha.
    /// </summary>
    public void setLineActive(bool active)
    {
        for (int i = 0; i < lineSprites.Length; i++)
        {
            lineSprites[i].color = active ? Color.white : new Color(0.3f, 0.3f, 0.3f, 1);
        }
    }

    public void setWiringLine(MonoTalentNode from, MonoTalentNode to, MonoTalentNode.LinkType type, int lineWidth)
    {
        // An empty list is seeded with the prototype, so the prototype itself becomes the first
        // segment.
        if (lineSprites == null || lineSprites.Length <= 0) {
            lineSprites = new UISprite[] { linePrototypeSprite };
        }

        // Points are offsets from the from node, measured in the parent's local space.
        transform.position = from.transform.position;
        Vector3 localFromPos = transform.parent.InverseTransformPoint(from.transform.position);
        Vector3 localToPos = transform.parent.InverseTransformPoint(to.transform.position);

        Vector3[] relativePoints;
        // Exact float equality: aligned nodes give one straight segment to the target.
        if (localFromPos.x == localToPos.x || localFromPos.y == localToPos.y) {
            relativePoints = new Vector3[] { localToPos - localFromPos };
        } else {
            relativePoints = new Vector3[2];
            float xLineLength = localToPos.x - localFromPos.x;
            float yLineLength = localToPos.y - localFromPos.y;
            // With Short, the first leg runs along the smaller offset; with Length, it runs along
            // the larger one. Example: an offset of (100,300) with Short gives a first leg of
            // (100,0); with Length it gives (0,300).
            if (Mathf.Abs(xLineLength) <= Mathf.Abs(yLineLength)) {
                relativePoints[0] = type == MonoTalentNode.LinkType.Short ? new Vector3(xLineLength, 0, 0) : new Vector3(0, yLineLength, 0);
            } else {
                relativePoints[0] = type == MonoTalentNode.LinkType.Short ? new Vector3(0, yLineLength, 0) : new Vector3(xLineLength, 0, 0);
            }
            // The second point is the full offset, so the second leg runs from the corner to the
            // target.
            relativePoints[1] = new Vector3(xLineLength, yLineLength, 0);
        }

        UISprite[] newLineSprites = new UISprite[relativePoints.Length];
        // When growing, existing sprites are reused and new ones are cloned from the prototype
        // with the same parent and scale. When shrinking, extra sprite objects are destroyed at
        // once.
        if (lineSprites.Length < relativePoints.Length) {
            for (int i = 0; i < newLineSprites.Length; i++)
            {
                if (i < lineSprites.Length) {
                    newLineSprites[i] = lineSprites[i];
                } else {
                    GameObject newObj = Instantiate(linePrototypeSprite.gameObject);
                    newObj.transform.SetParent(linePrototypeSprite.transform.parent);
                    newObj.transform.localScale = linePrototypeSprite.transform.localScale;
                    newLineSprites[i] = newObj.GetComponent<UISprite>();
                }
            }
        } else {
            for (int i = relativePoints.Length; i < lineSprites.Length; i++)
            {
                DestroyImmediate(lineSprites[i].gameObject);
            }
            for (int i = 0; i < newLineSprites.Length; i++) {
                newLineSprites[i] = lineSprites[i];
            }
        }
        lineSprites = newLineSprites;

        // Each segment spans from the previous point, or the origin, to its own point. Its sprite
        // is centred at the midpoint and mapped back to world space. Adding lineWidth to the
        // length lets segments overlap at the corner. Example: a leg of (100,0) becomes
        // 100+lineWidth wide and lineWidth high, with the length truncated to an int.
        for (int i = 0; i < relativePoints.Length; i++) {
            Vector3 anchorPos = (i == 0 ? Vector3.zero : relativePoints[i - 1]);
            Vector3 linePos = relativePoints[i] - anchorPos;
            lineSprites[i].transform.position = transform.parent.TransformPoint(localFromPos + anchorPos + linePos * 0.5f);
            if (Mathf.Abs(linePos.x) > 0) {
                lineSprites[i].width = (int)Mathf.Abs(linePos.x) + lineWidth;
                lineSprites[i].height = lineWidth;
            } else {
                lineSprites[i].width = lineWidth;
                lineSprites[i].height = (int)Mathf.Abs(linePos.y) + lineWidth;
            }
        }
    }
}
