/*
 * Runs a demo of eased move, rotate, jump, bezier and tween actions on this object and two
 * assigned targets. Start queues the first actions, and the last step of the actionTarget2
 * sequence calls callback1, which queues a sequence ending in callback2. Callbacks are named by
 * strings, so renaming a method breaks this chain without a compiler error.
 */
using UnityEngine;

public class CocosActionExampleScript : MonoBehaviour
{
	/// <summary>
	/// Both targets must be assigned in the inspector, since Start and the callbacks run actions on
	/// them.
	/// </summary>
	public GameObject actionTarget1;
	public GameObject actionTarget2;

	// Use this for initialization
	void Start ()
	{
		CocosAction.RunAction(gameObject, CCSpawn.Create(
			CCActionTween.Create(5.0f, gameObject, "callbackTest", gameObject, 1L, 5L), 
			CCActionTween.Create(5.0f, gameObject, "callbackTest", gameObject, 10L, 50L)));

		CocosAction.RunAction(actionTarget1, CCSpawn.Create(
			CCEaseIn.Create(CCMoveBy.Create(3.0f, new Vector3(-10, 0, 0), CCCoordinate.Local), 5.0f), 
			CCEaseOut.Create(CCRotateBy.Create(3.0f, 360, 720, 1080, CCCoordinate.Local), 5.0f)));

		// Two steps pass CCCoordinate.World while the rest pass Local.
		CocosAction.RunAction(actionTarget2, CCSequence.Create(
			CCEaseInOut.Create(CCMoveBy.Create(1.0f, new Vector3(5, 0, 0), CCCoordinate.Local), 5.0f), 
			CCEaseExponentialIn.Create(CCRotateBy.Create(1.0f, 45, 72, 108, CCCoordinate.Local)),
			CCDelayTime.Create(1.0f),
			CCEaseExponentialOut.Create(CCMoveTo.Create(1.0f, new Vector3(0, 0, 0), CCCoordinate.Local)),
			CCEaseExponentialInOut.Create(CCRotateTo.Create(1.0f, 180, 180, 180, CCCoordinate.Local)),
			CCEaseSineIn.Create(CCMoveTo.Create(1.0f, new Vector3(0, 0, 0), CCCoordinate.World)),
			CCEaseSineOut.Create(CCJumpBy.Create(3.0f, new Vector3(5, 5, 1), 6.0f, 2, CCCoordinate.Local)),
			CCEaseSineInOut.Create(CCJumpTo.Create(3.0f, new Vector3(5, 0, 0), 2.0f, 3, CCCoordinate.World)),
			CCCallFunc.Create(gameObject, "callback1", "this is callback 1")));
	}

	/// <summary>
	/// Reads the first two array entries, so it fails if fewer than two are passed.
	/// </summary>
	private void callbackTest(object[] parameter)
	{
        string sValue = parameter[0].ToString();
        string sParam = parameter[1].ToString();

		Debug.Log(sValue + " " + sParam);
	}
	
	private void callback1(string message)
	{		
		Debug.Log(message);
		
		ccBezierConfig bezier;
		bezier.endPoint = new Vector3(15,0,5);
		bezier.controlPoint_1 = new Vector3(8,10,0);
		bezier.controlPoint_2 = new Vector3(12,10,0);

		CocosAction.RunAction(actionTarget2, CCSequence.Create(
			CCActionTween.Create(1, gameObject, "updateTweenAction", 0.0, 1.0),
			CCEaseBounceIn.Create(CCBezierTo.Create(3, bezier, CCCoordinate.Local)),
			CCCallFunc.Create(gameObject, "callback2", "this is callback 2")));
	}
    
    private void callback2(string message)
	{
        Debug.Log(message);
        
        // The inner steps last 1+1+2+1 = 5 seconds and are repeated 3 times, so 15 seconds. Their
        // x offsets of -5, +10 and -5 cancel out, while the back-eased y moves of +10, -10 and +10
        // leave the target 10 units up.
        CocosAction.RunAction(actionTarget1, CCSequence.Create(
			CCRepeat.Create(CCSequence.Create(
				CCEaseElasticIn.Create(CCMoveBy.Create(1.0f, new Vector3(-5, 0, 0), CCCoordinate.Local)),
				CCEaseElasticOut.Create(CCMoveBy.Create(1.0f, new Vector3(10, 0, 0), CCCoordinate.Local)),
				CCEaseElasticInOut.Create(CCRotateBy.Create(2.0f, 360, 720, 1080, CCCoordinate.Local)),
				CCEaseBounceOut.Create(CCMoveBy.Create(1.0f, new Vector3(-5, 0, 0), CCCoordinate.Local))),
				3),
			CCEaseBackIn.Create(CCMoveBy.Create(1.0f, new Vector3(0, 10, 0), CCCoordinate.Local)),
			CCEaseBackOut.Create(CCMoveBy.Create(1.0f, new Vector3(0, -10, 0), CCCoordinate.Local)),
			CCEaseBackInOut.Create(CCMoveBy.Create(1.0f, new Vector3(0, 10, 0), CCCoordinate.Local))));

		// Repeats with no count, turning actionTarget2 by 50 on the third axis every half second.
		CocosAction.RunAction(actionTarget2, CCRepeatForever.Create(CCEaseBounceInOut.Create(CCRotateBy.Create(0.5f, 0, 0, 50, CCCoordinate.Local))));
    }
	
	/// <summary>
	/// Named by the tween in callback1, which passes it a 0.0 to 1.0 range over one second.
	/// </summary>
	private void updateTweenAction(double value)
	{
		Debug.Log ("updateTweenAction value = " + value);
	}

	private void callFuncWithObject(Collider value)
	{

	}
}
