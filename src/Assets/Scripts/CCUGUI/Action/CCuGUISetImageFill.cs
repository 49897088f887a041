/*
 * Sets an Image's fillAmount to a fixed value as an instant action. The Image is looked up once on
 * the given object at construction, and update writes the stored amount, doing nothing if no Image
 * was found.
 */
using UnityEngine;
using UnityEngine.UI;

public class CCuGUISetImageFill : CCActionInstant
{
    #region Initialization

    protected Image imageTarget;
    protected float fillAmount;

    protected CCuGUISetImageFill(GameObject targetObj, float fillAmount)
    {
        this.imageTarget = targetObj.GetComponent<Image>();
        this.fillAmount = fillAmount;
    }

    #endregion Initialization

    #region Common Method

    public static CCuGUISetImageFill Create(Image image, float fillAmount)
    {
        return Create(image.gameObject, fillAmount);
    }

    public static CCuGUISetImageFill Create(GameObject target, float fillAmount)
    {
        return new CCuGUISetImageFill(target, fillAmount);
    }

    #endregion Common Method

    #region Override Methods

	public override void update(float time)
	{
        // GetComponent returns null when the target has no Image, so this check keeps update from
        // failing.
        if (imageTarget != null) {
            this.imageTarget.fillAmount = this.fillAmount;
        }
	}

    #endregion Override Methods

    #region Action Data Method

    /// <summary>
    /// Target and fill amount come from the first entries of the object and float lists for index
    /// 1.
    /// </summary>
    public static CCuGUISetImageFill Create(CCTask.Action actionData)
    {
        return CCuGUISetImageFill.Create(
                    (GameObject)actionData.getObject(1)[0],
                    actionData.getFloat(1)[0]);
    }

    #endregion Action Data Method

}
