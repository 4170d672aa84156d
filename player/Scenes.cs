using System;
using GolemArcana;
using UnityEngine;

/// <summary>
/// What the game's scenes and shipped prefabs hold, for the engine stand-in: the entry of each
/// scene the game loads, the prefabs the game loads by a path that names no component, and the
/// first scene. Scene objects are built the way the stand-in builds a prefab (their serialized
/// references filled) and wake once built.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Registers the scene entries and the prefab paths with the engine stand-in.
	/// </summary>
	public static void Register()
	{
		EngineLoop.RegisterScene("MainMenu", () => UIScene("MainMenuRoot", typeof(MainMenuModuleV7)));
		EngineLoop.RegisterScene("Game", () =>
		{
			// GameRoot finds the GameModel on the "Game" object when it wakes.
			SceneObject("Game", null, typeof(NetworkView), typeof(GameModel)).SetActive(true);
			UIScene("GameRoot", typeof(GameRoot));
		});
		EngineLoop.RegisterScene("MapBuilder", () => UIScene("MapBuilderRoot", typeof(MapBuilderModuleV7)));

		// the map's prefabs, as the game model instantiates them and takes their components
		Resources.RegisterPrefab("Prefabs/Tiles/RegionPrefab", typeof(RegionRepresentation));
		Resources.RegisterPrefab("Prefabs/Tiles/TileBase", typeof(Tile));
		Resources.RegisterPrefab("Prefabs/ConstructPrefabs/Construct", typeof(GolemRepresentation));
	}

	/// <summary>
	/// The first scene: the backgrounds shown behind every screen, and the boot object, which
	/// loads the main menu.
	/// </summary>
	public static void LoadFirstScene()
	{
		SceneObject("BackgroundManager", null, typeof(BackgroundManager)).SetActive(true);
		SceneObject("Initializer", null, typeof(Initializer)).SetActive(true);
	}

	// A scene's UI: the UI root with TempUIInitializer, holding the (inactive) root module, which
	// TempUIInitializer hands to the UIManager and shows on its Start.
	private static void UIScene(string moduleObjectName, Type module)
	{
		GameObject ui = SceneObject("UI Root", null);
		SceneObject(moduleObjectName, ui.transform, module);
		ui.AddComponent<TempUIInitializer>();
		ui.SetActive(true);
	}

	// An inactive object holding the components, their stored references filled as in a prefab.
	private static GameObject SceneObject(string name, Transform parent, params Type[] components)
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
}
