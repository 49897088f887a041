/*
 * Runs named, inspector-configured schedules of actions on its own GameObject. Each Schedule holds
 * a tree of Action data. Create turns a node into a live CCAction by reflection, and runAction
 * hands it to the shared CocosAction runner, tracking it under the schedule name until the end
 * callback or a Stop removes it. Because children and parent links aren't serialized, the tree is
 * flattened into each schedule's allActions list before Unity serializes and rebuilt after
 * deserializing. Lookups by schedule name use the first match.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Reflection;

[AddComponentMenu("CocosAction/CCTask")]
public class CCTask : MonoBehaviour, ISerializationCallbackReceiver
{
	/// <summary>
	/// Receives the name of the schedule that finished.
	/// </summary>
	public delegate void ScheduleEndCallback(string scheduleName);
	public Schedule[] schedules;

	/// <summary>
	/// Maps a schedule name to the action currently running for it. It is null until the first
	/// runAction call, which is why every reader checks for null first.
	/// </summary>
	private Dictionary<string, CCAction> runningActions;

	#region UnityMethods
	/// <summary>
	/// Auto-run schedules start with no listener and no delegate, so nothing is notified when they
	/// end.
	/// </summary>
	void Start()
	{
		for (int i = 0; i < schedules.Length; i++)
		{
			if (schedules[i].isAutoRun)
			{
				this.runAction(
					schedules[i].name, 
					schedules[i].tag, 
					Create(schedules[i].action), 
					null, null, 
					null
					);
			}
		}
	}
	#endregion
	
	#region Accessors
	public void Run(string scheduleName)
	{
		this.Run(scheduleName, null, null);
	}
	
	/// <summary>
	/// When the schedule ends, the method named by callback is sent to listener with the schedule
	/// name. An unknown schedule name does nothing.
	/// </summary>
	public void Run(string scheduleName, GameObject listener, string callback)
	{
		for (int i = 0; i < schedules.Length; i++)
		{
			if (scheduleName == schedules[i].name)
			{
				this.runAction(
					scheduleName, 
					schedules[i].tag, 
					Create(schedules[i].action), 
					listener, callback, 
					null);
				break;
			}
		}
	}
	
	public void Run(string scheduleName, ScheduleEndCallback callback)
	{
		for (int i = 0; i < schedules.Length; i++)
		{
			if (scheduleName == schedules[i].name)
			{
				this.runAction(
					scheduleName, 
					schedules[i].tag, 
					Create(schedules[i].action), 
					null, null, 
					callback);
				break;
			}
		}
	}
	
	/// <summary>
	/// True from the moment a schedule starts until its end callback or Stop removes the name. A
	/// CCRepeatForever schedule stays true until it is stopped.
	/// </summary>
	public bool IsRunning(string scheduleName)
	{
		return runningActions != null && runningActions.ContainsKey(scheduleName);
	}
	
	public bool IsAnyRunning()
	{
		return runningActions != null && runningActions.Count > 0;
	}
	
	public void Stop(string scheduleName)
	{	
		if (runningActions == null || !runningActions.ContainsKey(scheduleName))
		{
			return;
		}

		// StopAction stops the action and removes it from the runner's list, so its end callback
		// never fires.
		CocosAction.StopAction(gameObject, runningActions[scheduleName]);
		runningActions.Remove(scheduleName);
	}
	
	public void StopAll()
	{
		if (runningActions == null)
		{
			return;
		}
		
		// This stops every action on this GameObject in the runner, not only those this task
		// started, and then forgets all tracked schedules.
		CocosAction.StopAllActions(gameObject);
		runningActions.Clear();
	}
	
	/// <summary>
	/// Returns the duration stored on the schedule's root Action data, or 0 when no schedule has
	/// this name.
	/// </summary>
	public float GetDuration(string scheduleName)
	{
		for (int i = 0; i < schedules.Length; i++)
		{
			if (scheduleName == schedules[i].name)
			{
				return schedules[i].action.duration;
			}
		}
		
		return 0.0f;
	}
	
	public void SetAutoRun(string scheduleName, bool isAutoRun)
	{
		for (int i = 0; i < schedules.Length; i++)
		{
			if (scheduleName == schedules[i].name)
			{
				schedules[i].isAutoRun = isAutoRun;
				return;
			}
		}
	}
	#endregion
	
	#region Static_Create
	/// <summary>
	/// Looks up classType by name in CCAction's assembly and invokes that type's static
	/// Create(CCTask.Action). For example, "CCNGUIAlphaTo" resolves to the class whose Create reads
	/// integers[0], floats and objects[0]. If no type matches, GetType returns null and the next
	/// line throws. If the type lacks that overload, method is null and Invoke throws.
	/// </summary>
	public static CCAction Create(Action actionData)
	{
		System.Type classType = typeof(CCAction).Assembly.GetType(actionData.classType);
		MethodInfo method = classType.GetMethod("Create", new System.Type[] {typeof(Action)});
		CCAction action = (CCAction)method.Invoke(null, new object[] {actionData});
		
		return action;
	}
	#endregion

	#region InternalMethods
	private void runAction(string name, int tag, CCAction action, 
	                      GameObject listener, string callback, 
	                      ScheduleEndCallback callbackDelegate)
	{
		if (runningActions == null)
		{
			runningActions = new Dictionary<string, CCAction>();
		}

		// A finite action gets a trailing CCCallFunc, so onActionRunEnd runs when it finishes. A
		// CCRepeatForever never finishes, so it is left unwrapped and stays tracked until stopped.
		// The cast throws for any other action that isn't a CCFiniteTimeAction.
		if (!(action is CCRepeatForever))
		{
			action = CCSequence.Create((CCFiniteTimeAction)action,
			                           CCCallFunc.Create(this.onActionRunEnd, 
			                                             new object[] {name, listener, callback, callbackDelegate})
			                           );
		}
		
		// Stopping an earlier run of the same name first restarts the schedule. It also keeps
		// Dictionary.Add from throwing on a duplicate key.
		Stop(name);
		runningActions.Add(name, action);
		// The tag goes on the outer sequence, which is the object the runner holds, so tag lookups
		// in CocosAction find the schedule.
		action.tag = tag;
		// RunAction calls startWithTarget here, so from-current actions capture their start values
		// at this moment.
		CocosAction.RunAction(gameObject, action);
	}
	
	private void onActionRunEnd(object passingParam)
	{
		// The array layout is fixed by runAction: name, listener, callback method name, delegate.
		object[] parameters = (object[])passingParam;
		string name = (string)parameters[0];
		GameObject listener = (GameObject)parameters[1];
		string callback = (string)parameters[2];
		ScheduleEndCallback callbackDelegate = (ScheduleEndCallback)parameters[3];

		CCAction action = runningActions.ContainsKey(name) ? runningActions[name] : null;

		// If the name is no longer tracked, no callbacks run.
		if (action == null)
		{
			return;
		}

		runningActions.Remove(name);
		
		if (listener != null)
		{
			// The listener receives the schedule name as the message argument. If no component has
			// the callback method, the message is silently ignored.
			listener.SendMessage(callback, name, SendMessageOptions.DontRequireReceiver);
		}
		
		if (callbackDelegate != null)
		{
			callbackDelegate(name);
		}
	}
	
	#endregion
	
	#region Serialization
	
	/// <summary>
	/// One named entry in the inspector. allActions holds the flattened action tree and is rebuilt
	/// on every serialization, so edits to it are overwritten.
	/// </summary>
	[Serializable]
	public class Schedule
	{
		public bool isAutoRun;
		public string name;
		public int tag;
		public Action action;
		[HideInInspector]
		public List<Action> allActions;
	}
	
	/// <summary>
	/// One node of a schedule's action tree and a generic parameter bag. Each action class's Create
	/// reads the slots it needs by index. children and parent aren't serialized; they are restored
	/// from childrenIndexList, which holds indexes into the owning schedule's allActions.
	/// </summary>
	[Serializable]
	public class Action
	{
		public string classType;
		[NonSerialized]
		public List<Action> children;
		public List<int> childrenIndexList;
		[NonSerialized]
		public Action parent;
		
		public float duration;
		
		public GameObject target;
		
		public CCCoordinate coord;
		
		public Vector3[] vectors;
		public Color[] colors;
		public int[] integers;
		public float[] floats;
		public bool[] bools;
		public string[] strings;
		public GameObject[] gameObjects;
		public UnityEngine.Object[] objects;

		/// <summary>
		/// All get* accessors work alike. They create the array when it is null, resize it to
		/// exactly length while keeping the first min(old, new) entries, and return the stored
		/// array. Reading therefore also changes the data: floats of length 3 read with getFloat(2)
		/// is cut to two elements, and new slots hold zero or null.
		/// </summary>
		public Vector3[] getVector3(int length)
		{
			if (vectors == null)
			{
				vectors = new Vector3[length];
			}

			if (vectors.Length != length)
			{
				Vector3[] newVectors = new Vector3[length];
				
				for (int i = 0; i < Mathf.Min(vectors.Length, newVectors.Length); i++)
				{
					newVectors[i] = vectors[i];
				}
				
				vectors = newVectors;
			}

			return vectors;
		}

		/// <summary>
		/// Unlike the other accessors, new slots are filled with Color.white rather than the
		/// default all-zero colour.
		/// </summary>
		public Color[] getColor(int length)
		{
			if (colors == null)
			{
				colors = new Color[length];

				for (int i = 0; i < colors.Length; i++)
				{
					colors[i] = Color.white;
				}
			}
			
			if (colors.Length != length)
			{
				Color[] newColors = new Color[length];
				
				for (int i = 0; i < Mathf.Min(colors.Length, newColors.Length); i++)
				{
					newColors[i] = colors[i];
				}
				
				for (int i = colors.Length; i < newColors.Length; i++)
				{
					newColors[i] = Color.white;
				}
				
				colors = newColors;
			}
			
			return colors;
		}

		public int[] getInt(int length) 
		{
			if (integers == null)
			{
				integers = new int[length];
			}
			
			if (integers.Length != length)
			{
				int[] newIntegers = new int[length];
				
				for (int i = 0; i < Mathf.Min(integers.Length, newIntegers.Length); i++)
				{
					newIntegers[i] = integers[i];
				}
				
				integers = newIntegers;
			}
			
			return integers;
		}
		
		public float[] getFloat(int length)
		{
			if (floats == null)
			{
				floats = new float[length];
			}
			
			if (floats.Length != length)
			{
				float[] newFloats = new float[length];
				
				for (int i = 0; i < Mathf.Min(floats.Length, newFloats.Length); i++)
				{
					newFloats[i] = floats[i];
				}
				
				floats = newFloats;
			}
			
			return floats;
		}
		
		public bool[] getBool(int length)
		{
			if (bools == null)
			{
				bools = new bool[length];
			}
			
			if (bools.Length != length)
			{
				bool[] newBools = new bool[length];
				
				for (int i = 0; i < Mathf.Min(bools.Length, newBools.Length); i++)
				{
					newBools[i] = bools[i];
				}
				
				bools = newBools;
			}
			
			return bools;
		}
		
		public string[] getString(int length)
		{
			if (strings == null)
			{
				strings = new string[length];
			}
			
			if (strings.Length != length)
			{
				string[] newStrings = new string[length];
				
				for (int i = 0; i < Mathf.Min(strings.Length, newStrings.Length); i++)
				{
					newStrings[i] = strings[i];
				}
				
				strings = newStrings;
			}
			
			return strings;
		}
		
		public GameObject[] getGameObject(int length)
		{
			if (gameObjects == null)
			{
				gameObjects = new GameObject[length];
			}
			
			if (gameObjects.Length != length)
			{
				GameObject[] newGameObjects = new GameObject[length];
				
				for (int i = 0; i < Mathf.Min(gameObjects.Length, newGameObjects.Length); i++)
				{
					newGameObjects[i] = gameObjects[i];
				}
				
				gameObjects = newGameObjects;
			}
			
			return gameObjects;
		}

		public UnityEngine.Object[] getObject(int length)
		{
			if (objects == null)
			{
				objects = new UnityEngine.Object[length];
			}
			
			if (objects.Length != length)
			{
				UnityEngine.Object[] newObjects = new UnityEngine.Object[length];
				
				for (int i = 0; i < Mathf.Min(objects.Length, newObjects.Length); i++)
				{
					newObjects[i] = objects[i];
				}
				
				objects = newObjects;
			}

			return objects;
		}
	}
	
	/// <summary>
	/// Flattens each schedule's tree into allActions in pre-order before Unity writes it.
	/// </summary>
	public void OnBeforeSerialize()
	{
		if (schedules == null)
		{
			return;
		}
		
		for (int i = 0; i < schedules.Length; i++)
		{
			if (schedules[i].allActions == null)
			{
				schedules[i].allActions = new List<Action>();
			}
			
			schedules[i].allActions.Clear();
			addToSerialized(schedules[i].action, schedules[i].allActions);
		}
	}
	
	/// <summary>
	/// For example, a root with children A and B, where A has child A1, gives allActions [root, A,
	/// A1, B], with root's childrenIndexList [1, 3] and A's [2]. The node's own index is returned
	/// so the parent can record it. A node whose children list is null keeps its previous index
	/// list unchanged.
	/// </summary>
	private int addToSerialized(Action actionData, List<Action> allActions)
	{
		int index = allActions.Count;
		allActions.Add(actionData);
		
		if (actionData.children != null)
		{
			if (actionData.childrenIndexList == null)
			{
				actionData.childrenIndexList = new List<int>();
			}
			
			actionData.childrenIndexList.Clear();
			
			for (int i = 0; i < actionData.children.Count; i++)
			{
				actionData.childrenIndexList.Add(addToSerialized(actionData.children[i], allActions));
			}
		}
		
		return index;
	}
	
	public void OnAfterDeserialize()
	{
		if (schedules == null)
		{
			return;
		}

		for (int i = 0; i < schedules.Length; i++)
		{
			// The root is always at index 0 because addToSerialized adds the root before its
			// children.
			schedules[i].action = readFromSerialized(schedules[i].allActions, 0, null);
		}
	}
	
	/// <summary>
	/// Follows the index lists recursively to rebuild each children list and parent link. A node
	/// with a null childrenIndexList gets no children list.
	/// </summary>
	private Action readFromSerialized(List<Action> allActions, int index, Action parent)
	{
		Action action = allActions[index];
		
		if (action.childrenIndexList != null)
		{
			action.children = new List<Action>();
			for (int i = 0; i < action.childrenIndexList.Count; i++)
			{
				action.children.Add(readFromSerialized(allActions, action.childrenIndexList[i], action));
			}
		}
		
		action.parent = parent;
		return action;
	}
	
	#endregion
}
