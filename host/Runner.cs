using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

namespace Host
{
	// Plays the Unity player's part: starts a scene, runs the frame loop, feeds the typed commands
	// as taps and text, and prints what the screen shows. Tests drive the same class.
	public partial class Runner
	{
		static Runner current;	// the runner whose game is running (the engine is one static world)
		readonly TextWriter output;
		float holdX, holdY;

		public Runner(TextWriter output)
		{
			this.output = output;
		}

		public void Print(string line)
		{
			output.WriteLine(line);
		}

		public void Start(string dataDir, string onlineUrl, string scene)
		{
			EngineHost.Reset();
			// A program start: no camp screen is chosen yet (tests start several games in one process).
			GUIMainEventHandler.DefaultState();
			EngineHost.Output = Print;
			if (dataDir != null)
			{
				Directory.CreateDirectory(dataDir);
				EngineHost.PersistentDataPath = dataDir;
			}
			if (current == null)
			{
				EngineHost.LevelLoaded += name => current.Print("scene: " + name);
				EngineHost.FrameEnding += () => current.AfterFrame();
			}
			current = this;
			RegisterScenes();
			SetOnline(onlineUrl);
			string first = scene ?? "Rfo_chi_begin";
			if (!EngineHost.HasScene(first))
			{
				Print("no scene " + first);
				return;
			}
			EngineHost.LoadScene(first);
			Frames(3);
		}

		public void Frames(int count)
		{
			for (int i = 0; i < count && !EngineHost.QuitRequested; i++)
			{
				EngineHost.Step();
			}
		}

		public void Wait(float seconds)
		{
			Frames(Mathf.CeilToInt(seconds / EngineHost.FrameTime));
		}

		public void RunScript(TextReader input)
		{
			string line;
			while (!EngineHost.QuitRequested && (line = input.ReadLine()) != null)
			{
				if (!Execute(line))
				{
					break;
				}
			}
		}

		static float Num(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		// Runs one command line; false when the program should end.
		public bool Execute(string line)
		{
			line = line.Trim();
			if (line.Length == 0 || line.StartsWith("#"))
			{
				return true;
			}
			Print("> " + line);
			string[] parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			try
			{
				switch (parts[0])
				{
				case "tap":
					bool found = false;
					TapComponent(parts, ref found);
					if (!found)
					{
						Print("not on screen: " + line.Substring(4));
					}
					break;
				case "tapat":
					EngineHost.Tap(Num(parts[1]), Num(parts[2]));
					Frames(3);
					break;
				case "type":
					EngineHost.TypeText(line.Length > 5 ? line.Substring(5) : "");
					Frames(2);
					break;
				case "down":
					holdX = Num(parts[1]);
					holdY = Num(parts[2]);
					EngineHost.MouseDown(holdX, holdY);
					Frames(1);
					break;
				case "up":
					EngineHost.MouseUp(holdX, holdY);
					Frames(1);
					break;
				case "wait":
					Wait(Num(parts[1]));
					break;
				case "show":
					Show();
					break;
				case "quit":
					return false;
				default:
					Print("unknown command: " + parts[0]);
					break;
				}
			}
			catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
			{
				Print("bad command: " + line);
			}
			return !EngineHost.QuitRequested;
		}

		void Show()
		{
			Print("scene: " + EngineHost.CurrentScene);
			ShowGame();
			foreach (GUIDraw draw in EngineHost.LastRepaint)
			{
				if (draw.kind == "label" && !string.IsNullOrEmpty(draw.text))
				{
					Print("  label: " + draw.text);
				}
				else if (draw.kind == "button" && !(draw.owner is GUIMain))
				{
					// Buttons a script draws itself (GUIMain's own are listed by group above).
					Print("  button at " + (int)(draw.screenRect.x + draw.screenRect.width / 2) + " " + (int)(draw.screenRect.y + draw.screenRect.height / 2) + (string.IsNullOrEmpty(draw.text) ? "" : ": " + draw.text));
				}
			}
		}

		partial void RegisterScenes();
		partial void SetOnline(string url);
		partial void AfterFrame();
		partial void ShowGame();
		partial void TapComponent(string[] parts, ref bool found);
	}
}
