/*
 * Fades one Graphic, or every Graphic under a GameObject including inactive ones, from a start
 * alpha to a target alpha over the action's duration. The constructor collects the targets once.
 * startWithTarget settles the start alpha and applies it, and update writes the interpolated alpha
 * to all targets through CCuGUI.SetAlpha. A start of -1 means "use the first target's current
 * alpha". All the overloads end in the one constructor.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUIAlphaTo : CCActionInterval
{
    #region Initialization

    /// <summary>
    /// Collected at construction, so Graphics added under the target later are not faded.
    /// </summary>
    protected Graphic[] allGraphicTargets;
    protected float fromAlpha;
    protected float toAlpha;
    protected bool isRecursively;
    protected bool useCurrentFrom;

    protected CCuGUIAlphaTo(float duration,
                            GameObject targetObj,
                            float from,
                            float to,
                            bool recursively)
    {
        this.initWithDuration(duration);

        // Non-recursive mode wraps GetComponent's result, so the array may hold a single null. The
        // start-alpha reads below check for that and fall back to 0.
        if (recursively == true) {
            this.allGraphicTargets = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            this.allGraphicTargets = new [] { targetObj.GetComponent<Graphic>() };
        }
        // -1 is the sentinel for "current alpha". Any other value is used as given, even outside
        // 0..1.
        this.fromAlpha = from == -1 ?
            (allGraphicTargets.Length == 0 || allGraphicTargets[0] == null ? 0 : allGraphicTargets[0].color.a)
                : from;
        this.toAlpha = to;
        this.useCurrentFrom = from == -1;
        this.isRecursively = recursively;
    }

    #endregion Initialization

    #region Common Method

    // Use Current Alpha
    public static CCuGUIAlphaTo Create(float duration, Graphic graphic,
                                        float to, bool recursively = true)
    {
        return Create(duration, graphic, -1, to, recursively);
    }

    // Define Start Alpha
    public static CCuGUIAlphaTo Create(float duration, Graphic graphic,
                                        float from, float to, bool recursively = true)
    {
        return Create(duration, graphic.gameObject, from, to, recursively);
    }

    // Use Current Alpha
    public static CCuGUIAlphaTo Create(float duration, GameObject target,
                                        float to, bool recursively = true)
    {
        return Create(duration, target, -1, to, recursively);
    }

    // Define Start Alpha
    public static CCuGUIAlphaTo Create(float duration, GameObject target,
                                        float from, float to, bool recursively = true)
    {
        return new CCuGUIAlphaTo(duration, target, from, to, recursively);
    }

    #endregion Common Method

    #region Override Methods

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);
        // The current alpha is read again here, so a change made between construction and start is
        // picked up.
        if (this.useCurrentFrom) {
            this.fromAlpha = allGraphicTargets.Length == 0 || allGraphicTargets[0] == null ? 0 : allGraphicTargets[0].color.a;
        }
        CCuGUI.SetAlpha(this.allGraphicTargets, this.fromAlpha);
    }

	public override void update(float time)
	{
		// Mathf.Lerp clamps time to 0..1. For example, from 0.2 to 1 at time 0.5 gives 0.6.
		CCuGUI.SetAlpha(this.allGraphicTargets, Mathf.Lerp(this.fromAlpha, this.toAlpha, time));
	}

    #endregion Override Methods

    #region Action Data Method

    public static CCuGUIAlphaTo Create(CCTask.Action actionData)
    {
        // An int of 0 selects the current-alpha overload and uses only the second float, as the
        // target. Otherwise the first float is the start.
        if (actionData.getInt(1)[0] == 0) {
            return CCuGUIAlphaTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getFloat(2)[1],
                        actionData.getBool(1)[0]);
        }
        else {
            return CCuGUIAlphaTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getFloat(2)[0],
                        actionData.getFloat(2)[1],
                        actionData.getBool(1)[0]);
        }
    }

    #endregion Action Data Method

}
