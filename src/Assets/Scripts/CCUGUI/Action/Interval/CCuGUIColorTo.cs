/*
 * Tints one Graphic, or every Graphic under a GameObject including inactive ones, from a start
 * color to a target color over the action's duration. Targets are gathered once in the
 * constructor. startWithTarget settles the start color and applies it, and update writes the
 * interpolated color to all of them through CCuGUI.SetColor. Unlike the alpha action, a boolean
 * flag rather than a sentinel value selects starting from the current color.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUIColorTo : CCActionInterval
{
    #region Initialization

    protected Graphic[] allGraphicTargets;
    protected Color fromColor;
    protected Color toColor;
    protected bool isRecursively;
    protected bool useCurrentFrom;

    protected CCuGUIColorTo(float duration,
                            GameObject targetObj,
                            bool useCurrent,
                            Color from,
                            Color to,
                            bool recursively)
    {
        this.initWithDuration(duration);

        if (recursively == true) {
            this.allGraphicTargets = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            this.allGraphicTargets = new [] { targetObj.GetComponent<Graphic>() };
        }
        // When useCurrent is set, from is ignored. An empty array, or a null first element
        // (possible in non-recursive mode), falls back to Color.white.
        this.fromColor = useCurrent == true ?
            (allGraphicTargets.Length == 0 || allGraphicTargets[0] == null ? Color.white : allGraphicTargets[0].color)
                : from;
        this.toColor = to;
        this.useCurrentFrom = useCurrent;
        this.isRecursively = recursively;
    }

    #endregion Initialization

    #region Common Method

    // Use Current Color
    public static CCuGUIColorTo Create(float duration, Graphic graphic,
                                        Color to, bool recursively = true)
    {
        return Create(duration, graphic.gameObject, to, recursively);
    }

    // Define Start Color
    public static CCuGUIColorTo Create(float duration, Graphic graphic,
                                        Color from, Color to, bool recursively = true)
    {
        return Create(duration, graphic.gameObject, from, to, recursively);
    }

    // Use Current Color
    public static CCuGUIColorTo Create(float duration, GameObject target,
                                        Color to, bool recursively = true)
    {
        // to is passed twice only to fill the from parameter. With useCurrent true, that value is
        // never used as the start.
        return new CCuGUIColorTo(duration, target, true, to, to, recursively);
    }

    // Define Start Color
    public static CCuGUIColorTo Create(float duration, GameObject target,
                                        Color from, Color to, bool recursively = true)
    {
        return new CCuGUIColorTo(duration, target, false, from, to, recursively);
    }

    #endregion Common Method

    #region Override Methods

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        if (this.useCurrentFrom) {
            // Re-read at start, so color changes made after construction are picked up.
            this.fromColor = allGraphicTargets.Length == 0 || allGraphicTargets[0] == null ? Color.white : allGraphicTargets[0].color;
        }
        CCuGUI.SetColor(this.allGraphicTargets, this.fromColor);
    }

	public override void update(float time)
	{
		// Color.Lerp clamps time and blends each channel, alpha included. For example, red to blue
		// at 0.5 gives (0.5, 0, 0.5, 1).
		CCuGUI.SetColor(this.allGraphicTargets, Color.Lerp(this.fromColor, this.toColor, time));
	}

    #endregion Override Methods

    #region Action Data Method

    public static CCuGUIColorTo Create(CCTask.Action actionData)
    {
        // An int of 0 picks the current-color overload, with the second color as the target.
        // Otherwise the first color is the start.
        if (actionData.getInt(1)[0] == 0) {
            return CCuGUIColorTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getColor(2)[1],
                        actionData.getBool(1)[0]);
        }
        else {
            return CCuGUIColorTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getColor(2)[0],
                        actionData.getColor(2)[1],
                        actionData.getBool(1)[0]);
        }
    }

    #endregion Action Data Method

}
