/*
 * Sets a UIWidget's alpha to a fixed value in a single update. The data-driven Create takes the
 * widget from objects[0] and the alpha from floats[0], resizing both arrays to one element.
 */
using UnityEngine;

public class CCNGUISetAlpha : CCActionInstant
{
	protected UIWidget widgetTarget;
	protected float widgetAlpha;
	
	protected CCNGUISetAlpha(UIWidget widget, float alpha)
	{
		this.widgetTarget = widget;
		this.widgetAlpha = alpha;
	}
	
	public static CCNGUISetAlpha Create(UIWidget widget, float alpha)
	{
		return new CCNGUISetAlpha(widget, alpha);
	}
	
	public override void update(float time)
	{
		if (widgetTarget != null)
		{
			widgetTarget.alpha = widgetAlpha;
		}
	}
	
	public static CCNGUISetAlpha Create(CCTask.Action actionData)
	{
		return CCNGUISetAlpha.Create((UIWidget)actionData.getObject(1)[0],
		                              actionData.getFloat(1)[0]);
	}
}
