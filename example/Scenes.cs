using System;
using UnityEngine;

namespace ElementalCraft.Host
{
	// what each scene file would hold, built in code and wired as the scene wires it
	public static partial class Scenes
	{
		public static void Register()
		{
			Host.scenes["Init"] = BuildInit;
		}

		public static void BuildInit()
		{
			Host.MainCamera();
		}

		// the action library's example scene: the script and its two targets; prints their positions
		public static void RunActionExample(float seconds)
		{
			Engine.Reset();
			Debug.logger = s => Console.WriteLine("log: " + s);
			Camera cam = Host.MainCamera();
			GameObject target1 = new GameObject("Target1"), target2 = new GameObject("Target2");
			CocosActionExampleScript script = new GameObject("Example").AddComponent<CocosActionExampleScript>();
			script.actionTarget1 = target1;
			script.actionTarget2 = target2;
			for (float t = 0; t < seconds; t += 0.5f)
			{
				Engine.Run(0.5f);
				Console.WriteLine(string.Format("t={0:F1} {1} {2} {3} / {4} {5} {6}", Time.time,
					target1.name, target1.transform.localPosition, target1.transform.localEulerAngles,
					target2.name, target2.transform.localPosition, target2.transform.localEulerAngles));
			}
		}
	}
}
