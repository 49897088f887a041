/*
 * Animates a UISprite's fillAmount from a start value to an end value over a duration, through
 * startWithTarget and repeated update calls. A start of -1 means the sprite's fill at start time
 * is used. The data-driven Create picks the mode from integers[0] and reads the bounds from
 * floats[0] and floats[1].
 */
using System;
using UnityEngine;

public class CCNGUISpriteFillTo : CCActionInterval
{
	protected UISprite spriteTarget;
	protected float fromFill;
	protected float toFill;
	
	protected bool useCurrentFrom;
	
	protected CCNGUISpriteFillTo(float duration, UISprite sprite, float from, float to)
	{
		this.initWithDuration(duration);
		
		this.spriteTarget = sprite;
		this.fromFill = from;
		this.toFill = to;
		
		// -1 doubles as the from-current marker, so an explicit start of -1 is treated the same as
		// omitting it.
		this.useCurrentFrom = from == -1;
	}
	
	public static CCNGUISpriteFillTo Create(float duration, UISprite sprite, float to)
	{		
		return new CCNGUISpriteFillTo(duration, sprite, -1, to);
	}
	
	public static CCNGUISpriteFillTo Create(float duration, UISprite sprite, float from, float to)
	{		
		return new CCNGUISpriteFillTo(duration, sprite, from, to);
	}
	
	public override void startWithTarget(GameObject pTarget)
	{
		base.startWithTarget(pTarget);
		
		if (spriteTarget != null)
		{
			if (useCurrentFrom)
			{
				fromFill = spriteTarget.fillAmount;
			}
			else
			{
				// An explicit start is applied immediately, so the sprite jumps to it before the
				// first update.
				spriteTarget.fillAmount = fromFill;
			}
		}
	}
	
	public override void update(float time)
	{
		// Mathf.Lerp clamps time to 0..1; filling 0 to 1 at time 0.25 gives 0.25.
		float amount = Mathf.Lerp(fromFill, toFill, time);
		
		if (spriteTarget != null)
		{
			spriteTarget.fillAmount = amount;
		}
	}

	public static CCNGUISpriteFillTo Create(CCTask.Action actionData)
	{
		// 0 selects from-current and uses floats[1] only; any other value uses floats[0] as the
		// start.
		if (actionData.getInt(1)[0] == 0)
		{
			return CCNGUISpriteFillTo.Create(actionData.duration,
			                            (UISprite)actionData.getObject(1)[0], 
			                             actionData.getFloat(2)[1]);
		}
		else
		{
			return CCNGUISpriteFillTo.Create(actionData.duration,
			                            (UISprite)actionData.getObject(1)[0], 
			                             actionData.getFloat(2)[0], 
			                             actionData.getFloat(2)[1]);
		}
	}
}
