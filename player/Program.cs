// The start: plays the engine player's part and no more. It registers the entry of each scene the
// game loads, building the objects that scene holds the way the engine stand-in builds a prefab,
// creates the first scene's objects (the backgrounds and the boot object, Initializer), and runs
// frames until Application.Quit or, with --frames N, for N frames. It then prints the labels of
// the UI on screen (--labels-every N prints them every N frames as well).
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

		EngineLoop.RegisterScene("MainMenu", () => UIScene("MainMenuRoot", typeof(MainMenuModuleV7)));
		EngineLoop.RegisterScene("Game", () =>
		{
			// GameRoot finds the GameModel on the "Game" object when it wakes.
			GameObject game = SceneObject("Game", null, typeof(NetworkView), typeof(GameModel));
			game.SetActive(true);
			UIScene("GameRoot", typeof(GameRoot));
		});
		EngineLoop.RegisterScene("MapBuilder", () => UIScene("MapBuilderRoot", typeof(MapBuilderModuleV7)));

		// The first scene: the backgrounds shown behind every screen, and the boot object.
		SceneObject("BackgroundManager", null, typeof(BackgroundManager)).SetActive(true);
		SceneObject("Initializer", null, typeof(Initializer)).SetActive(true);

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
				double due = frame * Time.unscaledDeltaTime;
				double ahead = due - clock.Elapsed.TotalSeconds;
				if (ahead > 0)
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
		}
		if (labelsEvery <= 0 || frame % labelsEvery != 0)
			PrintLabels(frame);
		return 0;
	}

	// A scene's UI: the UI root with TempUIInitializer, holding the (inactive) root module, which
	// TempUIInitializer hands to the UIManager and shows on its Start.
	static void UIScene(string moduleObjectName, Type module)
	{
		GameObject ui = SceneObject("UI Root", null);
		SceneObject(moduleObjectName, ui.transform, module);
		ui.AddComponent<TempUIInitializer>();
		ui.SetActive(true);
	}

	// An inactive object holding the components, their stored references filled as in a prefab.
	static GameObject SceneObject(string name, Transform parent, params Type[] components)
	{
		GameObject go = new GameObject(name);
		go.SetActive(false);
		if (parent != null)
			go.transform.SetParent(parent, false);
		foreach (Type t in components)
		{
			if (go.GetComponent(t) == null)
				go.AddComponent(t);
		}
		EngineLoop.FillReferences(go);
		return go;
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
