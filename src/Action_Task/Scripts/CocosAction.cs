/*
 * Runs every CCAction from a single hidden GameObject. RunAction starts an action on a target and
 * adds it to the list. Update steps each action every frame and removes it once it is done or its
 * target is destroyed. The Stop and query methods search the same list by target, identity or tag.
 * Every static method goes through Instance, which creates the runner on first use.
 */
using UnityEngine;
using System.Collections;

public class CocosAction : MonoBehaviour
{
    private static CocosAction instance = null;

	private ArrayList actionsList;
	/// <summary>
	/// The realtimeSinceStartup reading from the previous frame. Subtracting it gives the frame
	/// time without timeScale applied.
	/// </summary>
	private float realTimeStamp;

	private CocosAction()
	{
		actionsList = new ArrayList();
	}

	private void Awake()
	{
		realTimeStamp = Time.realtimeSinceStartup;
	}

	public static void RunAction(GameObject target, CCAction action)
	{
		if (target == null || action == null)
		{
			return;
		}

		// startWithTarget runs before the action is added, so start values are captured before its
		// first step.
		action.startWithTarget(target);
		Instance().actionsList.Add(action);
	}

	public static void StopAllActions(GameObject target)
	{
		if (target == null)
		{
			return;
		}

		for (int i = 0; i < Instance().actionsList.Count; i++)
		{
			CCAction action = (CCAction)Instance().actionsList[i];

			if (action.target == target)
			{
				action.stop();
				Instance().actionsList.RemoveAt(i);
				// Stepping the index back after a removal keeps the next entry from being skipped.
				i--;
			}
		}
	}

	/// <summary>
	/// Matches by identity only; the target argument plays no part in the search.
	/// </summary>
	public static void StopAction(GameObject target, CCAction action)
	{
		if (action == null)
		{
			return;
		}

		for (int i = 0; i < Instance().actionsList.Count; i++)
		{
			if (action == Instance().actionsList[i])
			{
				action.stop();
				Instance().actionsList.RemoveAt(i);
				i--;
			}
		}
	}

	public static void StopActionByTag(GameObject target, int tag)
	{
		if (target == null)
		{
			return;
		}

		for (int i = 0; i < Instance().actionsList.Count; i++)
		{
			CCAction action = (CCAction)Instance().actionsList[i];

			if (action.target == target && action.tag == tag)
			{
				action.stop();
				Instance().actionsList.RemoveAt(i);
				i--;
			}
		}
	}

	public static CCAction GetActionByTag(GameObject target, int tag)
	{
		if (target == null)
		{
			return null;
		}

		for (int i = 0; i < Instance().actionsList.Count; i++)
		{
			CCAction action = (CCAction)Instance().actionsList[i];

			if (action.target == target && action.tag == tag)
			{
				return action;
			}
		}

		return null;
	}

	public static int NumberOfRunningActions(GameObject target)
	{
		if (target == null)
		{
			return 0;
		}

		int count = 0;

		for (int i = 0; i < Instance().actionsList.Count; i++)
		{
			CCAction action = (CCAction)Instance().actionsList[i];

			if (action.target == target)
			{
				count += 1;
			}
		}
		
		return count;
	}

    /// <summary>
    /// Creates the _CocosAction GameObject on first use and keeps it across scene loads.
    /// </summary>
    static public CocosAction Instance() 
	{ 
        if(instance == null)
        {
            GameObject obj = new GameObject("_CocosAction");
            instance = obj.AddComponent<CocosAction>();
            DontDestroyOnLoad(obj);
        }

        return instance; 
	}

	private void Update()
	{
		// Actions flagged ignoreTimeScale advance by this real elapsed time; all others use the
		// scaled Time.deltaTime.
		float dt = Time.realtimeSinceStartup - realTimeStamp;
		realTimeStamp = Time.realtimeSinceStartup;

		for (int i = 0; i < actionsList.Count; i++)
		{
			CCAction action = (CCAction)actionsList[i];

			// Unity's overloaded equality reports destroyed GameObjects as null, so actions whose
			// target was destroyed are stopped and dropped here.
			if (action.target == null)
			{
				action.stop();
				actionsList.Remove(action);
				i--;
			}
			else
			{
				action.step(action.ignoreTimeScale ? dt : Time.deltaTime);

				if (action.isDone())
				{
					action.stop();
					actionsList.Remove(action);
					i--;
				}
			}
		}
	}
    
}
