/*
 * Sets one fixed color on UI graphics as an instant action. The constructor collects the target
 * Graphic components once, and each update passes that stored array to CCuGUI.SetColor, which
 * overwrites the whole color, alpha included.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUISetColor : CCActionInstant
{
    #region Initialization

    protected Graphic[] allGraphicTargets;
    protected Color graphicColor;
    protected bool isRecursively;

    protected CCuGUISetColor(GameObject targetObj, Color value, bool recursively)
    {
        if (recursively == true) {
            // The targets are collected at construction, so Graphics added later are not reached;
            // the true argument includes inactive children.
            this.allGraphicTargets = targetObj.GetComponentsInChildren<Graphic>(true);
        }
        else {
            // If the object has no Graphic, the array holds a single null entry, which SetColor
            // skips.
            this.allGraphicTargets = new [] { targetObj.GetComponent<Graphic>() };
        }
        this.graphicColor = value;
        this.isRecursively = recursively;
    }

    #endregion Initialization

    #region Common Method

    public static CCuGUISetColor Create(Graphic graphic, Color value, bool recursively = true)
    {
        return Create(graphic.gameObject, value, recursively);
    }

    public static CCuGUISetColor Create(GameObject target, Color value, bool recursively = true)
    {
        return new CCuGUISetColor(target, value, recursively);
    }

    #endregion Common Method

    #region Override Methods


	public override void update(float time)
	{
		CCuGUI.SetColor(this.allGraphicTargets, this.graphicColor);
	}

    #endregion Override Methods

    #region Action Data Method

    /// <summary>
    /// Target, color and recursion flag come from the first entries of the object, color and bool
    /// lists for index 1.
    /// </summary>
    public static CCuGUISetColor Create(CCTask.Action actionData)
    {
        return CCuGUISetColor.Create(
                    (GameObject)actionData.getObject(1)[0],
                    actionData.getColor(1)[0],
                    actionData.getBool(1)[0]);
    }

    #endregion Action Data Method

}
