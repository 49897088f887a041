/*
 * Reassigns NGUI child widget depths outside play mode so widgets sharing a material end up
 * adjacent. updateSort takes the first remaining widget, then pulls forward later widgets with its
 * material unless they overlap a widget still ahead of them. It then numbers the result
 * consecutively. The gizmo callbacks trigger it either on every gizmo draw or only while the
 * object is selected.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Script that reassigns widget depths so that widgets sharing a material are grouped together
/// whenever they do not overlap an earlier widget.
/// </summary>

[AddComponentMenu("NGUI Widget Auto Sort")]
public class NGUISorter : MonoBehaviour
{
    /// <summary>
    /// When true, sorting runs on every gizmo draw; when false, it runs only while the object is
    /// selected.
    /// </summary>
    public bool alwaysSort;
    /// <summary>
    /// This depth goes to the first sorted widget, and each following widget gets the next value.
    /// </summary>
    public int startOrder;

    void updateSort()
    {
        List<UIWidget> retSorted = new List<UIWidget>();
        List<UIWidget> widgetList = new List<UIWidget>();
        widgetList.AddRange(GetComponentsInChildren<UIWidget>(true));
        while (widgetList.Count > 0)
        {
            UIWidget drawer = widgetList[0];
            widgetList.RemoveAt(0);
            retSorted.Add(drawer);
            for (int i = 0; i < widgetList.Count; ++i)
            {
                // Only widgets still waiting ahead of index i are checked, so a widget never jumps
                // past one it overlaps. Already sorted widgets are ignored.
                if (widgetList[i].material == drawer.material && !isTargetCollideAnyWidget(widgetList, i))
                {
                    UIWidget tmpWidget = widgetList[i];
                    widgetList.RemoveAt(i);
                    retSorted.Add(tmpWidget);
                    // Step back because RemoveAt shifted the next widget into index i.
                    --i;
                }
            }
        }

        int order = startOrder;
        for (int i = 0; i < retSorted.Count; ++i)
        {
            retSorted[i].depth = order;
            ++order;
        }
    }

    bool isTargetCollideAnyWidget(List<UIWidget> widgetList, int target)
    {
        for (int i = 0; i < target; ++i)
        {
            if (isWidgetCollide(widgetList[target], widgetList[i]))
            {
                return true;
            }
        }
        return false;
    }

    bool isWidgetCollide(UIWidget widgetA, UIWidget widgetB)
    {
        // Edges that only touch count as overlap because the comparisons are inclusive.
        if (widgetA.worldCorners[0].x <= widgetB.worldCorners[2].x
            && widgetA.worldCorners[2].x >= widgetB.worldCorners[0].x
            && widgetA.worldCorners[0].y <= widgetB.worldCorners[2].y
            && widgetA.worldCorners[2].y >= widgetB.worldCorners[0].y)
        {
            return true;
        }
        return false;
    }

    void OnDrawGizmos()
    {
        // 編輯時隨時排序
        if (alwaysSort && Application.isEditor && !Application.isPlaying)
        {
            updateSort();
        }
    }

    void OnDrawGizmosSelected()
    {
        // 選中時 才排序
        if (!alwaysSort && Application.isEditor && !Application.isPlaying)
        {
            updateSort();
        }
    }
}
