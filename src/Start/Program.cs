using System;
using UnityEngine;

namespace Start {
	// The host's part of what Unity does: load the scene, then run the frame loop with the device reading standard input.
	// With --make-levels it writes the level files instead (LevelMaker); with --editor it runs as in Unity's editor, where F2 opens
	// the in-game editor on the level played.
	public static class Program {
		public static void Main(string[] args) {
			Application.runsInEditor = args.Length > 0 && args[0] == "--editor";
			Scene.Build();
			if (args.Length > 0 && args[0] == "--make-levels") {
				Host.Step();
				LevelMaker.Make();
				return;
			}
			Device.Run(Console.In, Console.Out);
		}
	}
}
