/*
 * Sets a UIWidget's colour to a fixed value in a single update. The data-driven Create reads
 * objects[0] and colors[0], and an unset colour slot reads as white because of getColor's padding.
 */
using UnityEngine;

public class CCNGUISetColor : CCActionInstant
{
	protected UIWidget widgetTarget;
	protected Color widgetColor;
	
	protected CCNGUISetColor(UIWidget widget, Color value)
	{
		this.widgetTarget = widget;
		this.widgetColor = value;
	}
	
	public static CCNGUISetColor Create(UIWidget widget, Color value)
	{
		return new CCNGUISetColor(widget, value);
	}
	
	public override void update(float time)
	{
		if (widgetTarget != null)
		{
			widgetTarget.color = widgetColor;
		}
	}
	
	public static CCNGUISetColor Create(CCTask.Action actionData)
	{
		return CCNGUISetColor.Create((UIWidget)actionData.getObject(1)[0],
		                              actionData.getColor(1)[0]);
	}
}
