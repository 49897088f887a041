/*
 * Animates the fillAmount of a single Image from a start value to a target value over the action's
 * duration. The Image is looked up once in the constructor. startWithTarget either captures the
 * current fill (when the start is the -1 sentinel) or applies the given start, and update writes
 * the interpolated fill. A GameObject without an Image leaves imageTarget null, and then both
 * overrides do nothing.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUIImageFillTo : CCActionInterval
{
    #region Initialization

    protected Image imageTarget;
    protected float fromFill;
    protected float toFill;

    protected CCuGUIImageFillTo(float duration,
                            GameObject targetObj,
                            float from,
                            float to)
    {
        this.initWithDuration(duration);
        // Only the target object itself is searched, not its children.
        this.imageTarget = targetObj.GetComponent<Image>();
        this.fromFill = from;
        this.toFill= to;
    }

    #endregion Initialization

    #region Common Method

    // Use Current Fill Amount
    public static CCuGUIImageFillTo Create(float duration, Image image, float to)
    {
        return Create(duration, image, -1, to);
    }

    // Define Start Fill Amount
    public static CCuGUIImageFillTo Create(float duration, Image image,
                                        float from, float to)
    {
        return Create(duration, image.gameObject, from, to);
    }

    // Use Current Fill Amount
    public static CCuGUIImageFillTo Create(float duration, GameObject target,
                                        float to)
    {
        return Create(duration, target, -1, to);
    }

    // Define Start Fill Amount
    public static CCuGUIImageFillTo Create(float duration, GameObject target,
                                        float from, float to)
    {
        return new CCuGUIImageFillTo(duration, target, from, to);
    }

    #endregion Common Method
    
    #region Override Methods

    public override void startWithTarget(GameObject pTarget)
    {
        base.startWithTarget(pTarget);

        if (imageTarget != null) {
            // With -1, the live fill becomes the start, so the animation continues from where the
            // Image is. Otherwise the Image is snapped to the start before the first update.
            if (fromFill == -1) {
                fromFill = imageTarget.fillAmount;
            }
            else {
                imageTarget.fillAmount = fromFill;
            }
        }
    }

    public override void update(float time)
    {
        if (imageTarget == null) {
            return;
        }
        // For example, from 0 to 1 at time 0.25 sets fillAmount to 0.25. Mathf.Lerp clamps time to
        // 0..1.
        imageTarget.fillAmount = Mathf.Lerp(this.fromFill, this.toFill, time);
    }

    #endregion Override Methods

    #region Action Data Method

    public static CCuGUIImageFillTo Create(CCTask.Action actionData)
    {
        // The layout matches the alpha and color actions: int 0 means start from the current fill,
        // using only the second float.
        if (actionData.getInt(1)[0] == 0) {
            return CCuGUIImageFillTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getFloat(2)[1]);
        }
        else {
            return CCuGUIImageFillTo.Create(
                        actionData.duration,
                        (GameObject)actionData.getObject(1)[0],
                        actionData.getFloat(2)[0],
                        actionData.getFloat(2)[1]);
        }
    }

    #endregion Action Data Method

}
