// Stand-in for the game engine: the frame loop that the player drives, one RunFrame per frame,
// and the scenes it loads by name.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class EngineLoop
	{
		static readonly List<Component> live = new List<Component>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<KeyValuePair<Object, float>> pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
		static string pendingLevel;
		static AsyncOperation pendingLevelOperation;
		static readonly List<AsyncOperation> pendingOperations = new List<AsyncOperation>();
		static readonly List<Action> posted = new List<Action>();

		// set while Resources builds an asset (a prefab): new objects stay out of the scene
		[ThreadStatic]
		internal static bool CreatingAsset;

		// Set by Application.Quit: the player ends its loop.
		public static bool QuitRequested { get; internal set; }
		static bool quitSent;

		// For the player building a scene's objects: fills the stored GameObject, Transform and
		// component references of the object's scripts with new blank children, as a prefab's are.
		public static void FillReferences(GameObject go)
		{
			Resources.FillReferences(go, 0);
		}

		public static void RegisterScene(string name, Action entry)
		{
			scenes[name] = entry;
			Player = entry.Method.DeclaringType.Assembly;
		}

		// The assembly of the player that registered the scenes.
		internal static System.Reflection.Assembly Player { get; private set; }

		internal static void Register(Component c)
		{
			live.Add(c);
		}

		internal static void AddCoroutine(Coroutine c)
		{
			if (!coroutines.Contains(c))
				coroutines.Add(c);
		}

		internal static void RemoveCoroutine(Coroutine c)
		{
			coroutines.Remove(c);
		}

		internal static void ScheduleDestroy(Object o, float at)
		{
			pendingDestroys.Add(new KeyValuePair<Object, float>(o, at));
		}

		// Runs at the start of the next frame (the engine's messages about network events).
		internal static void Post(Action a)
		{
			lock (posted)
				posted.Add(a);
		}

		internal static void AddOperation(AsyncOperation op)
		{
			pendingOperations.Add(op);
		}

		internal static AsyncOperation RequestLevel(string name)
		{
			pendingLevel = name;
			pendingLevelOperation = new AsyncOperation();
			return pendingLevelOperation;
		}

		static IEnumerable<MonoBehaviour> Behaviours()
		{
			live.RemoveAll(c => c.destroyed);
			foreach (Component c in live.ToArray())
			{
				MonoBehaviour mb = c as MonoBehaviour;
				if (mb != null)
					yield return mb;
			}
		}

		static bool Running(MonoBehaviour mb)
		{
			return !mb.destroyed && mb.isActiveAndEnabled;
		}

		// One frame: Start for new behaviours, FixedUpdate, Update, coroutines, LateUpdate, the
		// GUI pass, the end-of-frame resumes, pending destroys and level loads, then time advances;
		// after Application.Quit, the quit message.
		public static void RunFrame()
		{
			Action[] messages;
			lock (posted)
			{
				messages = posted.ToArray();
				posted.Clear();
			}
			foreach (Action a in messages)
				a();
			RunStarts();
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Running(mb) && mb.started)
					Messages.Send(mb, "FixedUpdate", null, false);
			}
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Running(mb) && mb.started)
					Messages.Send(mb, "Update", null, false);
			}
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.Ready())
					c.Step();
			}
			RunStarts();
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Running(mb) && mb.started)
					Messages.Send(mb, "LateUpdate", null, false);
			}
			foreach (MonoBehaviour mb in Behaviours())
			{
				if (Running(mb) && mb.started)
					Messages.Send(mb, "OnGUI", null, false);
			}
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (!c.done && c.WaitsForEndOfFrame)
					c.Step();
			}
			RunDestroys();
			foreach (AsyncOperation op in pendingOperations.ToArray())
			{
				op.done = true;
				pendingOperations.Remove(op);
			}
			if (pendingLevel != null)
				LoadLevelNow();
			Time.Advance();
			if (QuitRequested)
				Quit();
		}

		// The application quits: OnApplicationQuit goes to every script of the scene, once. The
		// player calls this when its run ends.
		public static void Quit()
		{
			QuitRequested = true;
			if (quitSent)
				return;
			quitSent = true;
			Messages.Broadcast("OnApplicationQuit", null, false);
		}

		static void RunStarts()
		{
			for (int pass = 0; pass < 8; pass++)
			{
				bool any = false;
				foreach (MonoBehaviour mb in Behaviours())
				{
					if (mb.started || !Running(mb))
						continue;
					mb.started = true;
					any = true;
					Messages.Send(mb, "Start", null, false);
				}
				if (!any)
					return;
			}
		}

		static void RunDestroys()
		{
			float now = Time.time;
			foreach (KeyValuePair<Object, float> d in pendingDestroys.ToArray())
			{
				if (d.Value > now)
					continue;
				pendingDestroys.Remove(d);
				if (!d.Key.destroyed)
					d.Key.DestroyNow();
			}
		}

		// Destroys every root object not kept by DontDestroyOnLoad, then runs the scene's entry.
		static void LoadLevelNow()
		{
			string name = pendingLevel;
			AsyncOperation op = pendingLevelOperation;
			pendingLevel = null;
			pendingLevelOperation = null;
			foreach (GameObject go in GameObject.SceneObjects())
			{
				if (go.transform.parent == null && !go.keepOnLoad && !go.destroyed)
					go.DestroyNow();
			}
			pendingDestroys.RemoveAll(d => d.Key.destroyed);
			Time.LevelLoaded();
			Action entry;
			if (scenes.TryGetValue(name, out entry))
			{
				try
				{
					entry();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			else
				Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been added to the build settings.");
			op.done = true;
		}
	}
}
