using System;
using UnityEngine;

namespace Start {
	// The host's part of what Unity does: load the scene, then run the frame loop with the device reading standard input.
	public static class Program {
		public static void Main(string[] args) {
			Scene.Build();
			Device.Run(Console.In, Console.Out);
		}
	}
}
