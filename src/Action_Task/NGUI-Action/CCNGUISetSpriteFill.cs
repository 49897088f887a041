/*
 * Sets a UISprite's fillAmount to a fixed value in a single update. The data-driven Create reads
 * the sprite from objects[0] and the amount from floats[0]. The cast throws if objects[0] holds
 * anything other than a UISprite.
 */
using UnityEngine;

public class CCNGUISetSpriteFill : CCActionInstant
{
	protected UISprite spriteTarget;
	protected float fillAmount;

	protected CCNGUISetSpriteFill(UISprite sprite, float fillAmount)
	{
		this.spriteTarget = sprite;
		this.fillAmount = fillAmount;
	}
	
	public static CCNGUISetSpriteFill Create(UISprite sprite, float fillAmount)
	{
		return new CCNGUISetSpriteFill(sprite, fillAmount);
	}
	
	public override void update(float time)
	{
		if (spriteTarget != null)
		{
			spriteTarget.fillAmount = fillAmount;
		}
	}
	
	public static CCNGUISetSpriteFill Create(CCTask.Action actionData)
	{
		return CCNGUISetSpriteFill.Create((UISprite)actionData.getObject(1)[0],
		                                   actionData.getFloat(1)[0]);
	}
}
