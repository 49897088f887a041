/*
 * Picks a mode from the first argument: "actions" and "components" each run an example and exit.
 * Otherwise the host starts with the save path and Init, then takes commands from standard input.
 */
using System;
using System.IO;
using UnityEngine;

namespace ElementalCraft.Host
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length > 0 && args[0] == "actions")
			{
				Scenes.RunActionExample(args.Length > 1 ? float.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture) : 25f);
				return 0;
			}
			if (args.Length > 0 && args[0] == "components")
			{
				Scenes.RunComponentExample(3);
				return 0;
			}
			string save = Environment.GetEnvironmentVariable("ELEMENTALCRAFT_SAVE") ?? Path.Combine(Environment.CurrentDirectory, "elementalcraft-save.json");
			Debug.logger = s => Console.Error.WriteLine(s);
			Host.Start(save, "Init");
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				// A false result exits at once, skipping Engine.Run(3).
				if (!Host.Command(line)) return 0;
			}
			Engine.Run(3);
			return 0;
		}
	}
}
