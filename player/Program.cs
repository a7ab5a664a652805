using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;

/// <summary>
/// What Unity does at launch: load the scripts, load the first scene and run the frame loop,
/// with typed lines standing in for the screen and touches; at quit the process ends, threads and all.
/// </summary>
public class Program {
	public static void Main(string[] args) {
		Assembly.Load("Assembly-CSharp");
		Frames.RealSleepMs = 20;
		Application.LoadLevel("LoginScene");
		Frames.Step();
		Device.Run(Console.In, Console.Out);
		Environment.Exit(0);
	}
}
