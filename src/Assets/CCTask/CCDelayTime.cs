/*
 * Action that only lasts its duration: update changes nothing, so it only takes up time.
 */
using System;

public class CCDelayTime : CCActionInterval
{
    public CCDelayTime()
    {
    }
    
    public static CCDelayTime Create(float duration)
    {
        CCDelayTime ret = new CCDelayTime();
        ret.initWithDuration(duration);
        return ret;
    }
    
    public override void update(float time)
    {
    }

    public static CCDelayTime Create(CCTask.Action actionData)
    {
        return Create(actionData.duration);
    }
}
