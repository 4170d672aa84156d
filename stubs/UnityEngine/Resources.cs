// Stand-in for the game engine: Resources.Load of the assets that ship with the game. Text assets
// come from the shipped Resources folder; a path whose last part names a component of the game
// gives a prefab holding that component with its stored references filled by new blank child
// objects; any other path (art, effects, materials) gives a blank placeholder of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset()
		{
			data = new byte[0];
		}

		internal TextAsset(string name, byte[] data)
		{
			this.name = name;
			this.data = data;
		}

		public string text
		{
			get
			{
				// a UTF-8 byte order mark is not part of the text
				if (data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF)
					return Encoding.UTF8.GetString(data, 3, data.Length - 3);
				return Encoding.UTF8.GetString(data);
			}
		}

		public byte[] bytes
		{
			get { return data; }
		}

		public override string ToString()
		{
			return text;
		}
	}

	public static class Resources
	{
		const int FillDepth = 3;
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();
		static readonly Dictionary<string, Type> componentTypes = new Dictionary<string, Type>();
		static readonly Dictionary<Type, Type> concreteTypes = new Dictionary<Type, Type>();

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance ?? typeof(Object);
			string key = type.FullName + "|" + path;
			Object found;
			if (loaded.TryGetValue(key, out found) && found != null)
				return found;
			found = LoadNew(path, type);
			if (found != null)
				loaded[key] = found;
			return found;
		}

		static Object LoadNew(string path, Type type)
		{
			string last = path.Replace('\\', '/');
			int slash = last.LastIndexOf('/');
			if (slash >= 0)
				last = last.Substring(slash + 1);

			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				string file = FindShippedFile(path);
				if (file != null)
					return new TextAsset(last, File.ReadAllBytes(file));
				if (type == typeof(TextAsset))
					return null;
			}

			Type component = ComponentNamed(last);
			if (component != null && (type.IsAssignableFrom(typeof(GameObject)) || typeof(Component).IsAssignableFrom(type)))
			{
				GameObject prefab = BuildPrefab(last, component);
				if (type.IsAssignableFrom(typeof(GameObject)))
					return prefab;
				return prefab.GetComponent(type);
			}
			return Placeholder(last, type);
		}

		// the file under the shipped Resources folder with that path, whatever its extension
		internal static string FindShippedFile(string path)
		{
			string root = Application.ShippedFolder("Resources");
			string full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
			string dir = Path.GetDirectoryName(full);
			string stem = Path.GetFileName(full);
			if (!Directory.Exists(dir))
				return null;
			foreach (string f in Directory.GetFiles(dir))
			{
				if (Path.GetFileNameWithoutExtension(f) == stem && !f.EndsWith(".meta", StringComparison.Ordinal))
					return f;
			}
			return null;
		}

		static Object Placeholder(string name, Type type)
		{
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = true;
			try
			{
				if (type.IsAssignableFrom(typeof(GameObject)))
					return new GameObject(name);
				if (typeof(Component).IsAssignableFrom(type))
				{
					Type concrete = Concrete(type);
					return concrete == null ? null : new GameObject(name).AddComponent(concrete);
				}
				if (type.IsAbstract)
					type = Concrete(type);
				if (type == null)
					return null;
				Object o = (Object)Activator.CreateInstance(type, true);
				o.name = name;
				return o;
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
		}

		// A component type of the game (or a library it uses) with that class name.
		internal static Type ComponentNamed(string name)
		{
			Type found;
			lock (componentTypes)
			{
				if (componentTypes.TryGetValue(name, out found))
					return found;
			}
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic)
					continue;
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && t.Name == name && !t.IsAbstract && !t.IsGenericTypeDefinition && typeof(Component).IsAssignableFrom(t))
					{
						if (found == null || (SerializedData.IsEngineType(found) && !SerializedData.IsEngineType(t)))
							found = t;
					}
				}
			}
			lock (componentTypes)
				componentTypes[name] = found;
			return found;
		}

		// A class that can stand for the (maybe abstract) type asked for.
		internal static Type Concrete(Type type)
		{
			if (!type.IsAbstract && !type.IsInterface)
				return type;
			if (type.IsAssignableFrom(typeof(Transform)))
				return typeof(Transform);
			Type found;
			lock (concreteTypes)
			{
				if (concreteTypes.TryGetValue(type, out found))
					return found;
			}
			List<Type> candidates = new List<Type>();
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				if (a.IsDynamic)
					continue;
				Type[] types;
				try
				{
					types = a.GetTypes();
				}
				catch (ReflectionTypeLoadException e)
				{
					types = e.Types;
				}
				foreach (Type t in types)
				{
					if (t != null && !t.IsAbstract && !t.IsGenericTypeDefinition && type.IsAssignableFrom(t) && t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
						candidates.Add(t);
				}
			}
			candidates.Sort((x, y) => string.CompareOrdinal(x.FullName, y.FullName));
			found = candidates.Count > 0 ? candidates[0] : null;
			lock (concreteTypes)
				concreteTypes[type] = found;
			return found;
		}

		// A prefab (an asset, outside the scene) holding the component, its stored references
		// filled with new blank child objects to a small depth.
		internal static GameObject BuildPrefab(string name, Type component)
		{
			bool was = EngineLoop.CreatingAsset;
			EngineLoop.CreatingAsset = true;
			try
			{
				GameObject go = new GameObject(name);
				if (go.GetComponent(component) == null)
					go.AddComponent(component);
				FillReferences(go, 0);
				return go;
			}
			finally
			{
				EngineLoop.CreatingAsset = was;
			}
		}

		// Fills the stored GameObject, Transform and component references of each script of the
		// object (for a scene, the player builds objects the same way).
		internal static void FillReferences(GameObject go, int depth)
		{
			foreach (Component c in go.ComponentList())
			{
				if (SerializedData.IsEngineType(c.GetType()))
					continue;
				foreach (FieldInfo f in SerializedData.Fields(c.GetType()))
				{
					if (f.IsDefined(typeof(HideInInspector), true))
						continue;
					Type ft = f.FieldType;
					if (IsReferenceType(ft))
					{
						Object current = f.GetValue(c) as Object;
						if (current == null && depth < FillDepth)
						{
							Object made = MakeReference(go, f.Name, ft, depth);
							if (made != null)
								f.SetValue(c, made);
						}
					}
					else if (ft.IsArray && IsReferenceType(ft.GetElementType()))
					{
						Array current = f.GetValue(c) as Array;
						if ((current == null || current.Length == 0) && depth < FillDepth)
						{
							Object made = MakeReference(go, f.Name, ft.GetElementType(), depth);
							if (made != null)
							{
								Array one = Array.CreateInstance(ft.GetElementType(), 1);
								one.SetValue(made, 0);
								f.SetValue(c, one);
							}
						}
					}
					else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && IsReferenceType(ft.GetGenericArguments()[0]))
					{
						System.Collections.IList current = f.GetValue(c) as System.Collections.IList;
						if ((current == null || current.Count == 0) && depth < FillDepth)
						{
							Object made = MakeReference(go, f.Name, ft.GetGenericArguments()[0], depth);
							if (made != null)
							{
								if (current == null)
								{
									current = (System.Collections.IList)Activator.CreateInstance(ft);
									f.SetValue(c, current);
								}
								current.Add(made);
							}
						}
					}
				}
			}
		}

		static bool IsReferenceType(Type t)
		{
			return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t);
		}

		static Object MakeReference(GameObject parent, string name, Type type, int depth)
		{
			Type concrete = type == typeof(GameObject) ? type : Concrete(type);
			if (concrete == null)
				return null;
			GameObject child = new GameObject(name);
			child.transform.SetParent(parent.transform, false);
			if (concrete == typeof(GameObject))
				return child;
			if (concrete == typeof(Transform))
				return child.transform;
			Component c = child.GetComponent(concrete) ?? child.AddComponent(concrete);
			FillReferences(child, depth + 1);
			return c;
		}

		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			List<Object> list = new List<Object>();
			foreach (Object o in Object.AllLive())
			{
				if (type.IsInstanceOfType(o))
					list.Add(o);
			}
			return list.ToArray();
		}

		public static T[] FindObjectsOfTypeAll<T>() where T : Object
		{
			List<T> list = new List<T>();
			foreach (Object o in FindObjectsOfTypeAll(typeof(T)))
				list.Add((T)o);
			return list.ToArray();
		}

		// Drops the loaded assets nothing holds any more; done at the end of the frame.
		public static AsyncOperation UnloadUnusedAssets()
		{
			loaded.Clear();
			AsyncOperation op = new AsyncOperation();
			EngineLoop.AddOperation(op);
			GC.Collect();
			return op;
		}

		public static void UnloadAsset(Object assetToUnload)
		{
			foreach (KeyValuePair<string, Object> kv in new List<KeyValuePair<string, Object>>(loaded))
			{
				if (ReferenceEquals(kv.Value, assetToUnload))
					loaded.Remove(kv.Key);
			}
		}
	}
}
