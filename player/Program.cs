using System;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// What Unity does at launch: load the first scene and run the frame loop, with typed lines standing in for
/// the screen and touches; at quit the process ends, threads and all.
/// </summary>
public class Program {
	public static void Main(string[] args) {
		Frames.RealSleepMs = 20;
		Application.LoadLevel("LoginScene");
		// The load takes effect at the end of the first frame; the second runs the scene's Start and Update.
		Frames.Step();
		Frames.Step();
		Device.Run(Console.In, Console.Out);
		Environment.Exit(0);
	}
}
