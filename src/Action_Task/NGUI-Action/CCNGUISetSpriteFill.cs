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
		CCNGUISetSpriteFill spriteFill = new CCNGUISetSpriteFill(sprite, fillAmount);
		return spriteFill;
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
