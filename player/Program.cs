// The start: plays the engine player's part and no more. It registers the game's scenes and
// prefabs (Scenes), loads the first scene, and runs frames until Application.Quit or, with
// --frames N, for N frames. It then prints the labels of the UI on screen (--labels-every N
// prints them every N frames as well) and quits the application.
using System;
using System.Diagnostics;
using System.Text;
using System.Threading;
using UnityEngine;

static class Program
{
	static int Main(string[] args)
	{
		int frames = -1;
		int labelsEvery = 0;
		for (int i = 0; i < args.Length; i++)
		{
			if (args[i] == "--frames" && i + 1 < args.Length)
				frames = int.Parse(args[++i]);
			else if (args[i] == "--labels-every" && i + 1 < args.Length)
				labelsEvery = int.Parse(args[++i]);
			else
			{
				Console.Error.WriteLine("usage: player [--frames N] [--labels-every N]");
				return 2;
			}
		}

		Scenes.Register();
		Scenes.LoadFirstScene();

		Stopwatch clock = Stopwatch.StartNew();
		int frame = 0;
		while (!EngineLoop.QuitRequested && (frames < 0 || frame < frames))
		{
			EngineLoop.RunFrame();
			frame++;
			if (labelsEvery > 0 && frame % labelsEvery == 0)
				PrintLabels(frame);
			if (frames < 0)
			{
				// an open-ended run keeps to the engine's frame rate
				double due = frame * Time.deltaTime;
				double ahead = due - clock.Elapsed.TotalSeconds;
				if (ahead > 0)
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
		}
		if (labelsEvery <= 0 || frame % labelsEvery != 0)
			PrintLabels(frame);
		EngineLoop.Quit();
		return 0;
	}

	// The text of every label on screen, with the path of the object that shows it.
	static void PrintLabels(int frame)
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("-- UI labels after frame ").Append(frame).Append(" --\n");
		foreach (UILabel label in UnityEngine.Object.FindObjectsOfType<UILabel>())
		{
			if (!label.enabled || string.IsNullOrEmpty(label.text))
				continue;
			string path = label.gameObject.name;
			for (Transform t = label.transform.parent; t != null; t = t.parent)
				path = t.gameObject.name + "/" + path;
			sb.Append(path).Append(": ").Append(label.text.Replace("\n", "\\n")).Append('\n');
		}
		Console.Out.Write(sb.ToString());
	}
}
