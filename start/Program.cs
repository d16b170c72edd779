// The start: boots the game on the stand-in engine and prints its log up to the main menu.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		bool useServer = Array.IndexOf(args, "--server") >= 0;
		string dataPath = Array.Find(args, a => !a.StartsWith("--")) ?? Path.Combine(Path.GetTempPath(), "game-start-data");
		EngineLoop.Reset(dataPath);
		Boot.CreateBootScene(!useServer);
		bool reached = Boot.RunToMainMenu();
		Console.WriteLine(reached
			? "Main menu asked for after " + EngineLoop.FrameCount + " frames."
			: "Stopped at the frame limit (" + Boot.FrameLimit + ") before the main menu.");
		return reached ? 0 : 1;
	}
}
