/*
 * Sets one fixed alpha on UI graphics as an instant action. The constructor collects the target
 * Graphic components once, and each update passes that stored array to CCuGUI.SetAlpha, which
 * keeps every graphic's RGB and replaces only its alpha.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUISetAlpha : CCActionInstant
{
    #region Initialization

    protected Graphic[] allGraphicTargets;
    protected float graphicAlpha;
    protected bool isRecursively;

    protected CCuGUISetAlpha(GameObject targetObj, float alpha, bool recursively)
    {
        if (recursively == true) {
            // The targets are collected at construction, so Graphics added later are not reached;
            // the true argument includes inactive children.
            this.allGraphicTargets = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            // If the object has no Graphic, the array holds a single null entry, which SetAlpha
            // skips.
            this.allGraphicTargets = new [] { targetObj.GetComponent<Graphic>() };
        }
        this.graphicAlpha = alpha;
        this.isRecursively = recursively;
    }

    #endregion Initialization

    #region Common Method

    public static CCuGUISetAlpha Create(Graphic graphic, float alpha, bool recursively = true)
    {
        return Create(graphic.gameObject, alpha, recursively);
    }

    public static CCuGUISetAlpha Create(GameObject target, float alpha, bool recursively = true)
    {
        return new CCuGUISetAlpha(target, alpha, recursively);
    }

    #endregion Common Method

    #region Override Methods


	public override void update(float time)
	{
		CCuGUI.SetAlpha(this.allGraphicTargets, this.graphicAlpha);
	}

    #endregion Override Methods

    #region Action Data Method

    /// <summary>
    /// Target, alpha and recursion flag come from the first entries of the object, float and bool
    /// lists for index 1.
    /// </summary>
    public static CCuGUISetAlpha Create(CCTask.Action actionData)
    {
        return CCuGUISetAlpha.Create(
                    (GameObject)actionData.getObject(1)[0],
                    actionData.getFloat(1)[0],
                    actionData.getBool(1)[0]);
    }

    #endregion Action Data Method

}
