using System;
using UnityEngine;

namespace Start {
	// The host's part of what Unity does: load the scene, then run the frame loop with the device reading standard input.
	// With --make-levels it writes the level files instead (LevelMaker).
	public static class Program {
		public static void Main(string[] args) {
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
